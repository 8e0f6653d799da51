/*
 * Implements TefProvedor over the PagSeguro Pinpad. Every pinpad call is synchronous and returns a
 * code. Progress text arrives through the Mensagem event, which is wired once in the constructor
 * and reported as processing steps. Resultado turns a code, plus an optional TransacaoPinpad, into
 * a Resposta. It builds an approval only when the code is Pinpad.OK and a transaction came back,
 * so failed calls and calls without a transaction never carry Aprovada.
 */
using System;
using GalreTor.TEF;
using GalreTor.TEF.Norlavik;
using PagSeguro.Pinpad;

namespace GalreTor.TEFPagSeguro
{
    /// <summary>
    /// Provider through the PagSeguro pinpad on Configuracao.PortaCom. The pinpad asks nothing
    /// during a payment.
    /// </summary>
    public class TefServicePagSeguro : TefProvedor
    {
        private readonly Pinpad pinpad = new Pinpad();

        public TefServicePagSeguro()
        {
            // The handler runs on whatever thread the pinpad raises Mensagem from, and reports
            // each text as an OK step that is still processing.
            this.pinpad.Mensagem += texto =>
            {
                var passo = this.Resultado(Pinpad.OK, texto);
                passo.Processando = true;
                this.Report(passo);
            };
        }

        public override Resposta Autenticar()
        {
            var codigo = this.pinpad.Abrir(this.Configuracao.PortaCom);
            // Opening the COM port both starts and authenticates this provider. Any other code
            // leaves both flags false.
            this.Autenticado = this.Iniciado = codigo == Pinpad.OK;
            return this.Resultado(codigo);
        }

        public override Resposta Receber(Pagamento pagamento)
        {
            var tipo = pagamento.Credito == null ? TipoPagamento.Debito : TipoPagamento.Credito;
            // The amount goes in cents through Math.Round, so 10.50 becomes 1050. Without credit
            // details the type is debit with a single installment.
            var codigo = this.pinpad.Pagar(tipo, (int)Math.Round(pagamento.Valor * 100), pagamento.Credito?.QuantidadeParcelas ?? 1, out var transacao);
            var resposta = this.Resultado(codigo, transacao);
            // Aprovada exists only when the code is OK and a transaction came back. Anything else
            // is concluded now.
            return resposta.Aprovada == null ? this.Concluir(resposta) : this.Aprovar(pagamento, resposta.Aprovada, resposta.Mensagem);
        }

        public override Resposta Cancelar(string numeroControle, string codigoLancamento, string caixaResumo)
        {
            // An accepted reversal carries its own transaction, which is turned into an approval
            // for ConcluirCancelamento.
            var resposta = this.Resultado(this.pinpad.Estornar(numeroControle, out var transacao), transacao);
            return this.ConcluirCancelamento(resposta, codigoLancamento, caixaResumo);
        }

        public override Resposta Comprovante(string numeroControle)
        {
            return this.Resultado(this.pinpad.Reimprimir(numeroControle, out var transacao), transacao);
        }

        public override Resposta ResolverParametro(string value)
        {
            // Returns OK without calling the pinpad, whatever the value.
            return this.Resultado(Pinpad.OK);
        }

        /// <summary>
        /// Undoing voids on the pinpad the payment not yet confirmed.
        /// </summary>
        public override Resposta ResolverPagamento(bool confirma)
        {
            // Confirming needs no pinpad call. With no pending payment, undoing just reports OK.
            var codigo = confirma || this.pendente == null ? Pinpad.OK : this.pinpad.Estornar(this.pendente.Aprovada.NumeroControle, out _);
            this.Resolver(confirma, codigo == Pinpad.OK);
            return this.Resultado(codigo);
        }

        private Resposta Resultado(int codigo, TransacaoPinpad transacao = null)
        {
            // The key is RESULTADO_PAGSEGURO followed directly by the code, with no separator. For
            // example, code 5 gives RESULTADO_PAGSEGURO5.
            var resposta = this.Resultado(codigo, Mensagens.ResourceManager.GetString("RESULTADO_PAGSEGURO" + codigo, Mensagens.Culture));
            if (codigo == Pinpad.OK && transacao != null)
            {
                // The pinpad returns a single receipt, used for both the customer and merchant
                // copies. NumeroControle is the PagSeguro transaction code, which Cancelar and
                // Comprovante later receive back.
                resposta.Aprovada = new RespostaOperacaoAprovada
                {
                    CodigoAutorizacaoAdquirente = transacao.CodigoAutorizacao,
                    CupomCliente = transacao.Comprovante,
                    CupomLojista = transacao.Comprovante,
                    DataHoraAutorizacao = transacao.DataHora,
                    NomeAdquirente = "PAGSEGURO",
                    NomeBandeiraCartao = transacao.Bandeira,
                    NsuAdquirente = transacao.Nsu,
                    NumeroCartaoCliente = transacao.NumeroCartao,
                    NumeroControle = transacao.CodigoTransacao
                };
            }
            return resposta;
        }
    }
}
