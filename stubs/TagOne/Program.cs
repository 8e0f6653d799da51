// Stand-in for the TagOne back office that ApiTefClient calls under /odata/: it keeps the TEF
// payments of each station as lancamentos, in memory, and serves them on the URL that TagOne.json
// gives. A lancamento belongs to the caixa resumo of its station (CodigoCaixaResumo = CodigoEstacao).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TagOne
{
    public static class Program
    {
        private const int FORMA_PAGAMENTO_TEF = 3, SITUACAO_APROVADA = 1, SITUACAO_CANCELADA = 2;
        private static readonly List<JObject> Lancamentos = new List<JObject>();
        private static int sequencia;

        public static void Main()
        {
            var url = (string)JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "TagOne.json")))["Url"];
            var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            Console.WriteLine("TagOne (stand-in) em " + url + "odata/");
            while (true)
            {
                var contexto = listener.GetContext();
                int status;
                object corpo;
                try
                {
                    status = Atender(contexto.Request, out corpo);
                }
                catch (Exception ex)
                {
                    status = 400;
                    corpo = Erro(ex.Message);
                }
                var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(corpo));
                contexto.Response.StatusCode = status;
                contexto.Response.ContentType = "application/json; charset=utf-8";
                contexto.Response.OutputStream.Write(bytes, 0, bytes.Length);
                contexto.Response.Close();
            }
        }

        private static int Atender(HttpListenerRequest requisicao, out object corpo)
        {
            var caminho = Uri.UnescapeDataString(requisicao.Url.AbsolutePath);
            var pendente = Regex.Match(caminho, @"^/odata/PagamentoTef/GetPendente\(CodigoCaixaResumo='(.*)'\)$");
            if (requisicao.HttpMethod == "GET" && pendente.Success)
            {
                corpo = new { value = Lancamentos.Where(l => (string)l["CodigoCaixaResumo"] == pendente.Groups[1].Value && (int)l["CodigoSituacaoTef"] == SITUACAO_APROVADA) };
                return 200;
            }

            var dados = requisicao.HttpMethod == "POST" ? JObject.Parse(new StreamReader(requisicao.InputStream).ReadToEnd()) : null;
            if (dados != null && caminho == "/odata/PagamentoTef/LancarTef")
            {
                if ((double)dados["Valor"] <= 0 || string.IsNullOrEmpty((string)dados["Controle"]))
                {
                    corpo = Erro("Pagamento TEF sem valor ou sem controle");
                    return 400;
                }
                var lancamento = new JObject
                {
                    ["CodigoLancamento"] = (++sequencia).ToString(),
                    ["CodigoFormaPagamento"] = FORMA_PAGAMENTO_TEF,
                    ["CodigoPessoa"] = dados["CodigoPessoa"],
                    ["ValorLancamento"] = (decimal)dados["Valor"],
                    ["CodigoCaixaResumo"] = (string)dados["CodigoEstacao"],
                    ["CartaoAutorizacao"] = dados["Autorizacao"],
                    ["TefControle"] = dados["Controle"],
                    ["CodigoSituacaoTef"] = SITUACAO_APROVADA
                };
                Lancamentos.Add(lancamento);
                corpo = lancamento;
                return 200;
            }

            if (dados != null && caminho == "/odata/PagamentoTef/CancelarTef")
            {
                var lancamento = Lancamentos.FirstOrDefault(l => (string)l["CodigoLancamento"] == (string)dados["CodigoLancamento"]);
                if (lancamento == null)
                {
                    corpo = Erro("Lançamento " + dados["CodigoLancamento"] + " não encontrado");
                    return 400;
                }
                if ((bool)dados["Delete"])
                {
                    Lancamentos.Remove(lancamento);
                }
                lancamento["CodigoSituacaoTef"] = SITUACAO_CANCELADA;
                corpo = lancamento;
                return 200;
            }

            corpo = Erro("Rota não encontrada: " + caminho);
            return 404;
        }

        private static object Erro(string mensagem)
        {
            return new { Sucesso = false, Tipo = "error", Title = "TagOne", Message = mensagem };
        }
    }
}
