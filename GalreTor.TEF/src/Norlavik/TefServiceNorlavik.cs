/*
 * Implements the TefProvedor operations on the ClienteNorlavik API. Each operation first sends a
 * request and gets an int code. Only when that code is Success does it poll IterarOperacaoTef
 * until an approval or a refusal arrives. Codes become Resposta objects through Resultado, which
 * looks up the message text in Mensagens. Payments end through the base class's Aprovar or
 * Concluir, and ResolverPagamento later confirms or undoes them. ResolverParametro is called from
 * another thread to answer a question that Iterar has reported while it keeps polling.
 */
using System.Threading;
using GalreTor.TEF;
using GalreTor.TEF.Norlavik;
using Norlavik.Gp.Api.Com;
using Norlavik.Gp.Api.Com.Model;
using RespostaOperacaoAprovada = GalreTor.TEF.RespostaOperacaoAprovada;

namespace GalreTor.TEFNorlavik
{
    /// <summary>
    /// Provider through ClienteNorlavik, the client of the payment manager NorlavikGpPlus.
    /// </summary>
    public class TefServiceNorlavik : TefProvedor
    {
        /// <summary>
        /// This is the delay in milliseconds between polls in Iterar.
        /// </summary>
        private const int INTERVALO_ITERACAO = 100;

        /// <summary>
        /// One client serves every operation of this provider instance.
        /// </summary>
        private readonly ClienteNorlavik cliente = new ClienteNorlavik();

        public override Resposta Autenticar()
        {
            var codigo = this.cliente.AutenticarPdv(this.Configuracao.CNPJ, int.Parse(this.Configuracao.PDV), this.Configuracao.ChaveAutenticacao);
            // Autenticado is true only on Success. Iniciado is false only for "still initializing"
            // and "pipe connection error". For example, NotAuthenticated (1) gives Iniciado true
            // and Autenticado false.
            this.Autenticado = codigo == (int)ResponseCode.Success;
            this.Iniciado = codigo != (int)ResponseCode.NorlavikGpPlusInitializing && codigo != (int)ResponseCode.NamedPipeConnectionError;
            return this.Resultado(codigo);
        }

        public override Resposta Receber(Pagamento pagamento)
        {
            // A payment without Credito details is sent as a debit.
            var codigo = pagamento.Credito == null
                ? this.cliente.PagamentoDebito(pagamento.Valor)
                : this.cliente.PagamentoCredito(pagamento.Valor, (global::Norlavik.Gp.Api.Com.Model.DetalhesCredito)pagamento.Credito);
            // A start code other than Success means no operation is running, so there is nothing
            // to iterate.
            if (codigo != (int)ResponseCode.Success)
            {
                return this.Concluir(this.Resultado(codigo));
            }

            // Finalizar fills Aprovada only for an approved iteration. A refusal leaves it null
            // and goes to Concluir with the refusal's code and text.
            var resposta = this.Finalizar(this.Iterar());
            if (resposta.Aprovada == null)
            {
                return this.Concluir(resposta);
            }

            return this.Aprovar(pagamento, resposta.Aprovada, resposta.Mensagem);
        }

        public override Resposta ResolverParametro(string value)
        {
            // The value is always sent with OperationAction.Confirm (1).
            return this.Resultado(this.cliente.EnviarParametro(value, (int)OperationAction.Confirm));
        }

        public override Resposta ResolverPagamento(bool confirma)
        {
            var codigo = confirma ? this.cliente.ConfirmarPagamentos() : this.cliente.DesfazerPagamentos();
            // Resolver is told both the chosen action and whether the manager accepted it.
            this.Resolver(confirma, codigo == (int)ResponseCode.Success);
            return this.Resultado(codigo);
        }

        public override Resposta Cancelar(string numeroControle, string codigoLancamento, string caixaResumo)
        {
            var codigo = this.cliente.CancelarPagamento(this.Configuracao.SenhaAdministrador, numeroControle);
            // Iteration happens only if the cancel request was accepted. ConcluirCancelamento
            // receives the result either way.
            var resposta = codigo == (int)ResponseCode.Success ? this.Finalizar(this.Iterar()) : this.Resultado(codigo);
            return this.ConcluirCancelamento(resposta, codigoLancamento, caixaResumo);
        }

        public override Resposta Comprovante(string numeroControle)
        {
            // ReceiptType.Both (3) asks for both the customer and the merchant copies.
            var codigo = this.cliente.ReimprimirCupom(numeroControle, (int)ReceiptType.Both);
            return codigo == (int)ResponseCode.Success ? this.Finalizar(this.Iterar()) : this.Resultado(codigo);
        }

        private Resposta Resultado(int codigo)
        {
            // The message key is RESULTADO_NORLAVIK_ followed by the code, in the Mensagens
            // culture. For example, code 3 looks up RESULTADO_NORLAVIK_3. A key that is not
            // present gives null text.
            return this.Resultado(codigo, Mensagens.ResourceManager.GetString("RESULTADO_NORLAVIK_" + codigo, Mensagens.Culture));
        }

        private Resposta Finalizar(IIteracaoTef fim)
        {
            // A refusal keeps the manager's reason code and text. Iterar returns nothing but
            // approvals and refusals, so anything else reaching the cast below is an approval.
            if (fim is IRespostaOperacaoRecusada recusada)
            {
                return this.Resultado(recusada.CodigoMotivo, recusada.Motivo);
            }

            var resposta = this.Resultado((int)ResponseCode.Success);
            // Converts the API's approval into GalreTor.TEF's own RespostaOperacaoAprovada.
            resposta.Aprovada = RespostaOperacaoAprovada.Parse((IRespostaOperacaoAprovada)fim);
            return resposta;
        }

        /// <summary>
        /// Iterates the operation until it is approved or refused, reporting each new message or
        /// question; a question waits for ResolverParametro, called from another thread.
        /// </summary>
        private IIteracaoTef Iterar()
        {
            // This holds the Key of the last reported step, so consecutive polls that yield the
            // same step are reported once. For example, five identical waiting messages in a row
            // produce one Report call.
            string ultimoPasso = null;
            while (true)
            {
                var iteracao = this.cliente.IterarOperacaoTef();
                if (iteracao is IRespostaOperacaoAprovada || iteracao is IRespostaOperacaoRecusada)
                {
                    return iteracao;
                }

                var requisicao = iteracao as RequisicaoParametro;
                // An iteration that is neither a question nor a Mensagem gives a step with null
                // text.
                var passo = this.Resultado((int)ResponseCode.Success, requisicao != null ? requisicao.Texto : (iteracao as Mensagem)?.Texto);
                passo.RespostaRequerida = requisicao != null;
                // Every intermediate step is marked as still processing, including a question that
                // is waiting for its answer.
                passo.Processando = true;
                if (passo.Key != ultimoPasso)
                {
                    ultimoPasso = passo.Key;
                    this.Report(passo);
                }
                Thread.Sleep(INTERVALO_ITERACAO);
            }
        }
    }
}
