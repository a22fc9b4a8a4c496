/*
 * Builds GET or POST requests by plain string concatenation of the base address, resource and
 * parameters. It sends them through the injected HttpClient with a Basic authorization header and
 * returns the numeric status with the body text. A non-success status does not throw, so callers
 * must check Estado.
 */
using System.Net.Http.Headers;
using System.Text;

namespace Com.Zalronex.Veldafen.BatchDesatendido.Services.HttpInvoke
{
    /// <summary>
    /// Invoca la API del banco con autenticacion Basic
    /// </summary>
    public class HttpInvoke : IHttpInvoke
    {
        private readonly HttpClient _httpClient;

        public HttpInvoke(HttpClient httpClient)
        {
            _httpClient = httpClient;
        }

        public Task<ResponseGeneric> GetApiWithQueryParameters(string pUrl, string pRecurso, string pQueryParameter, string pAccessToken)
        {
            // Nothing is encoded. pQueryParameter must already read like a=1&b=2, and pUrl plus
            // pRecurso must join into a valid path.
            return Enviar(new HttpRequestMessage(HttpMethod.Get, $"{pUrl}{pRecurso}?{pQueryParameter}"), pAccessToken);
        }

        public Task<ResponseGeneric> GetApiWithRouteQueryParameters(string pUrl, string pRecurso, string pQueryParameter, string pAccessToken)
        {
            // The parameter becomes the last path segment, after a slash, instead of a query
            // string.
            return Enviar(new HttpRequestMessage(HttpMethod.Get, $"{pUrl}{pRecurso}/{pQueryParameter}"), pAccessToken);
        }

        public Task<ResponseGeneric> PostApiWithBodyParameters(string pUrl, string pRecurso, string pQueryParameter, string pAccessToken)
        {
            // Despite its name, the third argument is sent as the UTF-8 JSON body, and no query
            // string is added.
            return Enviar(new HttpRequestMessage(HttpMethod.Post, $"{pUrl}{pRecurso}")
            {
                Content = new StringContent(pQueryParameter, Encoding.UTF8, "application/json")
            }, pAccessToken);
        }

        private async Task<ResponseGeneric> Enviar(HttpRequestMessage pRequest, string pAccessToken)
        {
            // The token is sent after Basic exactly as given, so it must already be the encoded
            // credential text.
            pRequest.Headers.Authorization = new AuthenticationHeaderValue("Basic", pAccessToken);
            using HttpResponseMessage oResponse = await _httpClient.SendAsync(pRequest);
            // The body is read before the using disposes the response. A 404, for example, comes
            // back as Estado 404 with whatever text the server sent.
            return new ResponseGeneric { Estado = (int)oResponse.StatusCode, BodyResponse = await oResponse.Content.ReadAsStringAsync() };
        }
    }
}
