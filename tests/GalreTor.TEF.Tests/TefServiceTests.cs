/*
 * Drives TefService end to end. Each test writes config.xml through HelpConfig and builds the
 * service with a progress sink that collects every intermediate Resposta, and Autenticar must
 * succeed before any operation. A payment from Receber is then confirmed or undone with
 * ResolverPagamento, which decides whether its back-office entry shows up in GetPendente. When the
 * manager asks a question mid-transaction, Receber blocks on a pool thread while the test answers
 * with ResolverParametro. The working folder and Console.In are process-wide, so this class shares
 * an xUnit collection with WebApiTests and never runs beside it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xunit;
using static GalreTor.TEF.Tests.Ambiente;

namespace GalreTor.TEF.Tests
{
    /// <summary>
    /// TefService as TefFactory creates it: from config.xml in the working folder, reporting to a
    /// progress, against the stand-ins.
    /// </summary>
    [Collection("stand-ins")]
    public class TefServiceTests
    {
        /// <summary>
        /// CAIXA is both the station code written into the config (parsed to 7) and the station
        /// passed to GetPendente and Cancelar, so the pending list queried is the one this service
        /// posts to.
        /// </summary>
        private const string CAIXA = "7";
        /// <summary>
        /// Shared with the Relatorio sink, so every Resposta the service reports lands here. xUnit
        /// builds a new instance per test, so the list starts empty each time.
        /// </summary>
        private readonly List<Resposta> relatorio = new List<Resposta>();

        private TefService Criar(TefIntegrador integrador = TefIntegrador.Norlavik, int portaCom = 0)
        {
            // The directory must be switched before HelpConfig.Serialize, because the file is
            // written to and read from the current directory.
            Environment.CurrentDirectory = PastaTemporaria();
            // PortaCom 0 suits the default integrator. The alternative integrator needs a real
            // port: with 0 its Autenticar reports "Porta COM inválida".
            HelpConfig.Serialize(new TefConfiguracao { CNPJ = CNPJ, PDV = "1", SenhaAdministrador = SENHA, Integrador = integrador, PortaCom = portaCom, TagOneUrl = TAGONE, CodigoEstacao = int.Parse(CAIXA) });
            var service = new TefService { progress = new Relatorio(this.relatorio) };
            // Codigo 0 means the key was accepted, so every test starts from an authenticated,
            // running service.
            Assert.Equal(0, service.Autenticar().Codigo);
            return service;
        }

        private static Resposta Receber(TefService service, double valor, int parcelas = 0)
        {
            // parcelas 0 makes a debit (Credito null). A value of 1 makes a credit not marked
            // TransacaoParcelada, and 2 or more mark it split, e.g. (300, 3) is credit in 3
            // installments.
            var pagamento = new Pagamento { CodigoPessoa = "42", Valor = valor, Credito = parcelas == 0 ? null : new DetalhesCredito { QuantidadeParcelas = parcelas, TransacaoParcelada = parcelas > 1 } };
            return service.Receber(pagamento);
        }

        private static Lancamento[] Pendentes(TefService service)
        {
            return service.GetPendente(CAIXA);
        }

        [Fact]
        public void Autenticar_diz_se_a_chave_foi_aceita_e_se_o_gerenciador_esta_no_ar()
        {
            var service = this.Criar();
            Assert.True(service.Autenticado && service.Iniciado);

            // Changing only the key on the live Configuracao makes the next Autenticar fail with
            // code 1 while Iniciado stays true. A refused key is reported apart from whether the
            // manager is running.
            service.Configuracao.ChaveAutenticacao = "OUTRA";
            var recusada = service.Autenticar();
            Assert.Equal(1, recusada.Codigo);
            Assert.Equal("PDV não autenticado no NorlavikGpPlus", recusada.Mensagem);
            Assert.False(service.Autenticado);
            Assert.True(recusada.Iniciado);
        }

        [Fact]
        public void Receber_debito_lanca_no_back_office_e_ResolverPagamento_confirma()
        {
            var service = this.Criar();
            var aprovada = Receber(service, 12.34);

            Assert.Equal(0, aprovada.Codigo);
            // The receipt formats money with a comma decimal separator, so 12.34 appears as "R$
            // 12,34".
            Assert.Contains("VALOR R$ 12,34", aprovada.Aprovada.CupomCliente);
            // The password prompt reaches the progress sink, not the return value.
            Assert.Contains(this.relatorio, r => r.Mensagem == "DIGITE A SENHA");
            // The approval's NumeroControle is stored on the back-office entry as TefControle,
            // which is how the entry is tied to the card transaction.
            Assert.Equal(aprovada.Aprovada.NumeroControle, aprovada.Result.Lancamento.TefControle);
            Assert.Equal(12.34m, aprovada.Result.Lancamento.ValorLancamento);
            Assert.Same(aprovada.Aprovada, service.UltimaResposta.Aprovada);

            // Confirming returns the same Aprovada instance and puts the entry on the pending list
            // for station CAIXA.
            Assert.Same(aprovada.Aprovada, service.ResolverPagamento(true).Aprovada);
            Assert.Contains(Pendentes(service), l => l.CodigoLancamento == aprovada.Result.Lancamento.CodigoLancamento);
            // A fresh TefService with no Autenticar still returns the last approval, marked
            // Confirmada, so that record outlives the instance.
            var ultima = new TefService().UltimaAprovada();
            Assert.Equal(aprovada.Aprovada.NumeroControle, ultima.Aprovada.NumeroControle);
            Assert.True(ultima.Aprovada.Confirmada);
        }

        [Fact]
        public void Receber_credito_parcelado_responde_a_pergunta_e_ResolverPagamento_desfaz()
        {
            var service = this.Criar();
            // Receber blocks until the installment question is answered, so it runs on a pool
            // thread while this thread polls UltimaResposta for up to 10 seconds.
            var recebimento = Task.Run(() => Receber(service, 300, 3));
            SpinWait.SpinUntil(() => service.UltimaResposta?.RespostaRequerida == true, 10000);
            Assert.Contains("EM 3X", service.UltimaResposta.Mensagem);
            // While a question is open, Cancelar and Comprovante do not disturb the running
            // transaction: Processando is still true after each.
            service.Cancelar("0", "0", CAIXA);
            Assert.True(service.Processando);
            service.Comprovante("0");
            Assert.True(service.Processando);
            // Answering "1" accepts the question, and the blocked Receber then completes with an
            // approval.
            Assert.Equal(0, service.ResolverParametro("1").Codigo);
            var aprovada = recebimento.Result;

            Assert.Contains("EM 3 PARCELAS", aprovada.Aprovada.CupomCliente);
            // Undoing keeps the entry off the pending list and records the last approval as not
            // confirmed.
            service.ResolverPagamento(false);
            Assert.DoesNotContain(Pendentes(service), l => l.CodigoLancamento == aprovada.Result.Lancamento.CodigoLancamento);
            Assert.False(service.UltimaAprovada().Aprovada.Confirmada);
        }

        [Fact]
        public void Cancelar_estorna_e_muda_a_situacao_no_back_office_e_Comprovante_reimprime()
        {
            var service = this.Criar();
            var aprovada = Receber(service, 55);
            service.ResolverPagamento(true);

            var comprovante = service.Comprovante(aprovada.Aprovada.NumeroControle);
            Assert.Equal(aprovada.Aprovada.CupomCliente, comprovante.Aprovada.CupomCliente);

            var lancamento = aprovada.Result.Lancamento;
            var cancelamento = service.Cancelar(aprovada.Aprovada.NumeroControle, lancamento.CodigoLancamento, CAIXA);
            Assert.Equal(0, cancelamento.Codigo);
            Assert.NotEqual(aprovada.Aprovada.NumeroControle, cancelamento.Aprovada.NumeroControle);
            Assert.Contains("CANCELAMENTO", cancelamento.Aprovada.CupomCliente);
            Assert.Equal(2, cancelamento.Result.Lancamento.CodigoSituacaoTef);
            Assert.DoesNotContain(Pendentes(service), l => l.CodigoLancamento == lancamento.CodigoLancamento);
        }

        [Fact]
        public void Recusas_chegam_com_codigo_e_mensagem()
        {
            var service = this.Criar();
            Receber(service, 5);
            service.ResolverPagamento(true);
            var recebimento = Task.Run(() => Receber(service, 10, 2));
            SpinWait.SpinUntil(() => service.UltimaResposta?.RespostaRequerida == true, 10000);
            // Answering "2" makes the manager refuse. The result carries code 8 and the refusal
            // text, with Aprovada null.
            service.ResolverParametro("2");
            Assert.Equal(8, recebimento.Result.Codigo);
            Assert.Equal("OPERAÇÃO CANCELADA", recebimento.Result.Mensagem);
            Assert.Null(recebimento.Result.Aprovada);

            // A reprint of an unknown control number returns message text rather than throwing.
            Assert.Equal("TRANSAÇÃO NÃO ENCONTRADA", service.Comprovante("0").Mensagem);
            // ApiTefClient is called directly with a launch code that does not exist. It reports
            // Sucesso false, with the code in Message.
            var cancelamento = new ApiTefClient(TAGONE).CancelarTef("999", CAIXA);
            Assert.False(cancelamento.Sucesso);
            Assert.Equal("Lançamento 999 não encontrado", cancelamento.Message);
        }

        [Fact]
        public void Primeira_execucao_pergunta_a_configuracao_no_console()
        {
            // Nothing writes config.xml here before Deserialize, which then takes its answers from
            // Console.In.
            Environment.CurrentDirectory = PastaTemporaria();
            var entrada = Console.In;
            try
            {
                // Answers go in order: integrator choice, COM port, CNPJ, PDV, administrator
                // password. ChaveAutenticacao is never typed but is still expected to equal CHAVE.
                Console.SetIn(new StringReader("1\n3\n" + CNPJ + "\n2\n" + SENHA + "\n"));
                var config = HelpConfig.Deserialize();
                Assert.Equal(TefIntegrador.PagSeguro, config.Integrador);
                Assert.Equal(3, config.PortaCom);
                Assert.Equal("2", config.PDV);
                Assert.Equal(CHAVE, config.ChaveAutenticacao);
                // TefFactory.Deserialize reads the same CNPJ with no further input, so the console
                // answers persist for later readers.
                Assert.Equal(CNPJ, TefFactory.Deserialize().CNPJ);
            }
            finally
            {
                // Console.In is process-wide, and restoring it stops later tests reading this
                // exhausted reader.
                Console.SetIn(entrada);
            }
        }

        [Fact]
        public void PagSeguro_recebe_reimprime_e_cancela_pelo_pinpad()
        {
            var service = this.Criar(TefIntegrador.PagSeguro, 3);
            var aprovada = Receber(service, 25, 2);
            Assert.Equal(0, aprovada.Codigo);
            // The amount and installment count both appear in the receipt, e.g. 25 in 2 becomes
            // "R$ 25,00 EM 2X".
            Assert.Contains("VALOR R$ 25,00 EM 2X", aprovada.Aprovada.CupomCliente);
            Assert.Contains(this.relatorio, r => r.Mensagem == "DIGITE A SENHA");
            Assert.Equal(aprovada.Aprovada.NumeroControle, aprovada.Result.Lancamento.TefControle);
            Assert.Equal(0, service.ResolverPagamento(true).Codigo);

            Assert.Equal(aprovada.Aprovada.CupomCliente, service.Comprovante(aprovada.Aprovada.NumeroControle).Aprovada.CupomCliente);
            var cancelamento = service.Cancelar(aprovada.Aprovada.NumeroControle, aprovada.Result.Lancamento.CodigoLancamento, CAIXA);
            Assert.Equal(0, cancelamento.Codigo);
            Assert.Contains("CANCELAMENTO", cancelamento.Aprovada.CupomCliente);
            Assert.Equal(2, cancelamento.Result.Lancamento.CodigoSituacaoTef);
            // A second Cancelar of the already cancelled transaction, with launch code "0", is
            // expected to return -2022.
            Assert.Equal(-2022, service.Cancelar(aprovada.Aprovada.NumeroControle, "0", CAIXA).Codigo);

            var desfeita = Receber(service, 30);
            var codigoLancamento = desfeita.Result.Lancamento.CodigoLancamento;
            // The undone debit leaves no pending entry, and cancelling it later returns the same
            // -2022 as a repeated cancel.
            service.ResolverPagamento(false);
            Assert.DoesNotContain(Pendentes(service), l => l.CodigoLancamento == codigoLancamento);
            Assert.Equal(-2022, service.Cancelar(desfeita.Aprovada.NumeroControle, "0", CAIXA).Codigo);
        }

        [Fact]
        public void PagSeguro_recusa_com_o_texto_do_codigo()
        {
            var service = this.Criar(TefIntegrador.PagSeguro, 3);
            // A zero amount is refused with code -2001 and the text "Valor inválido".
            var recusada = Receber(service, 0);
            Assert.Equal(-2001, recusada.Codigo);
            Assert.Equal("Valor inválido", recusada.Mensagem);
            Assert.Equal(-2005, service.Cancelar("PS0", "0", CAIXA).Codigo);
            Assert.Equal("Transação não encontrada", service.Comprovante("PS0").Mensagem);

            // Setting PortaCom to 0 on the live config makes the next Autenticar fail and leaves
            // Iniciado false, unlike a refused key.
            service.Configuracao.PortaCom = 0;
            Assert.Equal("Porta COM inválida", service.Autenticar().Mensagem);
            Assert.False(service.Iniciado);
        }

        /// <summary>
        /// Appends each report to the list it was given, in the order Report is called, on the
        /// caller's thread.
        /// </summary>
        private class Relatorio : IProgress<Resposta>
        {
            private readonly List<Resposta> respostas;

            public Relatorio(List<Resposta> respostas)
            {
                this.respostas = respostas;
            }

            public void Report(Resposta value)
            {
                this.respostas.Add(value);
            }
        }
    }
}
