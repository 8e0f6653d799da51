/*
 * Wraps an HTTP service with three calls: posting a payment, cancelling one by its code, and
 * listing the pending payments for a cash summary code. One HttpClient per instance holds the base
 * address and the JSON Accept header, both set in the constructor, so every call passes only a
 * relative path. Each call waits on `.Result`, so the caller's thread is held until the response
 * arrives. A success body becomes a Lancamento. A failure body is read as a CustomResult when
 * possible, and `Sucesso = false` is the fallback.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;

namespace GalreTor.TEF
{
    public class ApiTefClient
    {
        HttpClient client = new HttpClient();

        public ApiTefClient(string urlBase)
        {
            client.BaseAddress = new System.Uri(urlBase);
            client.DefaultRequestHeaders.Accept.Clear();
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
        }

        public CustomResult LancarTef(PagamentoTef pagamento)
        {
            // The payment is sent as a JSON body whose keys are PagamentoTef's property names.
            HttpResponseMessage response = client.PostAsJsonAsync("PagamentoTef/LancarTef", pagamento).Result;
            if (response.IsSuccessStatusCode)
            {
                Lancamento lancamento = JsonConvert.DeserializeObject<Lancamento>(response.Content.ReadAsStringAsync().Result);
                return new CustomResult { Sucesso = true, Lancamento = lancamento};
            }
            else {
                // On a non-success status the error body is expected to have CustomResult's shape.
                // Invalid JSON is swallowed and the method falls through to the generic failure,
                // while an empty body deserializes to null and that null is returned.
                try
                {
                    return JsonConvert.DeserializeObject<CustomResult>(response.Content.ReadAsStringAsync().Result);
                }
                catch{}
            }
            return new CustomResult { Sucesso = false };
        }

        public CustomResult CancelarTef(string codigoLancamento, string caixaResumo, bool delete = false)
        {
            // The anonymous object's property names are the JSON keys the endpoint receives.
            // `delete` is sent as false unless the caller passes true.
            HttpResponseMessage response = client.PostAsJsonAsync("PagamentoTef/CancelarTef", new { CodigoLancamento = codigoLancamento, CodigoCaixaResumo = caixaResumo, Delete = delete }).Result;
            if (response.IsSuccessStatusCode)
            {
                Lancamento lancamento = JsonConvert.DeserializeObject<Lancamento>(response.Content.ReadAsStringAsync().Result);
                return new CustomResult { Sucesso = true, Lancamento = lancamento };
            }
            else
            {
                try
                {
                    return JsonConvert.DeserializeObject<CustomResult>(response.Content.ReadAsStringAsync().Result);
                }
                catch { }
            }
            return new CustomResult { Sucesso = false };
        }

        public Lancamento[] GetPendente(string CodigoCaixaResumo)
        {
            // Builds a function-style path with the code in single quotes, e.g. "abc" gives
            // `PagamentoTef/GetPendente(CodigoCaixaResumo='abc')`.
            string path = @"PagamentoTef/GetPendente(CodigoCaixaResumo='" + CodigoCaixaResumo + "')";
            HttpResponseMessage response = client.GetAsync(path).Result;
            if (response.IsSuccessStatusCode)
            {
                // The array is read from the response's "value" property. If that property is
                // absent, `obj["value"]` is null and `ToString` throws.
                Newtonsoft.Json.Linq.JObject obj = Newtonsoft.Json.Linq.JObject.Parse(response.Content.ReadAsStringAsync().Result);
                return JsonConvert.DeserializeObject<Lancamento[]>(obj["value"].ToString());
            }
            // Callers get null, not an empty array, on any non-success status.
            return null;
        }
    }
}
