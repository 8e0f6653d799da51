/*
 * Declares the COM contracts of the Norlavik client. IClienteNorlavik methods start operations and
 * return int codes holding ResponseCode values. IterarOperacaoTef is then polled for IIteracaoTef
 * results, which callers tell apart by type: approval, refusal, or other classes such as messages
 * and parameter requests. Data interfaces like IDetalhesCredito carry the inputs of those calls.
 */
using System;
using System.Runtime.InteropServices;

namespace Norlavik.Gp.Api.Com.Model
{
    /// <summary>
    /// The fixed Guid keeps the interface id stable for COM clients. Changing it breaks any client
    /// bound to the old id.
    /// </summary>
    [ComVisible(true)]
    [Guid("5E1F7A52-3C0B-4E55-9A3E-0F4C2B7D9A11")]
    public interface IClienteNorlavik
    {
        int AutenticarPdv(string cnpj, int pdv, string chaveAutenticacao);
        /// <summary>
        /// Amounts are doubles in reais, not cents.
        /// </summary>
        int PagamentoDebito(double valor);
        int PagamentoCredito(double valor, IDetalhesCredito detalhes);
        int PagamentoCrediario(double valor, IDetalhesCrediario detalhes);
        int CancelarPagamento(string senhaAdministrativa, string numeroControle);
        /// <summary>
        /// tipoVia takes ReceiptType values: 1 for customer, 2 for merchant, 3 for both.
        /// </summary>
        int ReimprimirCupom(string numeroControle, int tipoVia);
        int ReimprimirUltimoCupom(int tipoVia);
        /// <summary>
        /// Returns the next step of the running operation. Callers poll it until they get an
        /// IRespostaOperacaoAprovada or an IRespostaOperacaoRecusada.
        /// </summary>
        IIteracaoTef IterarOperacaoTef();
        int IniciarMultiCartoes(int quantidadePagamentos);
        int ConfirmarPagamentos();
        int DesfazerPagamentos();
        /// <summary>
        /// acao takes OperationAction values: 1 to confirm, 2 to cancel.
        /// </summary>
        int EnviarParametro(string parametro, int acao);
        string SolicitarInformacoesPinpad(IRequisicaoInformacaoPinpad requisicaoPinpad);
    }

    [ComVisible(true)]
    public interface IIteracaoTef
    {
        /// <summary>
        /// In IteracaoTef this is a shallow MemberwiseClone.
        /// </summary>
        IIteracaoTef Clone();
    }

    [ComVisible(true)]
    public interface IRespostaOperacaoAprovada : IIteracaoTef
    {
        string CodigoAutorizacaoAdquirente { get; }
        int CodigoBandeiraCartao { get; }
        string CupomCliente { get; }
        string CupomLojista { get; }
        string CupomReduzido { get; }
        string NsuAdquirente { get; }
        /// <summary>
        /// NsuTef is numeric, unlike the acquirer's NSU, which is a string.
        /// </summary>
        ulong NsuTef { get; }
        string NumeroAfiliacao { get; }
        string NumeroCartaoCliente { get; }
        string NumeroControle { get; }
        string NomeAdquirente { get; }
        string NomeBandeiraCartao { get; }
    }

    [ComVisible(true)]
    public interface IRespostaOperacaoRecusada : IIteracaoTef
    {
        int CodigoMotivo { get; }
        string Motivo { get; }
    }

    [ComVisible(true)]
    public interface IRespostaTransacaoPendente
    {
        string Mensagem { get; }
        ITransacaoPendente[] ListaTransacoesPendentes { get; }
    }

    [ComVisible(true)]
    public interface ITransacaoPendente
    {
        string NumeroControle { get; }
        string NomeAdquirente { get; }
        string NomeBandeiraCartao { get; }
        DateTime DataHoraAutorizacao { get; }
        double Valor { get; }
    }

    [ComVisible(true)]
    public interface IDetalhesCredito
    {
        int QuantidadeParcelas { get; set; }
        bool TransacaoParcelada { get; set; }
        int TipoParcelamento { get; set; }
    }

    [ComVisible(true)]
    public interface IDetalhesCrediario
    {
        int QuantidadeParcelas { get; set; }
    }

    [ComVisible(true)]
    public interface IRequisicaoInformacaoPinpad
    {
        int TipoInformacaoPinpad { get; set; }
    }
}
