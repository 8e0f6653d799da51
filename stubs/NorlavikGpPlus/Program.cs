// Stand-in for NorlavikGpPlus, the payment manager program that Norlavik.Gp.Api.Com talks to. It
// serves the named pipe "NORLAVIK" with the JSON messages that RequestSerializer writes and
// ResponseSerializer reads. There is no acquirer and no pinpad: approvals are computed from the
// request, and pinpad input is read from this program's console. Its settings are in
// NorlavikGpPlus.json. It is built for .NET, so that its process bears the name of its apphost,
// NorlavikGpPlus, which ProcessWrapper looks for.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading;
using NamedPipeWrapper;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace NorlavikGpPlus
{
    public static class Program
    {
        public static void Main()
        {
            var gerenciador = new Gerenciador();
            Console.WriteLine("NorlavikGpPlus (stand-in) atendendo o pipe NORLAVIK");
            while (true)
            {
                var pipe = new NamedPipeServerStream("NORLAVIK", PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances);
                pipe.WaitForConnection();
                var sessao = new Sessao(gerenciador, new NamedPipeConnection<string, string>("NORLAVIK", pipe));
                new Thread(sessao.Atender) { IsBackground = true }.Start();
            }
        }
    }

    public class Transacao
    {
        public string Operacao;
        public double Valor;
        public int Tipo;
        public int Parcelas;
        public ulong Nsu;
        public string NumeroControle;
        public string Autorizacao;
        public bool Confirmada;
        public bool Cancelada;
    }

    /// <summary>
    /// What all pipe sessions share: the settings, the sequences and the transactions.
    /// </summary>
    public class Gerenciador
    {
        private static readonly JObject Configuracao = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "NorlavikGpPlus.json")));
        public readonly string Cnpj = (string)Configuracao["CNPJ"];
        public readonly int Checkout = (int)Configuracao["Checkout"];
        public readonly string Chave = (string)Configuracao["ChaveAutenticacao"];
        public readonly string SenhaAdministrativa = (string)Configuracao["SenhaAdministrativa"];
        public readonly int Intervalo = (int)Configuracao["IntervaloPassosMs"];
        public readonly List<Transacao> Transacoes = new List<Transacao>();
        private readonly CultureInfo cultura = new CultureInfo("pt-BR");
        private ulong nsu;

        public Transacao Registrar(string operacao, double valor, int tipo, int parcelas)
        {
            lock (this.Transacoes)
            {
                this.nsu++;
                var transacao = new Transacao
                {
                    Operacao = operacao,
                    Valor = valor,
                    Tipo = tipo,
                    Parcelas = parcelas,
                    Nsu = this.nsu,
                    NumeroControle = (this.Checkout * 1000000 + (int)this.nsu).ToString("D10"),
                    Autorizacao = (this.nsu * 7919 % 1000000).ToString("D6")
                };
                this.Transacoes.Add(transacao);
                return transacao;
            }
        }

        public Transacao Buscar(Func<Transacao, bool> criterio)
        {
            lock (this.Transacoes)
            {
                return this.Transacoes.LastOrDefault(criterio);
            }
        }

        public object Aprovacao(Transacao t, int receiptType)
        {
            var bandeiras = new Dictionary<int, string> { { 1, "MASTERCARD" }, { 2, "MAESTRO" }, { 5, "CREDIARIO" } };
            var corpo = string.Format(this.cultura, "CNPJ {0} PDV {1}\n{2} {3}\nVALOR R$ {4:N2}{5}\nNSU {6} CONTROLE {7}\nAUTORIZACAO {8}",
                this.Cnpj, this.Checkout, t.Operacao, bandeiras[t.Tipo], t.Valor,
                t.Parcelas > 1 ? string.Format("\nEM {0} PARCELAS", t.Parcelas) : "", t.Nsu, t.NumeroControle, t.Autorizacao);
            return new
            {
                CodigoAutorizacaoAdquirente = t.Autorizacao,
                CodigoBandeiraCartao = t.Tipo,
                CupomCliente = receiptType == 2 ? null : "VIA CLIENTE\n" + corpo,
                CupomLojista = receiptType == 1 ? null : "VIA ESTABELECIMENTO\n" + corpo,
                CupomReduzido = string.Format(this.cultura, "{0} R$ {1:N2} NSU {2}", bandeiras[t.Tipo], t.Valor, t.Nsu),
                NsuAdquirente = t.Nsu.ToString("D9"),
                NsuTef = t.Nsu,
                NumeroAfiliacao = this.Cnpj.Substring(0, 8),
                NumeroCartaoCliente = "************" + (t.Nsu % 10000).ToString("D4"),
                NumeroControle = t.NumeroControle,
                NomeAdquirente = "ADQUIRENTE LOCAL",
                NomeBandeiraCartao = bandeiras[t.Tipo]
            };
        }
    }

    /// <summary>
    /// One connected client. Payments and administrative tasks run on their own thread, sending
    /// their steps, while this thread keeps reading the answers that the client sends.
    /// </summary>
    public class Sessao
    {
        private const int NAO_AUTENTICADO = 1, NAO_ENCONTRADA = 6, SENHA_INVALIDA = 7, CANCELADA = 8, PINPAD_SEM_DADO = 9, INVALIDA = 10;

        private readonly Gerenciador gerenciador;
        private readonly NamedPipeConnection<string, string> conexao;
        private readonly List<Transacao> pendentes = new List<Transacao>();
        private readonly BlockingCollection<JObject> respostas = new BlockingCollection<JObject>();
        private bool autenticado;
        private volatile bool perguntando;

        public Sessao(Gerenciador gerenciador, NamedPipeConnection<string, string> conexao)
        {
            this.gerenciador = gerenciador;
            this.conexao = conexao;
        }

        public void Atender()
        {
            try
            {
                this.conexao.Write(string.Empty);
                string texto;
                while ((texto = this.conexao.Read()) != null)
                {
                    this.Tratar(JObject.Parse(texto));
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Sessão encerrada: " + ex.Message);
            }
            finally
            {
                this.conexao.Close();
            }
        }

        private void Tratar(JObject requisicao)
        {
            var detalhes = requisicao["details"] as JObject ?? new JObject();
            switch ((int)requisicao["requestType"])
            {
                case 4:
                    this.autenticado = (string)detalhes["merchantCnpj"] == this.gerenciador.Cnpj
                        && (int)detalhes["checkout"] == this.gerenciador.Checkout
                        && (string)detalhes["apiKey"] == this.gerenciador.Chave;
                    this.Enviar(5, new { IsAuthenticated = this.autenticado });
                    break;
                case 1:
                case 2:
                    if (!this.autenticado)
                    {
                        this.Recusar(NAO_AUTENTICADO, "PDV NÃO AUTENTICADO");
                        break;
                    }
                    var tarefa = (int)requisicao["requestType"] == 1 ? (Action<JObject>)this.Pagar : this.Administrar;
                    new Thread(() => tarefa(detalhes)) { IsBackground = true }.Start();
                    break;
                case 3:
                    this.Finalizar((int)requisicao["action"]);
                    break;
                case 7:
                    if (this.perguntando)
                    {
                        this.respostas.Add(detalhes);
                    }
                    break;
                case 6:
                    this.LerPinpad((int)detalhes["pinpadInput"]);
                    break;
                default:
                    this.Recusar(INVALIDA, "REQUISIÇÃO INVÁLIDA");
                    break;
            }
        }

        private void Pagar(JObject detalhes)
        {
            var valor = (double)detalhes["paymentAmount"];
            var tipo = (int)detalhes["transactionType"];
            var parcelas = (int?)detalhes["installmentAmount"] ?? 1;
            if (valor <= 0 || parcelas < 1)
            {
                this.Recusar(INVALIDA, "VALOR OU PARCELAS INVÁLIDOS");
                return;
            }

            this.Passo("INSIRA OU PASSE O CARTÃO");
            if (tipo == 1)
            {
                this.perguntando = true;
                this.Enviar(4, new { Texto = string.Format(new CultureInfo("pt-BR"), "CONFIRMA CRÉDITO DE R$ {0:N2} EM {1}X? 1-SIM 2-NÃO", valor, parcelas) });
                var resposta = this.respostas.Take();
                this.perguntando = false;
                if ((int)resposta["action"] != 1 || (string)resposta["parameter"] != "1")
                {
                    this.Recusar(CANCELADA, "OPERAÇÃO CANCELADA");
                    return;
                }
            }
            this.Passo("DIGITE A SENHA");
            this.Passo("PROCESSANDO...");

            var transacao = this.gerenciador.Registrar(tipo == 5 ? "CREDIARIO" : tipo == 1 ? "CREDITO" : "DEBITO", valor, tipo, parcelas);
            lock (this.pendentes)
            {
                this.pendentes.Add(transacao);
            }
            this.Enviar(1, this.gerenciador.Aprovacao(transacao, 3));
        }

        /// <summary>
        /// A password marks a reversal, a control number a reprint, and neither the last receipt.
        /// </summary>
        private void Administrar(JObject detalhes)
        {
            var controle = (string)detalhes["administrativeCode"];
            var senha = (string)detalhes["administrativePassword"];
            if (senha != null && senha != this.gerenciador.SenhaAdministrativa)
            {
                this.Recusar(SENHA_INVALIDA, "SENHA ADMINISTRATIVA INVÁLIDA");
                return;
            }

            var original = this.gerenciador.Buscar(t => t.Confirmada && (controle == null || t.NumeroControle == controle) && (senha == null || !t.Cancelada));
            if (original == null)
            {
                this.Recusar(NAO_ENCONTRADA, "TRANSAÇÃO NÃO ENCONTRADA");
                return;
            }

            this.Passo("PROCESSANDO...");
            if (senha == null)
            {
                this.Enviar(1, this.gerenciador.Aprovacao(original, (int)detalhes["receiptType"]));
                return;
            }

            original.Cancelada = true;
            var estorno = this.gerenciador.Registrar("CANCELAMENTO", original.Valor, original.Tipo, original.Parcelas);
            estorno.Confirmada = true;
            this.Enviar(1, this.gerenciador.Aprovacao(estorno, 3));
        }

        /// <summary>
        /// Confirming or undoing takes every payment approved in this session since the last
        /// confirmation; waiting for more multi-card payments keeps them pending. No reply is sent.
        /// </summary>
        private void Finalizar(int acao)
        {
            if (acao == 1)
            {
                return;
            }

            lock (this.pendentes)
            {
                foreach (var transacao in this.pendentes)
                {
                    transacao.Confirmada = acao == 2;
                    transacao.Cancelada = acao == 3;
                }
                this.pendentes.Clear();
            }
        }

        private void LerPinpad(int tipo)
        {
            string valor;
            lock (this.gerenciador)
            {
                Console.WriteLine("PINPAD: DIGITE O {0}", tipo == 1 ? "CPF" : "TELEFONE");
                valor = Console.ReadLine();
            }

            if (string.IsNullOrWhiteSpace(valor))
            {
                this.Recusar(PINPAD_SEM_DADO, "DADO NÃO INFORMADO NO PINPAD");
                return;
            }
            this.Enviar(6, new { PinpadInputValue = valor.Trim() });
        }

        private void Passo(string texto)
        {
            this.Enviar(3, new { Texto = texto });
            Thread.Sleep(this.gerenciador.Intervalo);
        }

        private void Recusar(int codigo, string motivo)
        {
            this.Enviar(2, new { CodigoMotivo = codigo, Motivo = motivo });
        }

        private void Enviar(int responseType, object detalhes)
        {
            this.conexao.Write(JsonConvert.SerializeObject(new { responseType = responseType, details = detalhes }));
        }
    }
}
