/*
 * The process exit code is 0 on approval, the ResponseCode value if authentication fails, or the
 * refusal's CodigoMotivo. Casting the int codes to ResponseCode prints their names.
 */
using System;
using System.Threading;
using Norlavik.Gp.Api.Com;
using Norlavik.Gp.Api.Com.Model;

namespace Norlavik.Gp.Api.Com.Exemplo
{
    /// <summary>
    /// Autentica o PDV, faz um pagamento de débito até a aprovação e confirma.
    /// Uso: Norlavik.Gp.Api.Com.Exemplo.exe CNPJ PDV CHAVE VALOR
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var cliente = new ClienteNorlavik();
            // Arguments are read by position, so fewer than four throws. PDV and VALOR are parsed
            // with the current culture, which decides whether 10,50 or 10.50 is accepted.
            var codigo = cliente.AutenticarPdv(args[0], int.Parse(args[1]), args[2]);
            Console.WriteLine("AutenticarPdv: " + (ResponseCode)codigo);
            if (codigo != (int)ResponseCode.Success)
            {
                return codigo;
            }

            // The debit's start code is only printed; polling begins whatever it was.
            Console.WriteLine("PagamentoDebito: " + (ResponseCode)cliente.PagamentoDebito(double.Parse(args[3])));
            while (true)
            {
                var iteracao = cliente.IterarOperacaoTef();
                if (iteracao is Mensagem mensagem)
                {
                    Console.WriteLine(mensagem.Texto);
                }
                else if (iteracao is IRespostaOperacaoAprovada aprovada)
                {
                    Console.WriteLine(aprovada.CupomCliente);
                    Console.WriteLine("ConfirmarPagamentos: " + (ResponseCode)cliente.ConfirmarPagamentos());
                    return 0;
                }
                else if (iteracao is IRespostaOperacaoRecusada recusada)
                {
                    Console.WriteLine("Recusada: " + recusada.Motivo);
                    return recusada.CodigoMotivo;
                }
                // Any other iteration, such as a parameter request, is ignored and the loop polls
                // again after 200 ms.
                Thread.Sleep(200);
            }
        }
    }
}
