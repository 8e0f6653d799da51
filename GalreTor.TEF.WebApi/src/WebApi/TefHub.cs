/*
 * SignalR hub, mapped at /tef, that admits only connections whose Origin header is in
 * OrigensPermitidas. On connect it rewrites the shared service's TagOneUrl and CodigoEstacao from
 * that connection. Its methods run service calls on pool threads and broadcast results to all
 * clients, not just the caller.
 */
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR;

namespace GalreTor.TEF.WebApi
{
    public class TefHub : Hub
    {
        public override Task OnConnectedAsync()
        {
            var httpContext = Context.GetHttpContext();
            var origem = httpContext.Request.Headers["Origin"].ToString();

            if (!Startup.OrigensPermitidas.Contains(origem))
            {
                throw new HubException("Origem não permitida");
            }

            // Shared state: each new connection overwrites it for everyone, turning an origin O
            // into O followed by "/odata/".
            TefFactory.Service.Configuracao.TagOneUrl = origem;
            TefFactory.Service.Configuracao.TagOneUrl += "/odata/";

            string caixa = httpContext.Request.Query["CodigoEstacao"].ToString();
            // int.Parse throws when CodigoEstacao is absent or non-numeric, failing the connection
            // after TagOneUrl has already changed.
            TefFactory.Service.Configuracao.CodigoEstacao = int.Parse(caixa);
            
            Clients.All.SendAsync("version", TefFactory.Service.Versao());
            
            return base.OnConnectedAsync();
        }

        public Task Autenticar()
        {
            return Task.Run(() => TefFactory.Service.Autenticar());
        }

        public Task Receber(Pagamento pagamento)
        {
            return Task.Run(() =>
            {
                var res = TefFactory.Service.Receber(pagamento);
                // Not awaited; the "finaliza" message carries the result to every client.
                Clients.All.SendAsync("finaliza", res);
            });
        }

        public Task Pendente(string CodigoCaixaResumo)
        {
            return Task.Run(() =>
            {
                Clients.All.SendAsync("pendente", TefFactory.Service.GetPendente(CodigoCaixaResumo));
            });
        }

        public Task Cancelar(string tefControle, string codigoLancamento, string caixaResumo)
        {
            return Task.Run(() =>
            {
                var res =  TefFactory.Service.Cancelar(tefControle, codigoLancamento,caixaResumo);
                Clients.All.SendAsync("finaliza", res);
            });
        }
    }
}
