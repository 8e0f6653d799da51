// Stand-in for the PagSeguro pinpad library, a device's library that no registry here serves: the
// calls that TefServicePagSeguro makes. There is no device: a port opens when its number is valid,
// and a payment is approved with transaction data computed from its input. The transactions are
// kept in memory while the program runs. Codes: 0 success, -1001 invalid port, -1002 port not
// open, -2001 invalid amount, -2002 invalid installment count, -2005 unknown transaction, -2022
// transaction already voided.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace PagSeguro.Pinpad
{
    public enum TipoPagamento
    {
        Credito = 1,
        Debito = 2
    }

    public class TransacaoPinpad
    {
        public string CodigoTransacao { get; internal set; }
        public string Nsu { get; internal set; }
        public string CodigoAutorizacao { get; internal set; }
        public string Bandeira { get; internal set; }
        public string NumeroCartao { get; internal set; }
        public int ValorCentavos { get; internal set; }
        public int Parcelas { get; internal set; }
        public DateTime DataHora { get; internal set; }
        public string Comprovante { get; internal set; }
        public bool Cancelada { get; internal set; }
    }

    public class Pinpad
    {
        public const int OK = 0, PORTA_INVALIDA = -1001, PORTA_FECHADA = -1002, VALOR_INVALIDO = -2001,
            PARCELAS_INVALIDAS = -2002, TRANSACAO_NAO_ENCONTRADA = -2005, TRANSACAO_CANCELADA = -2022;
        private const int MAXIMO_PARCELAS = 18;

        private static readonly List<TransacaoPinpad> Transacoes = new List<TransacaoPinpad>();
        private int porta;

        /// <summary>
        /// The steps that the pinpad shows while it pays.
        /// </summary>
        public event Action<string> Mensagem;

        public int Abrir(int portaCom)
        {
            if (portaCom < 1 || portaCom > 256)
            {
                return PORTA_INVALIDA;
            }
            this.porta = portaCom;
            return OK;
        }

        public int Pagar(TipoPagamento tipo, int valorCentavos, int parcelas, out TransacaoPinpad transacao)
        {
            transacao = null;
            if (this.porta == 0)
            {
                return PORTA_FECHADA;
            }
            if (valorCentavos <= 0)
            {
                return VALOR_INVALIDO;
            }
            if (parcelas < 1 || parcelas > MAXIMO_PARCELAS || (tipo == TipoPagamento.Debito && parcelas > 1))
            {
                return PARCELAS_INVALIDAS;
            }

            this.Mensagem?.Invoke("INSIRA OU PASSE O CARTÃO");
            this.Mensagem?.Invoke("DIGITE A SENHA");
            this.Mensagem?.Invoke("PROCESSANDO");
            lock (Transacoes)
            {
                var numero = Transacoes.Count + 1;
                transacao = new TransacaoPinpad
                {
                    CodigoTransacao = "PS" + numero.ToString("D8"),
                    Nsu = numero.ToString("D6"),
                    CodigoAutorizacao = (numero * 7919 % 1000000).ToString("D6"),
                    Bandeira = tipo == TipoPagamento.Credito ? "VISA" : "VISA ELECTRON",
                    NumeroCartao = "************" + (numero % 10000).ToString("D4"),
                    ValorCentavos = valorCentavos,
                    Parcelas = parcelas,
                    DataHora = DateTime.Now
                };
                transacao.Comprovante = Comprovante(transacao, tipo == TipoPagamento.Credito ? "CREDITO" : "DEBITO");
                Transacoes.Add(transacao);
            }
            return OK;
        }

        public int Estornar(string codigoTransacao, out TransacaoPinpad transacao)
        {
            var codigo = this.Reimprimir(codigoTransacao, out transacao);
            if (codigo != OK)
            {
                return codigo;
            }
            if (transacao.Cancelada)
            {
                transacao = null;
                return TRANSACAO_CANCELADA;
            }

            transacao.Cancelada = true;
            transacao.Comprovante = Comprovante(transacao, "CANCELAMENTO");
            return OK;
        }

        public int Reimprimir(string codigoTransacao, out TransacaoPinpad transacao)
        {
            lock (Transacoes)
            {
                transacao = Transacoes.FirstOrDefault(t => t.CodigoTransacao == codigoTransacao);
            }
            if (this.porta == 0)
            {
                return PORTA_FECHADA;
            }
            return transacao == null ? TRANSACAO_NAO_ENCONTRADA : OK;
        }

        private static string Comprovante(TransacaoPinpad transacao, string operacao)
        {
            return string.Format(new CultureInfo("pt-BR"), "PAGSEGURO\n{0} {1}\nVALOR R$ {2:N2} EM {3}X\nNSU {4} AUT {5}\nCODIGO {6}",
                operacao, transacao.Bandeira, transacao.ValorCentavos / 100m, transacao.Parcelas, transacao.Nsu, transacao.CodigoAutorizacao, transacao.CodigoTransacao);
        }
    }
}
