/*
 * Builds the JSON request strings sent to the server over the pipe, each from an anonymous object
 * serialized with Json.NET, so member names become the JSON keys and renaming one changes what the
 * server receives. Payment and administrative requests go through CreateClientMessage, which wraps
 * their details in an envelope with an integer requestType. The other builders write the whole
 * message themselves, some using RequestType values and others literal numbers for requestType.
 */
using Norlavik.Gp.Api.Com.Model;
using Newtonsoft.Json;
using System;

namespace Norlavik.Gp.Api.Com
{
    internal class RequestSerializer
    {
        /// <summary>
        /// paymentDetails is read without a null check; PagamentoCredito rejects null before
        /// calling.
        /// </summary>
        internal string CreateCreditPaymentMessage(double paymentAmount, IDetalhesCredito paymentDetails)
        {
            // transactionType tells payment kinds apart within the shared Payment request type: 1
            // here, 2 for debit and 5 in CreateSplittedDebitPaymentMessage.
            var details = new
            {
                paymentAmount = paymentAmount,
                installmentAmount = paymentDetails.QuantidadeParcelas,
                splittedTransaction = paymentDetails.TransacaoParcelada,
                transactionType = 1, //Credit
                splittedType = paymentDetails.TipoParcelamento
            };

            return CreateClientMessage(RequestType.Payment, details);
        }

        internal string CreateDebitPaymentMessage(double paymentAmount)
        {
            // For 25.0 this yields {"requestType": (int)RequestType.Payment, "details":
            // {"paymentAmount": 25.0, "transactionType": 2}}.
            var details = new {
                paymentAmount = paymentAmount,
                transactionType = 2, //Debit
            };

            return this.CreateClientMessage(RequestType.Payment, details);
        }

        internal string CreateLastReceiptReprintMessage(int receiptType)
        {
            // Unlike the other administrative builders, details here carries its own requestType
            // key, a boolean, beside transactionType 2 and the receipt type.
            var details = new
            {
                requestType = true,
                transactionType = 2,
                receiptType = receiptType
            };

            return this.CreateClientMessage(RequestType.Administrative, details);
        }

        internal string CreatePaymentReversalMessage(string administrativePassword, string administrativeCode)
        {
            var details = new
            {
                administrativePassword = administrativePassword,
                administrativeCode = administrativeCode,
                requestType = 1
            };

            return this.CreateClientMessage(RequestType.Administrative, details);
        }

        internal string CreateReceiptReprintMessage(string administrativeCode, int receiptType)
        {
            // Same shape as the last-receipt reprint, except that it names the transaction by its
            // control number in place of the requestType flag.
            var details = new
            {
                administrativeCode = administrativeCode,
                transactionType = 2,
                receiptType = receiptType
            };

            return this.CreateClientMessage(RequestType.Administrative, details);
        }

        internal string CreateSplittedDebitPaymentMessage(double paymentAmount, IDetalhesCrediario paymentDetails)
        {
            var details = new
            {
                paymentAmount = paymentAmount,
                installmentAmount = paymentDetails.QuantidadeParcelas,
                transactionType = 5
            };

            return this.CreateClientMessage(RequestType.Payment, details);
        }

        /// <summary>
        /// Only the caller's object differs between requests; this adds the envelope and casts
        /// requestType to int so that it is written as a number.
        /// </summary>
        private string CreateClientMessage(RequestType requestType, object details)
        {
            if (details == null)
            {
                throw new ArgumentNullException(nameof(details));
            }

            var message = new
            {
                requestType = (int)requestType,
                details = details
            };

            return JsonConvert.SerializeObject(message);
        }

        internal string CreateFinishPendingPaymentsMessage(FinishTefSessionAction action)
        {
            // Unlike the envelope, requestType and action are the enum values themselves rather
            // than ints, and there is no details object.
            var message = new
            {
                requestType = RequestType.FinishPaymentSession,
                action = action
            };

            return JsonConvert.SerializeObject(message);
        }

        internal string CreateRequestParameterMessage(string parameter, int action)
        {
            var message = new
            {
                requestType = RequestType.SendParameter,
                details = new {
                    parameter = parameter,
                    action = action
                }
            };

            return JsonConvert.SerializeObject(message);
        }

        internal string CreateAuthenticationMessage(string merchantCnpj, int checkoutNumber, string apiKey)
        {            
            // versionName is this API assembly's version in Version.ToString() form, such as four
            // dot-separated numbers, so every authentication tells the server which client library
            // is calling.
            var message = new
            {
                requestType = 4, //Autenticação
                details = new {
                    apiKey = apiKey,
                    merchantCnpj = merchantCnpj,
                    checkout = checkoutNumber,
                    versionName = typeof(ClienteNorlavik).Assembly.GetName().Version.ToString()
                }
            };

            return JsonConvert.SerializeObject(message);
        }

        internal string CreateAdditionalParametersRequest(string parametro, int formato)
        {
            // Both this and CreateAnswerMessage use requestType 5 with a fileFormat; this one
            // sends the parameter name, while the answer sends parameterValue plus action 1.
            var message = new
            {
                requestType = 5,
                details = new {
                   parameter = parametro,
                   fileFormat = formato
                }
            };

            return JsonConvert.SerializeObject(message);
        }


        internal string CreateAnswerMessage(string input, int formato)
        {
            var message = new
            {
                requestType = 5,
                details = new 
                {
                    parameterValue = input,
                    fileFormat = formato,
                    action = 1
                }
            };

            return JsonConvert.SerializeObject(message);
        }

        internal string CreatePinpadInputRequest(IRequisicaoInformacaoPinpad pinpadRequest)
        {
            // TipoInformacaoPinpad is sent as is; SolicitarInformacoesPinpad has already checked
            // that it is a defined, non-zero PinpadInputType.
            var message = new
            {
                requestType = 6,
                details = new 
                {
                    pinpadInput = pinpadRequest.TipoInformacaoPinpad
                }
            };
                         
            return JsonConvert.SerializeObject(message);
        }
    }
}
