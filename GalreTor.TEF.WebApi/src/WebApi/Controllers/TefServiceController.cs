/*
 * Maps endpoints under api/TefService onto the shared TefService. The constructor runs on every
 * request and may start authentication in the background, so any call moves the service toward
 * Iniciado. Handlers wrap service results in 200 responses. Some of them turn exceptions into 400
 * with the exception object; the rest let exceptions reach the pipeline.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using GalreTor.TEF;

namespace GalreTor.TEF.WebApi.Controllers
{
    [Route("api/[controller]")]
    public class TefServiceController : Controller
    {
        public TefServiceController()
        {
            // Starts a background Autenticar when the service is unauthenticated and idle.
            // Otherwise it starts one only if Iniciado is still false, which can also happen while
            // Processando is true. The task is not awaited, so the request continues at once.
            if (!TefFactory.Service.Autenticado && !TefFactory.Service.Processando)
            {
                Task.Run(()=> TefFactory.Service.Autenticar());
            }
            else
            {
                if (!TefFactory.Service.Iniciado)
                {
                    Task.Run(() => TefFactory.Service.Autenticar());
                }
            }
        }

        /// <summary>
        /// Autenticar serviço TEF
        /// </summary>
        [HttpGet("Autenticar")]
        public IActionResult Autenticar()
        {
            try
            {
                // Unlike the constructor's background call, this waits for Autenticar on the
                // request thread and returns its result.
                return Ok(TefFactory.Service.Autenticar());
            }        
            catch (ExceptionRetornoOperacao ex)
            {
                return BadRequest(ex);
            }
            catch (Exception ex)
            {
                return BadRequest(ex);
            }
           
        }

        /// <summary>
        /// Recebe uma transação de pagamento
        /// </summary>
        [HttpPost("Transacao")]
        public async Task<IActionResult> Transacao(Pagamento pagamento)
        {
            // Receber runs on a pool thread while the request awaits it; with no catch here,
            // exceptions reach the exception page.
            return Ok(await Task.Run(()=> TefFactory.Service.Receber(pagamento)));          
        }


        /// <summary>
        /// Respondendo as mensagens da recepção completa
        /// </summary>
        [HttpPost("ResponderParametro")]
        public IActionResult ResponderParametro(string value)
        {
            // A missing value binds as null and is passed on as an empty string.
            value = value == null ? string.Empty : value;
            return Ok(TefFactory.Service.ResolverParametro(value));
        }

        /// <summary>
        /// Confirmar a finalizar do pagamento
        /// </summary>
        [HttpPost("FinalizaPagamento")]
        public IActionResult FinalizaPagamento(bool confirma)
        {
            return Ok(TefFactory.Service.ResolverPagamento(confirma));
        }


        /// <summary>
        /// Status serviço TEF
        /// </summary>
        [HttpGet("Status Servico")]
        public IActionResult Status()
        {
            // The route template contains a space, so clients request Status%20Servico.
            try
            {
                return Ok(TefFactory.Service.UltimaResposta);
            }
            catch (ExceptionRetornoOperacao ex)
            {
                return BadRequest(ex);
            }
            catch (Exception ex)
            {
                return BadRequest(ex);
            }
        }

        /// <summary>
        /// Versão do serviço
        /// </summary>
        [HttpGet("Versão Servico")]
        public IActionResult Versao()
        {
            try
            {
                // Reports the version of this web API assembly, not TefService.Versao().
                return Ok(Assembly.GetExecutingAssembly().GetName().Version.ToString());
            }
            catch (ExceptionRetornoOperacao ex)
            {
                return BadRequest(ex);
            }
            catch (Exception ex)
            {
                return BadRequest(ex);
            }
        }

        /// <summary>
        /// Comprovante
        /// </summary>
        [HttpPost("Comprovante")]
        public IActionResult Comprovante(string NumeroControle)
        {
            // NumeroControle binds from the query string or form, since it has no body attribute.
            return Ok(TefFactory.Service.Comprovante(NumeroControle));
        }
    }
}
