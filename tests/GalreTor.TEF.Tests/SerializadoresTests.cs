/*
 * Checks the JSON layer between the program and the payment manager. ResponseSerializer turns an
 * envelope of responseType plus details into one typed response object. RequestSerializer builds
 * the payment and session-finishing messages, whose fields the tests read back with JObject. Each
 * test uses only these two classes' public methods and shares no state with the others.
 */
using System;
using Newtonsoft.Json.Linq;
using Norlavik.Gp.Api.Com;
using Norlavik.Gp.Api.Com.Model;
using Xunit;

namespace GalreTor.TEF.Tests
{
    using DetalhesCredito = global::Norlavik.Gp.Api.Com.Model.DetalhesCredito;
    using RespostaOperacaoAprovada = global::Norlavik.Gp.Api.Com.Model.RespostaOperacaoAprovada;

    public class SerializadoresTests
    {
        [Theory]
        [InlineData(1, "{\"NumeroControle\":\"0001\",\"NsuTef\":7}", typeof(RespostaOperacaoAprovada))]
        [InlineData(2, "{\"CodigoMotivo\":8,\"Motivo\":\"OPERAÇÃO CANCELADA\"}", typeof(RespostaOperacaoRecusada))]
        [InlineData(3, "{\"Texto\":\"DIGITE A SENHA\"}", typeof(Mensagem))]
        [InlineData(4, "{\"Texto\":\"CONFIRMA?\"}", typeof(RequisicaoParametro))]
        [InlineData(5, "{\"IsAuthenticated\":true}", typeof(AuthenticationResponse))]
        [InlineData(6, "{\"PinpadInputValue\":\"123\"}", typeof(RespostaInformacaoPinpad))]
        public void Deserialize_cria_a_resposta_do_tipo_informado(int tipo, string detalhes, Type esperado)
        {
            // The envelope is built by concatenation. For tipo 2 it reads
            // {"responseType":2,"details":{"CodigoMotivo":8,"Motivo":"OPERAÇÃO CANCELADA"}}, and
            // each numeric code must map to exactly the class in its row.
            var resposta = new ResponseSerializer().Deserialize("{\"responseType\":" + tipo + ",\"details\":" + detalhes + "}");

            Assert.IsType(esperado, resposta);
            // Only the refusal row also checks that the detail fields were copied into properties.
            // For every other row `as` yields null and the block is skipped.
            var recusada = resposta as RespostaOperacaoRecusada;
            if (recusada != null)
            {
                Assert.Equal(8, recusada.CodigoMotivo);
                Assert.Equal("OPERAÇÃO CANCELADA", recusada.Motivo);
            }
        }

        [Fact]
        public void Deserialize_recusa_texto_vazio_e_tipo_desconhecido()
        {
            var serializer = new ResponseSerializer();
            // Whitespace-only text is treated as missing input and raises ArgumentNullException. A
            // well-formed envelope whose code 99 maps to no class raises ArgumentException
            // instead.
            Assert.Throws<ArgumentNullException>(() => serializer.Deserialize(" "));
            Assert.Throws<ArgumentException>(() => serializer.Deserialize("{\"responseType\":99,\"details\":{}}"));
        }

        [Fact]
        public void Mensagens_de_pagamento_levam_tipo_valor_e_parcelas()
        {
            var serializer = new RequestSerializer();
            // Debit, credit and installment (DetalhesCrediario) messages differ only in
            // transactionType and the installment fields, all under "details".
            var debito = JObject.Parse(serializer.CreateDebitPaymentMessage(10.5));
            var credito = JObject.Parse(serializer.CreateCreditPaymentMessage(30, new DetalhesCredito { QuantidadeParcelas = 3, TransacaoParcelada = true, TipoParcelamento = 2 }));
            var crediario = JObject.Parse(serializer.CreateSplittedDebitPaymentMessage(40, new DetalhesCrediario { QuantidadeParcelas = 4 }));
            var finalizar = JObject.Parse(serializer.CreateFinishPendingPaymentsMessage(FinishTefSessionAction.ConfirmPayments));

            Assert.Equal(10.5, (double)debito["details"]["paymentAmount"]);
            Assert.Equal(2, (int)debito["details"]["transactionType"]);
            Assert.Equal(1, (int)credito["details"]["transactionType"]);
            // installmentAmount carries QuantidadeParcelas, not a money value, and
            // splittedTransaction carries TransacaoParcelada.
            Assert.Equal(3, (int)credito["details"]["installmentAmount"]);
            Assert.True((bool)credito["details"]["splittedTransaction"]);
            Assert.Equal(5, (int)crediario["details"]["transactionType"]);
            Assert.Equal(4, (int)crediario["details"]["installmentAmount"]);
            // The finish message puts the enum's integer value in a top-level "action" field
            // rather than under "details".
            Assert.Equal((int)FinishTefSessionAction.ConfirmPayments, (int)finalizar["action"]);
        }
    }
}
