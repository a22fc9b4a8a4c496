/*
 * Contract for HTTP calls to a base URL plus a resource: each call takes a parameter string and an
 * access token and returns a ResponseGeneric.
 */
namespace Com.Zalronex.Veldafen.BatchDesatendido.Services.HttpInvoke
{
    public interface IHttpInvoke
    {
        Task<ResponseGeneric> GetApiWithQueryParameters(string pUrl, string pRecurso, string pQueryParameter, string pAccessToken);
        Task<ResponseGeneric> GetApiWithRouteQueryParameters(string pUrl, string pRecurso, string pQueryParameter, string pAccessToken);
        Task<ResponseGeneric> PostApiWithBodyParameters(string pUrl, string pRecurso, string pQueryParameter, string pAccessToken);
    }
}
