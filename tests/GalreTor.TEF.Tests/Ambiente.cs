/*
 * Starts the NorlavikGpPlus and TagOne executables built under stubs and kills them on dispose, so
 * every test in the collection works against the same two live processes. The assembly attribute
 * turns off xUnit parallelization, so tests take turns with those processes and the state they
 * keep. The static helpers give a new folder, an authenticated client, and a polling loop.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using GalreTor.TEF;
using Norlavik.Gp.Api.Com;
using Norlavik.Gp.Api.Com.Model;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GalreTor.TEF.Tests
{
    /// <summary>
    /// Starts the stand-ins that README's start command starts: the payment manager NorlavikGpPlus
    /// and the TagOne back office, each with the settings it ships with.
    /// </summary>
    public sealed class Ambiente : IDisposable
    {
        public const string CNPJ = "12345678000195", CHAVE = "CHAVE-PDV-LOCAL", SENHA = "1234", TAGONE = "http://localhost:5100/odata/";
        /// <summary>
        /// A base directory such as tests/GalreTor.TEF.Tests/bin/Debug/net10.0 climbs to Debug,
        /// bin, GalreTor.TEF.Tests, tests and then the repository root.
        /// </summary>
        public static readonly string Raiz = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", ".."));

        private readonly Process tagOne;

        public Ambiente()
        {
            this.Gerenciador = Iniciar("NorlavikGpPlus");
            this.tagOne = Iniciar("TagOne");
        }

        public Process Gerenciador { get; private set; }

        public static Process Iniciar(string nome)
        {
            // The executables must already be built in Debug for net10.0, or Process.Start throws
            // and the fixture cannot be built.
            var arquivo = Path.Combine(Raiz, "stubs", nome, "bin", "Debug", "net10.0", nome);
            // Redirecting standard input, which needs UseShellExecute false, lets a test type into
            // the manager's console.
            return Process.Start(new ProcessStartInfo(arquivo) { UseShellExecute = false, RedirectStandardInput = true });
        }

        public void ReiniciarGerenciador(Action semGerenciador)
        {
            this.Gerenciador.Kill();
            // Waiting for exit makes semGerenciador run with no manager. The new process replaces
            // Gerenciador, so Dispose and later tests use it. An exception from semGerenciador
            // skips the restart.
            this.Gerenciador.WaitForExit();
            semGerenciador();
            this.Gerenciador = Iniciar("NorlavikGpPlus");
        }

        /// <summary>
        /// An empty temporary working folder, as the program's output folder is on a first run.
        /// </summary>
        public static string PastaTemporaria()
        {
            var pasta = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(pasta);
            return pasta;
        }

        public static ClienteNorlavik ClienteAutenticado()
        {
            var cliente = new ClienteNorlavik();
            Assert.Equal((int)ResponseCode.Success, cliente.AutenticarPdv(CNPJ, 1, CHAVE));
            return cliente;
        }

        /// <summary>
        /// Iterates until the operation ends or asks a question.
        /// </summary>
        public static IIteracaoTef Iterar(ClienteNorlavik cliente)
        {
            // The loop polls every 50 ms for up to 30 seconds and passes over every other
            // iteration type, such as progress messages.
            var limite = DateTime.Now.AddSeconds(30);
            while (DateTime.Now < limite)
            {
                var iteracao = cliente.IterarOperacaoTef();
                if (iteracao is IRespostaOperacaoAprovada || iteracao is IRespostaOperacaoRecusada || iteracao is RequisicaoParametro)
                {
                    return iteracao;
                }
                Thread.Sleep(50);
            }
            throw new TimeoutException();
        }

        public void Dispose()
        {
            this.Gerenciador.Kill();
            this.tagOne.Kill();
        }
    }

    /// <summary>
    /// xUnit builds one Ambiente for every class in this collection and disposes it after the last
    /// of them.
    /// </summary>
    [CollectionDefinition("stand-ins")]
    public class AmbienteCollection : ICollectionFixture<Ambiente>
    {
    }
}
