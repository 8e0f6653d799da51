/*
 * Exposes station configuration under api/TefConfiguracao. GET rereads it through TefFactory, and
 * POST checks CNPJ and PDV before saving to disk and into the running service.
 */
using System;
using Microsoft.AspNetCore.Mvc;

namespace GalreTor.TEF.WebApi.Controllers
{
    [Route("api/[controller]")]
    public class TefConfiguracaoController : Controller
    {
                /// <summary>
        /// Recupera as configurações da estação
        /// </summary>
        [HttpGet]
        public TefConfiguracao Get()
        {
            return TefFactory.GetConfig();
        }

        /// <summary>
        /// Grava configuração da estação
        /// </summary>
        /// <param name="config">Configurações</param>
        [HttpPost]
        public IActionResult Post(TefConfiguracao config)
        {
            try
            {
                var cnpj = config.CNPJ;
                // Only the length is checked: 14 unformatted digits pass, while a punctuated
                // 18-character form is rejected.
                if (string.IsNullOrWhiteSpace(cnpj) || cnpj.Length!=14)
                {
                    return BadRequest("CNPJ inválido");
                }

                // PDV must parse as a nonzero integer: "abc" and "0" fail, "-3" passes.
                if(!int.TryParse(config.PDV, out var pdv) ||pdv==0)
                {
                    return BadRequest("PDV inválido");
                }

                // Any failure while saving, file errors included, becomes a 400 with the exception
                // as body.
                TefFactory.SaveConfig(config);
                return Ok();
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


    }
}
