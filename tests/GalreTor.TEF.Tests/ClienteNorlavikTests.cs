/*
 * Drives ClienteNorlavik against the manager and back office processes that the shared Ambiente
 * runs. A typical test authenticates, starts an operation, polls through Iterar until an approval,
 * refusal or question, and checks return codes, receipts and card data. The manager keeps state
 * from test to test: the NSU sequence, the last receipt, and any payment left pending. For that
 * reason, tests that leave an approved payment confirm it or undo it. The last test drives
 * ServerMessageHandler through an in-memory INamedPipeClient, without any process.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using NamedPipeWrapper;
using Norlavik.Gp.Api.Com;
using Norlavik.Gp.Api.Com.Model;
using Norlavik.Gp.Api.Com.NamedPipe;
using Xunit;
using static GalreTor.TEF.Tests.Ambiente;

namespace GalreTor.TEF.Tests
{
    using DetalhesCredito = global::Norlavik.Gp.Api.Com.Model.DetalhesCredito;

    /// <summary>
    /// xUnit injects the collection's single Ambiente here, so these tests share one manager and
    /// its state.
    /// </summary>
    [Collection("stand-ins")]
    public class ClienteNorlavikTests
    {
        private readonly Ambiente ambiente;

        public ClienteNorlavikTests(Ambiente ambiente)
        {
            this.ambiente = ambiente;
        }

        /// <summary>
        /// Fails unless the start call returns Success and polling ends in an approval. A refusal
        /// or a question fails the type assertion.
        /// </summary>
        private static IRespostaOperacaoAprovada PagarDebito(ClienteNorlavik cliente, double valor)
        {
            Assert.Equal((int)ResponseCode.Success, cliente.PagamentoDebito(valor));
            return Assert.IsAssignableFrom<IRespostaOperacaoAprovada>(Iterar(cliente));
        }

        private static void AssertRecusada(int codigo, ClienteNorlavik cliente)
        {
            Assert.Equal(codigo, Assert.IsAssignableFrom<IRespostaOperacaoRecusada>(Iterar(cliente)).CodigoMotivo);
        }

        [Fact]
        public void AutenticarPdv_aceita_a_chave_do_gerenciador_e_recusa_outra()
        {
            var cliente = new ClienteNorlavik();
            // After a wrong key, the same client can still start a payment: the start returns
            // Success and refusal code 1 arrives on iteration. The right key then authenticates
            // this same client.
            Assert.Equal((int)ResponseCode.NotAuthenticated, cliente.AutenticarPdv(CNPJ, 1, "OUTRA"));
            Assert.Equal((int)ResponseCode.Success, cliente.PagamentoDebito(5));
            AssertRecusada(1, cliente);
            Assert.Equal((int)ResponseCode.Success, cliente.AutenticarPdv(CNPJ, 1, CHAVE));
        }

        [Fact]
        public void PagamentoDebito_iterado_ate_a_aprovacao_e_confirmado()
        {
            var cliente = ClienteAutenticado();
            Assert.Equal((int)ResponseCode.Success, cliente.PagamentoDebito(10.5));
            var passos = new List<string>();
            IIteracaoTef iteracao;
            // Unlike Iterar, this loop has no deadline, and it keeps each Mensagem text so the
            // steps shown during payment can be checked.
            while ((iteracao = cliente.IterarOperacaoTef()) is Mensagem mensagem)
            {
                passos.Add(mensagem.Texto);
                Thread.Sleep(50);
            }

            var aprovada = Assert.IsAssignableFrom<IRespostaOperacaoAprovada>(iteracao);
            Assert.Contains("DIGITE A SENHA", passos);
            // The amount 10.5 is expected in pt-BR form, with a comma and two decimals.
            Assert.Contains("VALOR R$ 10,50", aprovada.CupomCliente);
            Assert.Contains(aprovada.NumeroControle, aprovada.CupomLojista);
            Assert.Equal("MAESTRO", aprovada.NomeBandeiraCartao);
            Assert.Equal((int)ResponseCode.Success, cliente.ConfirmarPagamentos());

            var seguinte = PagarDebito(cliente, 1);
            // Nothing pays between the two approvals, so the NSUs must be consecutive: a first NSU
            // of 41 means 42 for the second.
            Assert.Equal(aprovada.NsuTef + 1, seguinte.NsuTef);
            cliente.ConfirmarPagamentos();
        }

        [Fact]
        public void DesfazerPagamentos_desfaz_o_pagamento_aprovado()
        {
            var cliente = ClienteAutenticado();
            var aprovada = PagarDebito(cliente, 20);
            Assert.Equal((int)ResponseCode.Success, cliente.DesfazerPagamentos());

            // Reprinting an undone payment still returns Success at the start. Refusal code 6
            // comes from iteration, the same code a second cancellation of one payment gets below.
            Assert.Equal((int)ResponseCode.Success, cliente.ReimprimirCupom(aprovada.NumeroControle, (int)ReceiptType.Both));
            AssertRecusada(6, cliente);
        }

        [Fact]
        public void CancelarPagamento_estorna_com_a_senha_administrativa()
        {
            var cliente = ClienteAutenticado();
            var aprovada = PagarDebito(cliente, 30);
            cliente.ConfirmarPagamentos();

            // A wrong administrative password passes the start call and is refused with code 7 on
            // iteration. Only SENHA yields the reversal receipt.
            Assert.Equal((int)ResponseCode.Success, cliente.CancelarPagamento("9999", aprovada.NumeroControle));
            AssertRecusada(7, cliente);
            Assert.Equal((int)ResponseCode.Success, cliente.CancelarPagamento(SENHA, aprovada.NumeroControle));
            var estorno = Assert.IsAssignableFrom<IRespostaOperacaoAprovada>(Iterar(cliente));
            Assert.Contains("CANCELAMENTO", estorno.CupomCliente);
            Assert.Contains("VALOR R$ 30,00", estorno.CupomCliente);
            Assert.Equal((int)ResponseCode.Success, cliente.CancelarPagamento(SENHA, aprovada.NumeroControle));
            AssertRecusada(6, cliente);
        }

        [Fact]
        public void ReimprimirCupom_e_ReimprimirUltimoCupom_devolvem_a_via_pedida()
        {
            var cliente = ClienteAutenticado();
            var aprovada = PagarDebito(cliente, 40);
            cliente.ConfirmarPagamentos();

            // Asking for the Customer receipt fills CupomCliente only and leaves CupomLojista
            // null.
            Assert.Equal((int)ResponseCode.Success, cliente.ReimprimirCupom(aprovada.NumeroControle, (int)ReceiptType.Customer));
            var via = Assert.IsAssignableFrom<IRespostaOperacaoAprovada>(Iterar(cliente));
            Assert.Contains("VIA CLIENTE", via.CupomCliente);
            Assert.Null(via.CupomLojista);

            // The last receipt is this test's payment because tests run one at a time and nothing
            // was paid after it.
            Assert.Equal((int)ResponseCode.Success, cliente.ReimprimirUltimoCupom((int)ReceiptType.Merchant));
            var ultima = Assert.IsAssignableFrom<IRespostaOperacaoAprovada>(Iterar(cliente));
            Assert.Equal(aprovada.NumeroControle, ultima.NumeroControle);
            Assert.Contains("VIA ESTABELECIMENTO", ultima.CupomLojista);
        }

        [Fact]
        public void IniciarMultiCartoes_confirma_os_dois_cartoes_juntos()
        {
            var cliente = ClienteAutenticado();
            // A two-card session: while it is open, reprinting the last receipt returns
            // MultiTefSessionInProgress. One ConfirmarPagamentos after the second card confirms
            // both, and the loop checks this by reprinting each.
            Assert.Equal((int)ResponseCode.Success, cliente.IniciarMultiCartoes(2));
            var primeiro = PagarDebito(cliente, 5);
            Assert.Equal((int)ResponseCode.MultiTefSessionInProgress, cliente.ReimprimirUltimoCupom((int)ReceiptType.Both));
            var segundo = PagarDebito(cliente, 6);
            Assert.Equal((int)ResponseCode.Success, cliente.ConfirmarPagamentos());

            foreach (var aprovada in new[] { primeiro, segundo })
            {
                Assert.Equal((int)ResponseCode.Success, cliente.ReimprimirCupom(aprovada.NumeroControle, (int)ReceiptType.Both));
                Assert.IsAssignableFrom<IRespostaOperacaoAprovada>(Iterar(cliente));
            }
        }

        [Fact]
        public void EnviarParametro_responde_a_pergunta_do_credito()
        {
            var cliente = ClienteAutenticado();
            // For three installments the manager asks a question whose text shows EM 3X. Answering
            // 1 with Confirm approves, and answering 2 with Confirm is refused with code 8.
            var detalhes = new DetalhesCredito { QuantidadeParcelas = 3, TransacaoParcelada = true, TipoParcelamento = 2 };
            Assert.Equal((int)ResponseCode.Success, cliente.PagamentoCredito(90, detalhes));
            Assert.Contains("EM 3X", Assert.IsType<RequisicaoParametro>(Iterar(cliente)).Texto);
            Assert.Equal((int)ResponseCode.Success, cliente.EnviarParametro("1", (int)OperationAction.Confirm));
            var aprovada = Assert.IsAssignableFrom<IRespostaOperacaoAprovada>(Iterar(cliente));
            Assert.Contains("EM 3 PARCELAS", aprovada.CupomCliente);
            cliente.ConfirmarPagamentos();

            cliente.PagamentoCredito(90, detalhes);
            Assert.IsType<RequisicaoParametro>(Iterar(cliente));
            cliente.EnviarParametro("2", (int)OperationAction.Confirm);
            AssertRecusada(8, cliente);
        }

        [Fact]
        public void SolicitarInformacoesPinpad_devolve_o_que_o_cliente_digitou()
        {
            var cliente = ClienteAutenticado();
            // The line goes to the manager's console before the call, because the call returns the
            // text typed there and this thread cannot type while it waits.
            this.ambiente.Gerenciador.StandardInput.WriteLine("12345678909");
            Assert.Equal("12345678909", cliente.SolicitarInformacoesPinpad(new RequisicaoInformacaoPinpad { TipoInformacaoPinpad = (int)PinpadInputType.Cpf }));
        }

        [Fact]
        public void Argumentos_invalidos_sao_recusados_antes_do_gerenciador()
        {
            // The client has never authenticated. A blank CNPJ, amount 0, receipt types 0 and 9
            // and action 3 give ArgumentNullException. PDV 0 and card counts 1 and 10 give
            // ArgumentOutOfRangeException.
            var cliente = new ClienteNorlavik();
            Assert.Throws<ArgumentNullException>(() => cliente.AutenticarPdv(" ", 1, CHAVE));
            Assert.Throws<ArgumentOutOfRangeException>(() => cliente.AutenticarPdv(CNPJ, 0, CHAVE));
            Assert.Throws<ArgumentNullException>(() => cliente.PagamentoDebito(0));
            Assert.Throws<ArgumentNullException>(() => cliente.PagamentoCredito(10, null));
            Assert.Throws<ArgumentNullException>(() => cliente.PagamentoCrediario(10, null));
            Assert.Throws<ArgumentNullException>(() => cliente.CancelarPagamento(SENHA, ""));
            Assert.Throws<ArgumentNullException>(() => cliente.ReimprimirCupom("1", 0));
            Assert.Throws<ArgumentNullException>(() => cliente.ReimprimirUltimoCupom(9));
            Assert.Throws<ArgumentNullException>(() => cliente.EnviarParametro("1", 3));
            Assert.Throws<ArgumentOutOfRangeException>(() => cliente.IniciarMultiCartoes(1));
            Assert.Throws<ArgumentOutOfRangeException>(() => cliente.IniciarMultiCartoes(10));
            Assert.Throws<ArgumentNullException>(() => cliente.SolicitarInformacoesPinpad(new RequisicaoInformacaoPinpad()));
            Assert.Throws<InvalidOperationException>(() => cliente.IterarOperacaoTef());
        }

        [Fact]
        public void Pagamento_aprovado_e_nao_iterado_impede_outro()
        {
            var cliente = ClienteAutenticado();
            // The 2-second sleep lets the crediario payment reach approval without being iterated,
            // so a debit started then returns PreviousPaymentNotFinalized. Undoing the payment
            // leaves the manager free for the next test.
            Assert.Equal((int)ResponseCode.Success, cliente.PagamentoCrediario(50, new DetalhesCrediario { QuantidadeParcelas = 2 }));
            Thread.Sleep(2000);
            Assert.Equal((int)ResponseCode.PreviousPaymentNotFinalized, cliente.PagamentoDebito(1));
            Assert.Equal("CREDIARIO", Assert.IsAssignableFrom<IRespostaOperacaoAprovada>(Iterar(cliente)).NomeBandeiraCartao);
            cliente.DesfazerPagamentos();
        }

        [Fact]
        public void Sem_gerenciador_e_sem_o_executavel_para_inicia_lo_o_cliente_responde_erro_de_conexao()
        {
            // With no manager process running, authentication returns NamedPipeConnectionError
            // instead of throwing. Afterwards the restarted manager must authenticate a new
            // client.
            this.ambiente.ReiniciarGerenciador(() =>
            {
                var cliente = new ClienteNorlavik();
                Assert.Equal((int)ResponseCode.NamedPipeConnectionError, cliente.AutenticarPdv(CNPJ, 1, CHAVE));
            });
            Assert.Equal((int)ResponseCode.Success, ClienteAutenticado().AutenticarPdv(CNPJ, 1, CHAVE));
        }

        [Fact]
        public void Resposta_que_chega_antes_do_fim_da_escrita_nao_se_perde()
        {
            // PushMessage raises ServerMessage from inside the write, so the reply arrives before
            // the write returns. The task with a 5-second wait turns a lost reply into a failure
            // instead of a hung run.
            var handler = new ServerMessageHandler(new PipeQueRespondeNaEscrita(), new ResponseSerializer());
            var autenticacao = Task.Run(() => handler.WriteAndWaitResult("{}"));
            Assert.True(autenticacao.Wait(5000));
            // ResponseSerializer is expected to turn the canned reply into an
            // AuthenticationResponse with IsAuthenticated true.
            Assert.True(Assert.IsType<AuthenticationResponse>(autenticacao.Result).IsAuthenticated);
        }

        /// <summary>
        /// A pipe whose server replies before PushMessage returns, as a fast payment manager can.
        /// </summary>
        private class PipeQueRespondeNaEscrita : INamedPipeClient
        {
            public event EventHandler<ServerMessageEventArgs> ServerMessage;
            public event ConnectionEventHandler<string, string> Disconnected;
            public event PipeExceptionEventHandler Error;

            /// <summary>
            /// Start, Stop and WaitForConnection do nothing and return at once, so the handler
            /// never waits for a connection.
            /// </summary>
            public void Start() { }

            public void Stop() { }

            public void PushMessage(string message)
            {
                // ServerMessage is raised without a null check, so the handler must subscribe
                // before its first write, or this throws NullReferenceException.
                this.ServerMessage(this, new ServerMessageEventArgs("{\"responseType\":5,\"details\":{\"IsAuthenticated\":true}}"));
            }

            public void WaitForConnection(int milliSecondsTimeOut) { }
        }
    }
}
