/*
 * Wraps a concrete ITefService implementation chosen at run time: the constructor reads a type
 * name from the configuration's Integrador value, creates that type by reflection and links it
 * back through Base. Autenticar, Receber, Cancelar and Comprovante forward to that instance,
 * guarded by its Processando flag, so a call made while another is running returns UltimaResposta
 * instead of starting a second one. After these operations, Finally copies UltimaResposta into
 * Respostas, which ResolverPagamento reads and then clears. Resposta is a separate value persisted
 * as JSON through HelpConfig and reloaded lazily, and GetPendente refreshes it from the remote
 * API.
 */
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;

namespace GalreTor.TEF
{
    // ReSharper disable once ClassNeverInstantiated.Global
    public class TefService : ITefService, IDisposable
    {
        /// <summary>
        /// Backing store of UltimaResposta, written by Report; reads overlay the live status flags
        /// on it.
        /// </summary>
        public Resposta ultimaResposta;
        /// <summary>
        /// Cache for Resposta; null until the first read loads it from JSON.
        /// </summary>
        protected Resposta _resposta;
        /// <summary>
        /// Instance created in the constructor; the status flags and most operations delegate to
        /// it, so this state is shared with the concrete implementation.
        /// </summary>
        protected ITefService Concret { get; set; }
          

        public Resposta UltimaResposta
        {
            // Mutates the stored object in place, copying Aprovada from the persisted Resposta
            // (when one exists) and the three flags from Concret; returns null when nothing has
            // been stored yet.
            get
            {
                var r = Resposta;
                if (ultimaResposta != null)
                {
                    if (r != null) ultimaResposta.Aprovada = r.Aprovada;
                    ultimaResposta.Autenticado = Autenticado;
                    ultimaResposta.Iniciado = Iniciado;
                    ultimaResposta.Processando = Processando;
                    return ultimaResposta;
                }

                return ultimaResposta;
            }
            set
            {
                ultimaResposta = value;
            }

        }

        public TefConfiguracao Configuracao { get; set; }

        public IProgress<Resposta> progress
        {
            get => Concret.progress;
            set => Concret.progress = value;
        }

        public TefService Base { get; set; }
        /// <summary>
        /// Holds at most one entry, the response saved by Finally, keyed from that response's Key.
        /// </summary>
        public Dictionary<string, Resposta> Respostas { get; set; }

        public Resposta Resposta
        {
            get
            {
                // Loaded from JSON on first read; if the load yields null, the next read tries
                // again.
                if (_resposta == null)
                {
                    _resposta = HelpConfig.JsonDeserialize();
                }

                return _resposta;
            }
            set
            {
                // The value is persisted before it is cached, and null is passed on too, which
                // GetPendente uses to clear the stored response.
                HelpConfig.JsonSerialize(value);
                _resposta = value;
            }
        }


        public bool Processando
        {
            get { return Concret.Processando; }
            set { Concret.Processando = value; }
        }

        public bool Autenticado
        {
            get { return Concret.Autenticado; }
            set { Concret.Autenticado = value; }
        }

        public bool Iniciado
        {
            get { return Concret.Iniciado; }
            set { Concret.Iniciado = value; }
        }
        
        /// <summary>
        /// Loads the configuration through HelpConfig and hands it to the main constructor.
        /// </summary>
        public TefService() : this(HelpConfig.Deserialize())
        {
        }

