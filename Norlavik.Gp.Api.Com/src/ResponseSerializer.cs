/*
 * Turns a server reply into a concrete IIteracaoTef by reading its integer responseType and
 * deserializing the details object into the matching class. Callers then branch on that class;
 * ClienteNorlavik, for example, counts only IRespostaOperacaoAprovada as approval.
 */
using Norlavik.Gp.Api.Com.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace Norlavik.Gp.Api.Com
{
    internal class ResponseSerializer : IResponseSerializer
    {
        private const string RESPONSE_TYPE_PROPERTY = "responseType";

        public IIteracaoTef Deserialize(string responseMessage)
        {
            if (string.IsNullOrWhiteSpace(responseMessage))
            {
                throw new ArgumentNullException(nameof(responseMessage));
            }

            JObject jsonResponseMessage = JObject.Parse(responseMessage);

            // Casting an int to the enum never fails, so a number with no case below reaches the
            // default branch and throws ArgumentException.
            ResponseType responseType = (ResponseType)((Int32)jsonResponseMessage.Property(RESPONSE_TYPE_PROPERTY));

            // details is turned back into text so that JsonConvert can deserialize it into
            // whichever type the switch picks.
            String detailsMessage = jsonResponseMessage.Property("details").Value.ToString();

            switch (responseType)
            {
                case ResponseType.Approved:
                    return JsonConvert.DeserializeObject<RespostaOperacaoAprovada>(detailsMessage);

                case ResponseType.Denied:
                    return JsonConvert.DeserializeObject<RespostaOperacaoRecusada>(detailsMessage);

                case ResponseType.ShowMessage:
                    return JsonConvert.DeserializeObject<Mensagem>(detailsMessage);

                case ResponseType.RequestData:
                    return JsonConvert.DeserializeObject<RequisicaoParametro>(detailsMessage);

                case ResponseType.Authentication:
                    return JsonConvert.DeserializeObject<AuthenticationResponse>(detailsMessage);

                case ResponseType.PinpadInput:
                    return JsonConvert.DeserializeObject<RespostaInformacaoPinpad>(detailsMessage);

                default:
                    throw new ArgumentException("ResponseType doesn't exists");
            }
        }
    }
}
