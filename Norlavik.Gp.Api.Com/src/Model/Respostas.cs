/*
 * Defines the concrete results that IterarOperacaoTef can yield. Approval and refusal implement
 * the COM result interfaces. Mensagem, RequisicaoParametro, AuthenticationResponse and
 * RespostaInformacaoPinpad are plain classes that consumers recognize with type tests such as "is
 * Mensagem".
 */
namespace Norlavik.Gp.Api.Com.Model
{
    public abstract class IteracaoTef : IIteracaoTef
    {
        public IIteracaoTef Clone()
        {
            // MemberwiseClone copies fields shallowly. All fields here are strings, numbers or
            // bools, so a clone shares no mutable state with its source.
            return (IIteracaoTef)this.MemberwiseClone();
        }
    }

    public class RespostaOperacaoAprovada : IteracaoTef, IRespostaOperacaoAprovada
    {
        /// <summary>
        /// Public setters let the approval be filled property by property, unlike the refusal
        /// below.
        /// </summary>
        public string CodigoAutorizacaoAdquirente { get; set; }
        public int CodigoBandeiraCartao { get; set; }
        public string CupomCliente { get; set; }
        public string CupomLojista { get; set; }
        public string CupomReduzido { get; set; }
        public string NsuAdquirente { get; set; }
        public ulong NsuTef { get; set; }
        public string NumeroAfiliacao { get; set; }
        public string NumeroCartaoCliente { get; set; }
        public string NumeroControle { get; set; }
        public string NomeAdquirente { get; set; }
        public string NomeBandeiraCartao { get; set; }
    }

    public class RespostaOperacaoRecusada : IteracaoTef, IRespostaOperacaoRecusada
    {
        /// <summary>
        /// Reason code and text are fixed at construction and cannot be changed from outside.
        /// </summary>
        public RespostaOperacaoRecusada(int codigoMotivo, string motivo)
        {
            this.CodigoMotivo = codigoMotivo;
            this.Motivo = motivo;
        }

        public int CodigoMotivo { get; private set; }
        public string Motivo { get; private set; }
    }

    public class Mensagem : IteracaoTef
    {
        /// <summary>
        /// This is a single instance shared by every use.
        /// </summary>
        public static readonly Mensagem WaitingMessage = new Mensagem { Texto = "AGUARDANDO RESPOSTA DO NORLAVIK GP PLUS" };

        public string Texto { get; set; }
    }

    public class RequisicaoParametro : IteracaoTef
    {
        public string Texto { get; set; }
    }

    public class AuthenticationResponse : IteracaoTef
    {
        public bool IsAuthenticated { get; set; }
    }

    public class RespostaInformacaoPinpad : IteracaoTef
    {
        public string PinpadInputValue { get; set; }
    }
}
