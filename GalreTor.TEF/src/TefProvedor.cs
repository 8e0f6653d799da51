using System;

namespace GalreTor.TEF
{
    /// <summary>
    /// What every provider shares: the state that TefService reads, the reports through Base and
    /// the back-office posting of an approved payment. The configuration is the one of Base, so
    /// that SaveConfig and the hub reach the provider too.
    /// </summary>
    public abstract class TefProvedor : ITefService
    {
        /// <summary>
        /// The approved payment that waits for ResolverPagamento.
        /// </summary>
        protected Resposta pendente;

        public TefConfiguracao Configuracao
        {
            get { return this.Base.Configuracao; }
            set { }
        }

        public IProgress<Resposta> progress { get; set; }
        public bool Processando { get; set; }
        public bool Autenticado { get; set; }
        public bool Iniciado { get; set; }
        public TefService Base { get; set; }

        public abstract Resposta Autenticar();
        public abstract Resposta Receber(Pagamento pagamento);
        public abstract Resposta Cancelar(string numeroControle, string codigoLancamento, string caixaResumo);
        public abstract Resposta Comprovante(string numeroControle);
        public abstract Resposta ResolverParametro(string value);
        public abstract Resposta ResolverPagamento(bool confirma);

        public void Report(Resposta resposta)
        {
            this.Base.Report(resposta);
        }

        public void Log(object mensagem, log4net.Core.Level level, Exception ex)
        {
            this.Base.Log(mensagem, level, ex);
        }

        public Resposta UltimaAprovada()
        {
            return this.Base.UltimaAprovada();
        }

        public virtual void Dispose()
        {
        }

        protected Resposta Resultado(int codigo, string mensagem)
        {
            return new Resposta { Codigo = codigo, Mensagem = mensagem, Autenticado = this.Autenticado, Iniciado = this.Iniciado };
        }

        /// <summary>
        /// A copy of the last answer of an operation becomes the service's UltimaResposta, which
        /// TefService then reports and records; its getter puts the persisted approval in that
        /// copy, so the answer returned keeps its own approval.
        /// </summary>
        protected Resposta Concluir(Resposta resposta)
        {
            this.Base.UltimaResposta = new Resposta
            {
                Codigo = resposta.Codigo,
                Mensagem = resposta.Mensagem,
                RespostaRequerida = resposta.RespostaRequerida,
                Result = resposta.Result,
                Aprovada = resposta.Aprovada,
                Pendente = resposta.Pendente
            };
            return resposta;
        }

        /// <summary>
        /// Once the provider confirmed or undid the payment that waits for ResolverPagamento, this
        /// keeps it as the last approval; an undone payment is deleted from the back office as well.
        /// </summary>
        protected void Resolver(bool confirma, bool resolvido)
        {
            var lancamento = this.pendente?.Result?.Lancamento;
            if (this.pendente != null && resolvido)
            {
                this.pendente.Aprovada.Confirmada = confirma;
                this.Base.Resposta = this.pendente;
                if (!confirma && lancamento != null)
                {
                    new ApiTefClient(this.Configuracao.TagOneUrl).CancelarTef(lancamento.CodigoLancamento, lancamento.CodigoCaixaResumo, true);
                }
                this.pendente = null;
            }
        }

        /// <summary>
        /// Once the provider voided the payment, cancels its lancamento in the back office.
        /// </summary>
        protected Resposta ConcluirCancelamento(Resposta resposta, string codigoLancamento, string caixaResumo)
        {
            if (resposta.Aprovada != null)
            {
                resposta.Result = new ApiTefClient(this.Configuracao.TagOneUrl).CancelarTef(codigoLancamento, caixaResumo);
            }
            return this.Concluir(resposta);
        }

        /// <summary>
        /// Posts the approved payment to the back office and keeps it as the last approval.
        /// </summary>
        protected Resposta Aprovar(Pagamento pagamento, RespostaOperacaoAprovada aprovada, string mensagem)
        {
            aprovada.Pagamento = pagamento;
            var resposta = this.Resultado(0, mensagem);
            resposta.Aprovada = aprovada;
            resposta.Result = new ApiTefClient(this.Configuracao.TagOneUrl).LancarTef(new PagamentoTef
            {
                CodigoEstacao = this.Configuracao.CodigoEstacao ?? 0,
                CodigoPessoa = pagamento.CodigoPessoa,
                Valor = pagamento.Valor,
                Bandeira = aprovada.NomeBandeiraCartao,
                TransacaoParcelada = pagamento.Credito?.TransacaoParcelada ?? false,
                QuantidadeParcelas = pagamento.Credito?.QuantidadeParcelas ?? 1,
                Controle = aprovada.NumeroControle,
                NSU = aprovada.NsuAdquirente,
                RecebimentoParcela = pagamento.RecebimentoParcela,
                DataHora = DateTime.Now.ToString("s"),
                IdTerminal = this.Configuracao.PDV,
                NumeroCartao = aprovada.NumeroCartaoCliente,
                Autorizacao = aprovada.CodigoAutorizacaoAdquirente
            });
            this.Base.Resposta = resposta;
            this.pendente = resposta;
            return this.Concluir(resposta);
        }
    }
}
