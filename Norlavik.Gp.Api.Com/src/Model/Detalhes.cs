/*
 * Defines the data classes passed into IClienteNorlavik calls, plus the merchant identity (CNPJ,
 * checkout number, key). That identity can only be set through its constructor.
 */
using System.Runtime.InteropServices;

namespace Norlavik.Gp.Api.Com.Model
{
    /// <summary>
    /// ClassInterfaceType.None exposes these classes to COM only through the interfaces they
    /// implement, so COM callers use IDetalhesCredito and the like.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    public class DetalhesCredito : IDetalhesCredito
    {
        public int QuantidadeParcelas { get; set; }
        public bool TransacaoParcelada { get; set; }
        public int TipoParcelamento { get; set; }
    }

    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    public class DetalhesCrediario : IDetalhesCrediario
    {
        public int QuantidadeParcelas { get; set; }
    }

    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    public class RequisicaoInformacaoPinpad : IRequisicaoInformacaoPinpad
    {
        public int TipoInformacaoPinpad { get; set; }
    }

    /// <summary>
    /// This class is not COM-visible, and its values cannot be changed after construction.
    /// </summary>
    public class IntegrationIdentity
    {
        public IntegrationIdentity(string merchantCnpj, int merchantCheckout, string authenticationKey)
        {
            this.MerchantCnpj = merchantCnpj;
            this.MerchantCheckout = merchantCheckout;
            this.AuthenticationKey = authenticationKey;
        }

        public string MerchantCnpj { get; private set; }
        public int MerchantCheckout { get; private set; }
        public string AuthenticationKey { get; private set; }
    }
}
