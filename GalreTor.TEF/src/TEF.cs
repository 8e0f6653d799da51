/*
 * Declares the contract a payment integration service implements: configuration and status flags,
 * authentication, receiving, cancelling and receipt operations returning a Resposta, and progress
 * reporting through an IProgress<Resposta>; an enum lists the integrators.
 */
using System;
using System.ComponentModel;

namespace GalreTor.TEF
{
    public interface ITefService : IDisposable
    {
        TefConfiguracao Configuracao { get; set; }
        IProgress<Resposta> progress { get; set; }
        Boolean Processando { get; set; }
        Boolean Autenticado { get; set; }
        Boolean Iniciado { get; set; }

        Resposta Autenticar();
        Resposta Receber(Pagamento pagamento);
        Resposta Cancelar(String numeroControle, String codigoLancamento, String caixaResumo);
        Resposta Comprovante(String numeroControle);
        void Report(Resposta resposta);
        Resposta ResolverParametro(String value);
        Resposta ResolverPagamento(Boolean confirma);
        TefService Base { get; set; }
        void Log(object mensagem, log4net.Core.Level level, System.Exception ex);
        Resposta UltimaAprovada();
    }

    public enum TefIntegrador
    {
        /// <summary>
        /// Each Description holds a "namespace.type, assembly" string rather than display text.
        /// </summary>
        [Description("GalreTor.TEFNorlavik.TefServiceNorlavik, GalreTor.TEF")]
        Norlavik = 0,
        [Description("GalreTor.TEFPagSeguro.TefServicePagSeguro, GalreTor.TEF")]
        PagSeguro = 1
    }
}
