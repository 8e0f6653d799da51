/*
 * Runs the built web API executable under mono as a separate process and exercises it over HTTP
 * and SignalR. Programa is a class fixture that prepares a working folder and answers the
 * first-run console questions through redirected stdin. It then waits until api/Values responds
 * and kills the process on dispose, so every WebApiTests test shares one running server and its
 * state. The tests cover the values and Swagger endpoints, configuration validation and CORS, the
 * TefService controller with an interactive question, the "tef" hub's connection checks, and the
 * tray menu handlers reached by reflection.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using GalreTor.TEF.WebApi;
using Microsoft.AspNetCore.SignalR.Client;
using Newtonsoft.Json.Linq;
using Xunit;
using static GalreTor.TEF.Tests.Ambiente;

namespace GalreTor.TEF.Tests
{
    /// <summary>
    /// The program as README's start command runs it: its output folder's exe, in a working folder
    /// that holds what it reads there, after the first run's console setup.
    /// </summary>
    public sealed class Programa : IDisposable
    {
        public const string URL = "http://localhost:5010/";
        /// <summary>
        /// The tests depend on the Debug net48 build already existing under Raiz.
        /// </summary>
        private static readonly string Saida = Path.Combine(Raiz, "GalreTor.TEF.WebApi", "bin", "Debug", "net48");
        private readonly Process processo;

        public Programa()
        {
            var pasta = PastaTemporaria();
            // File.Copy without overwrite throws if a file is already there, so the folder must
            // not already hold these names.
            foreach (var arquivo in new[] { "favicon.ico", "update.xml", "GalreTor.TEF.WebApi.xml" })
            {
                File.Copy(Path.Combine(Saida, arquivo), Path.Combine(pasta, arquivo));
            }
            File.WriteAllText(Path.Combine(pasta, "hosting.json"), "{ \"urls\": \"" + URL.TrimEnd('/') + "\" }");
            // The exe runs under mono with the new folder as WorkingDirectory, so it finds
            // hosting.json and the copied files there. Stdin is redirected for the setup answers.
            var inicio = new ProcessStartInfo("mono", "\"" + Path.Combine(Saida, "GalreTor.TEF.WebApi.exe") + "\"") { UseShellExecute = false, WorkingDirectory = pasta, RedirectStandardInput = true, RedirectStandardOutput = true };
            this.processo = Process.Start(inicio);
            // Answers go in order: integrator 0, CNPJ, PDV 1, password. Unlike the console test,
            // no COM port answer follows the integrator choice.
            this.processo.StandardInput.Write("0\n" + CNPJ + "\n1\n" + SENHA + "\n");
            // Reading stdout asynchronously with an empty handler drains the redirected pipe, so
            // the child does not stall once it fills.
            this.processo.OutputDataReceived += (s, e) => { };
            this.processo.BeginOutputReadLine();
            this.Http = new HttpClient { BaseAddress = new Uri(URL) };
            // The server is polled every 500 ms for up to 90 seconds. If it never answers, the
            // constructor still returns and the tests fail on their own requests.
            var limite = DateTime.Now.AddSeconds(90);
            while (!this.Responde() && DateTime.Now < limite)
            {
                Thread.Sleep(500);
            }
        }

        public HttpClient Http { get; private set; }

        private bool Responde()
        {
            try
            {
                // .Result wraps connection failures in AggregateException, which means "not up
                // yet"; any other exception propagates.
                return this.Http.GetAsync("api/Values").Result.IsSuccessStatusCode;
            }
            catch (AggregateException)
            {
                return false;
            }
        }

        public void Dispose()
        {
            this.processo.Kill();
        }
    }

    [Collection("stand-ins")]
    public class WebApiTests : IClassFixture<Programa>
    {
        private readonly HttpClient http;

        public WebApiTests(Programa programa)
        {
            this.http = programa.Http;
        }

        private string Ler(HttpResponseMessage resposta)
        {
            return resposta.Content.ReadAsStringAsync().Result;
        }

        /// <summary>
        /// campos holds alternating names and values, e.g. ("CNPJ","123","PDV","1") posts
        /// CNPJ=123&amp;PDV=1. A repeated name keeps its last value, and the count must be even.
        /// </summary>
        private HttpResponseMessage Postar(string rota, params string[] campos)
        {
            var valores = new Dictionary<string, string>();
            for (var i = 0; i < campos.Length; i += 2)
            {
                valores[campos[i]] = campos[i + 1];
            }
            return this.http.PostAsync(rota, new FormUrlEncodedContent(valores)).Result;
        }

        private static HubConnection Hub(string consulta, string origem = null)
        {
            // Origin defaults to the back-office URL with "/odata/" removed, the origin the CORS
            // test expects to be allowed. consulta follows "tef", e.g. "?CodigoEstacao=7".
            return new HubConnectionBuilder().WithUrl(Programa.URL + "tef" + consulta, o => o.Headers["Origin"] = origem ?? TAGONE.Replace("/odata/", "")).Build();
        }

        [Fact]
        public void Values_e_Swagger_com_os_comentarios_XML()
        {
            Assert.Equal("[\"value1\",\"value2\"]", this.Ler(this.http.GetAsync("api/Values").Result));
            Assert.Equal("value", this.Ler(this.http.GetAsync("api/Values/5").Result));
            // The root path serves Swagger UI, and swagger.json carries summary text from the XML
            // documentation file copied into the folder.
            Assert.Contains("swagger-ui", this.Ler(this.http.GetAsync("").Result));
            Assert.Contains("Recupera as configurações da estação", this.Ler(this.http.GetAsync("swagger/v1/swagger.json").Result));
        }

        [Fact]
        public void TefConfiguracao_grava_e_recusa_CNPJ_ou_PDV_invalido()
        {
            Assert.Equal(CNPJ, (string)JObject.Parse(this.Ler(this.http.GetAsync("api/TefConfiguracao").Result))["cnpj"]);

            // Validation failures come back as status 400 with the reason as plain text.
            var cnpj = this.Postar("api/TefConfiguracao", "CNPJ", "123", "PDV", "1");
            Assert.Equal(400, (int)cnpj.StatusCode);
            Assert.Equal("CNPJ inválido", this.Ler(cnpj));
            Assert.Equal("PDV inválido", this.Ler(this.Postar("api/TefConfiguracao", "CNPJ", CNPJ, "PDV", "0")));

            // A full valid form with CodigoEstacao 9 is saved, and the next GET returns 9, so the
            // posted configuration persists across requests.
            var gravada = this.Postar("api/TefConfiguracao", "CNPJ", CNPJ, "PDV", "1", "SenhaAdministrador", SENHA, "ChaveAutenticacao", CHAVE, "TagOneUrl", TAGONE, "CodigoEstacao", "9");
            Assert.True(gravada.IsSuccessStatusCode);
            Assert.Equal(9, (int)JObject.Parse(this.Ler(this.http.GetAsync("api/TefConfiguracao").Result))["codigoEstacao"]);

            Func<string, HttpResponseMessage> preflight = origem =>
            {
                var pedido = new HttpRequestMessage(HttpMethod.Options, "api/TefConfiguracao");
                pedido.Headers.Add("Origin", origem);
                pedido.Headers.Add("Access-Control-Request-Method", "POST");
                return this.http.SendAsync(pedido).Result;
            };
            var backOffice = TAGONE.Replace("/odata/", "");
            // Only the back-office origin is echoed back; another localhost port gets no allow
            // header at all.
            Assert.Equal(new[] { backOffice }, preflight(backOffice).Headers.GetValues("Access-Control-Allow-Origin"));
            Assert.False(preflight("http://localhost:5999").Headers.Contains("Access-Control-Allow-Origin"));
        }

        [Fact]
        public void TefService_autentica_recebe_responde_finaliza_e_reimprime()
        {
            var autenticar = JObject.Parse(this.Ler(this.http.GetAsync("api/TefService/Autenticar").Result));
            Assert.True((bool)autenticar["autenticado"]);
            Assert.Equal("1.0.0.0", this.Ler(this.http.GetAsync("api/TefService/Versão Servico").Result));

            // Restores the known-good configuration before starting a transaction on the shared
            // server.
            this.Postar("api/TefConfiguracao", "CNPJ", CNPJ, "PDV", "1", "SenhaAdministrador", SENHA, "ChaveAutenticacao", CHAVE, "TagOneUrl", TAGONE, "CodigoEstacao", "9");
            // The POST blocks until the question is answered, so it runs on a pool thread. The
            // dotted names bind to Credito's nested properties.
            var transacao = Task.Run(() => this.Postar("api/TefService/Transacao", "Valor", "70", "Credito.QuantidadeParcelas", "2", "Credito.TransacaoParcelada", "true"));
            // Status is polled for up to 15 seconds until the server reports that a reply is
            // needed.
            SpinWait.SpinUntil(() => (bool?)this.Status()["respostaRequerida"] == true, 15000);
            Assert.Contains("EM 2X", (string)this.Status()["mensagem"]);
            Assert.True(this.Postar("api/TefService/ResponderParametro?value=1").IsSuccessStatusCode);

            var aprovada = JObject.Parse(this.Ler(transacao.Result));
            Assert.Equal(0, (int)aprovada["codigo"]);
            var controle = (string)aprovada["aprovada"]["numeroControle"];
            // Confirming through FinalizaPagamento returns the same approval, identified by
            // numeroControle.
            Assert.Equal(controle, (string)JObject.Parse(this.Ler(this.Postar("api/TefService/FinalizaPagamento?confirma=true")))["aprovada"]["numeroControle"]);
            Assert.Contains("EM 2 PARCELAS", (string)JObject.Parse(this.Ler(this.Postar("api/TefService/Comprovante?NumeroControle=" + controle)))["aprovada"]["cupomCliente"]);
        }

        private JObject Status()
        {
            var texto = this.Ler(this.http.GetAsync("api/TefService/Status Servico").Result);
            // An empty body becomes an empty JObject, so the indexer yields null and the polling
            // condition stays false instead of throwing.
            return string.IsNullOrEmpty(texto) ? new JObject() : JObject.Parse(texto);
        }

        [Fact]
        public void Hub_tef_recebe_lista_pendentes_e_cancela()
        {
            var eventos = new List<string>();
            var versao = new TaskCompletionSource<string>();
            var finaliza = new BlockingCollection<JObject>();
            var pendente = new TaskCompletionSource<JArray>();
            var hub = Hub("?CodigoEstacao=7");
            // Handlers are registered before StartAsync, so the "version" message sent on connect
            // is not missed.
            hub.On<string>("version", v => versao.TrySetResult(v));
            // Hub handlers run on connection threads, so additions to the shared list are locked.
            hub.On<JObject>("send", r => { lock (eventos) { eventos.Add((string)r["mensagem"]); } });
            // Both the approval and the later cancellation arrive on "finaliza", and the queue
            // hands them out in order.
            hub.On<JObject>("finaliza", finaliza.Add);
            hub.On<JArray>("pendente", p => pendente.TrySetResult(p));
            hub.StartAsync().Wait();
            Assert.Equal("1.0.0.0", versao.Task.Result);

            hub.InvokeAsync("Autenticar").Wait();
            hub.InvokeAsync("Receber", new Pagamento { CodigoPessoa = "3", Valor = 18 }).Wait();
            // Take throws OperationCanceledException if nothing arrives within 15 seconds.
            var aprovada = finaliza.Take(new CancellationTokenSource(15000).Token);
            Assert.Equal(0, (int)aprovada["codigo"]);
            Assert.Contains("DIGITE A SENHA", eventos);
            // Confirmation goes through the HTTP controller rather than the hub, and the hub's
            // pending list reflects it, so both reach the same service state.
            this.Postar("api/TefService/FinalizaPagamento?confirma=true");

            var lancamento = aprovada["result"]["lancamento"];
            // The pending list arrives through the "pendente" callback, not as the invoke's return
            // value.
            hub.InvokeAsync("Pendente", "7").Wait();
            Assert.Contains(pendente.Task.Result, l => (string)l["codigoLancamento"] == (string)lancamento["codigoLancamento"]);

            hub.InvokeAsync("Cancelar", (string)aprovada["aprovada"]["numeroControle"], (string)lancamento["codigoLancamento"], "7").Wait();
            var cancelamento = finaliza.Take(new CancellationTokenSource(15000).Token);
            Assert.Equal(0, (int)cancelamento["codigo"]);
            Assert.NotEqual((string)aprovada["aprovada"]["numeroControle"], (string)cancelamento["aprovada"]["numeroControle"]);
            Assert.Contains("CANCELAMENTO", (string)cancelamento["aprovada"]["cupomCliente"]);
            Assert.Equal(2, (int)cancelamento["result"]["lancamento"]["codigoSituacaoTef"]);
            hub.StopAsync().Wait();
        }

        [Fact]
        public void Hub_tef_sem_CodigoEstacao_ou_de_outra_origem_nao_fica_conectado()
        {
            // Two rejected cases: no CodigoEstacao, and a valid station from an origin not on the
            // allowed list. In both, the handshake completes and the server then closes the
            // connection with an error.
            foreach (var hub in new[] { Hub(""), Hub("?CodigoEstacao=7", "http://localhost:5999") })
            {
                var fechada = new TaskCompletionSource<Exception>();
                hub.Closed += e => { fechada.TrySetResult(e); return Task.CompletedTask; };
                hub.StartAsync().Wait();
                Assert.True(fechada.Task.Wait(10000));
                Assert.Equal("The server closed the connection with the following error: Connection closed with an error.", fechada.Task.Result.Message);
            }
        }

        [Fact]
        public void Menu_da_bandeja_mostra_e_esconde_o_console()
        {
            // Showing first fixes a known state. ShowWindow returns the state before the call, so
            // each later return shows what the previous handler did.
            ShowWindow((IntPtr)1, SW_SHOW);
            Clicar("MnuHideConsole_Click");
            Assert.Equal(0, ShowWindow((IntPtr)1, SW_HIDE));
            Clicar("MnuShowConsole_Click");
            Assert.Equal(1, ShowWindow((IntPtr)1, SW_SHOW));
            // Program.Hide leaves the console hidden, so the next show returns 0.
            Program.Hide();
            Assert.Equal(0, ShowWindow((IntPtr)1, SW_SHOW));
        }

        /// <summary>
        /// ShowWindow of the Win32Console stand-in that the program calls: it returns the state before.
        /// </summary>
        [DllImport("libwin32console.so")]
        private static extern int ShowWindow(IntPtr janela, int comando);

        /// <summary>
        /// The command values passed to ShowWindow: hide is 0 and show is 5.
        /// </summary>
        private const int SW_HIDE = 0, SW_SHOW = 5;

        /// <summary>
        /// Calls a private static event handler by name with a null sender and empty args, as a
        /// tray menu click would.
        /// </summary>
        private static void Clicar(string manipulador)
        {
            typeof(Program).GetMethod(manipulador, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { null, EventArgs.Empty });
        }
    }
}