        public TefService(TefConfiguracao config)
        {
            try
            {
                Log("[Inicio] constructor TefServie", log4net.Core.Level.Info);
                Respostas = new Dictionary<string, Resposta>();
                Configuracao = config;
                // Passing true makes GetType throw when the named type cannot be found; the catch
                // below logs the error and rethrows it.
                var typeGp = Type.GetType(GalreTor.TEF.HelpConfig.GetDescription(config.Integrador),true);
                Concret = (ITefService)Activator.CreateInstance(typeGp);
                Concret.Configuracao = config;
                // Back-reference so the concrete instance can reach this wrapper.
                Concret.Base = this;
                Log("[Fim] constructor TefServie", log4net.Core.Level.Info);
            }
            catch (Exception ex)
            {
                Log(ex.Message, log4net.Core.Level.Error, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Metodo de autenticacao
        /// </summary>
        /// <returns></returns>
        public virtual Resposta Autenticar()
        {
            try
            {
                Log("[Inicio] metodo Autenticar", log4net.Core.Level.Info);

                // A busy call returns the last stored response, which may be null.
                if (Processando)
                {
                    return UltimaResposta;
                }

                Processando = true;

                var r = Concret.Autenticar();
                
                // The flag is taken from the concrete result, so a failed authentication leaves
                // Autenticado false and Receber will authenticate again.
                Autenticado = r.Autenticado;
                
                r.Processando = Processando = false;
                Log(r, log4net.Core.Level.Info);
                Log("[Fim] metodo Autenticar", log4net.Core.Level.Info);
                return r;
            }
            catch (Exception ex)
            {
                // Resets the flag so a failed call does not block all later calls.
                Processando = false;
                Log(ex.Message, log4net.Core.Level.Error, ex);
                throw ex;
            }
            
        }

        public string Versao()
        {
            // Version of the assembly containing this class.
            return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        public virtual Resposta Receber(Pagamento pagamento)
        {
            try
            {
                Log("[Inicio] metodo Receber", log4net.Core.Level.Info);
                Log(pagamento, log4net.Core.Level.Info);
                // When not authenticated, only authentication runs and its response is returned;
                // no payment is attempted, so the caller must call Receber again.
                if (!Autenticado)
                {
                    return Autenticar();
                }

                if (Processando)
                {
                    return UltimaResposta;
                }

                // Drops the entry left by any earlier operation before a new payment starts.
                Respostas.Clear();

                Processando = true;

                var ret = Concret.Receber(pagamento);
                Processando = false;
                Finally();
                Log(UltimaResposta, log4net.Core.Level.Info);
                Log("[Fim] metodo Receber", log4net.Core.Level.Info);
                // Subscribers receive UltimaResposta, while the caller receives the concrete
                // return value.
                Concret.progress.Report(UltimaResposta);

                return ret;
            }
            catch (Exception ex)
            {
                Processando = false;
                Log(ex.Message, log4net.Core.Level.Error, ex);
                throw ex;
            }
        }



        public Lancamento[] GetPendente(string CodigoCaixaResumo)
        {
            // Queries the remote API at TagOneUrl for pending entries of the given summary code.
            var tagOne = new ApiTefClient(Configuracao.TagOneUrl);
            Lancamento[] lancamentos = tagOne.GetPendente(CodigoCaixaResumo);
            // Null clears the persisted response; otherwise the first entry (null for an empty
            // array) is stored as Result.Lancamento, creating Resposta or Result as needed.
            if (lancamentos == null)
            {
                Resposta = null;
            }
            else if(Resposta == null)
            {
                Resposta = new Resposta()
                {
                    Result = new CustomResult()
                    {
                        Sucesso = true,
                        Lancamento = lancamentos.FirstOrDefault()
                    }
                };
            }
            else
            {
                if(Resposta.Result == null){
                    Resposta.Result = new CustomResult
                    {
                        Sucesso = true
                    };
                }
                Resposta.Result.Lancamento = lancamentos.FirstOrDefault();
                // Changing Result in place bypasses the Resposta setter, so the value is persisted
                // explicitly here.
                HelpConfig.JsonSerialize(Resposta);
            }
            return lancamentos;
        }


        public Resposta Cancelar(string numeroControle, string codigoLancamento, string caixaResumo)
        {
            Log("[Inicio] metodo Cancelar", log4net.Core.Level.Info);
            // The busy check sits outside the try, so returning early skips the finally block and
            // leaves the running call's state untouched.
            if (Processando)
            {
                return UltimaResposta;
            }
            try
            {
                Processando = true;
                var r = Concret.Cancelar(numeroControle, codigoLancamento, caixaResumo);
                Processando = false;
                Finally();
                Log(UltimaResposta, log4net.Core.Level.Info);
                Log("[Fim] metodo Cancelar", log4net.Core.Level.Info);
                Concret.progress.Report(UltimaResposta);
                return r;
            }
            catch (Exception ex)
            {
                Processando = false;
                Log(ex.Message, log4net.Core.Level.Error, ex);
                throw ex;
            }
            finally
            {
                Finally();
            }


        }

        /// <summary>
        /// Metodo para reponder ao TEF em quais casos o TEF esta pedindo uma resposta personalidade
        /// exemplo: Os dados do cartao estão corretos 1- Sim 2- Nao
        /// </summary>
        /// <returns></returns>
        public Resposta ResolverParametro(string value)
        {
            return Concret.ResolverParametro(value);
        }

        public Resposta ResolverPagamento(bool confirma)
        {
            try
            {
                Concret.ResolverPagamento(confirma);

                // Reads the entry saved by Finally; Enumerable.Last throws when Respostas is
                // empty.
                return Respostas.Last().Value;
            }
            finally
            {
                // Runs even if the concrete call or Last throws, so the saved response is used at
                // most once and the busy flag is released.
                Respostas.Clear();
                Processando = false;
            }

        }

        public virtual void Report(Resposta resposta)
        {
            // The response is stored before it is reported, so progress readers and UltimaResposta
            // see the same object.
            UltimaResposta = resposta;
            Concret.progress.Report(UltimaResposta);
        }

        public void Log(object mensagem, log4net.Core.Level level, Exception ex = null)
        {
            if (!(mensagem is string))
            {
                // Non-string messages, such as responses and payments, are logged as JSON.
                mensagem = JsonConvert.SerializeObject(mensagem);
            }
            log.Logger.Log(typeof(TefService), level, mensagem, ex);
        }

        public Resposta UltimaAprovada()
        {
            // Returns the persisted Resposta, not UltimaResposta.
            return Resposta;
        }

        private void Finally()
        {
            // A response is saved only when the concrete instance reports both authenticated and
            // started; otherwise only the busy flag is cleared.
            if (Autenticado && Iniciado)
            {
                var r = UltimaResposta;
                Respostas.Clear();
                Respostas.Add(1+r.Key, r);
            }

            Processando = false;

        }

        public void Dispose()
        {
            Concret.Dispose();
        }

        public Resposta Comprovante(string numeroControle)
        {
            Log("[Inicio] metodo Comprovante", log4net.Core.Level.Info);
            if (Processando)
            {
                return UltimaResposta;
            }

            try
            {
                Processando = true;

                var r = Concret.Comprovante(numeroControle);

                r.Processando = Processando = false;
                Log(r, log4net.Core.Level.Info);
                Log("[Fim] metodo Comprovante", log4net.Core.Level.Info);
                Concret.progress.Report(r);
                // Codigo is zeroed on the returned object after it has been reported.
                r.Codigo = 0;

                return r;
            }
            catch (Exception ex)
            {
                Processando = false;
                Log(ex.Message, log4net.Core.Level.Error, ex);
                throw ex;
            }
            finally
            {
                Finally();
            };

        }

        ~TefService()
        {
            // Null-conditional because the constructor may throw before Concret is assigned.
            Concret?.Dispose();

        }
        /// <summary>
        /// Static logger named after this class, shared by all instances through Log.
        /// </summary>
        static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }
}
