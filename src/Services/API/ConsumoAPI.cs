/*
 * Calls remote API endpoints for a given date and turns each reply into a ResultadoEjecucion,
 * where CodigoStatus 1 marks success and 0 failure. Each method encodes the configured token key
 * as UTF-8 Base64 and passes it to IHttpInvoke.GetApiWithQueryParameters, together with the base
 * address, a resource path and a query string. After an HTTP 200, GetCotizacionBCRA and
 * GetCotizacionTALTATIX deserialize the body and store it through IDAO. GetCobrosCOREAPI only
 * triggers SetCobranzasCOREAPI. GetCuentasOrden first reads its start date from IDAO and stores
 * nothing.
 */
using Com.Zalronex.Veldafen.BatchDesatendido.Repositories.Model;
using Com.Zalronex.Veldafen.BatchDesatendido.Services.HttpInvoke;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using System.Net;
using System.Text;
namespace Com.Zalronex.Veldafen.BatchDesatendido.Services.API
{
    /// <summary>
    /// Clase que contiene los metodos para consumir las apis
    /// </summary>
    public class ConsumoAPI : IConsumoAPI
    {
        private readonly ILogger<ConsumoAPI> _logger;
        private readonly IHttpInvoke _httpInvoke;
        private readonly IDAO _dao;
        /// <summary>
        /// Read once from IOptions in the constructor; it supplies Base, the resource paths and
        /// Token.Key for every call.
        /// </summary>
        private readonly ApiSettings _apiSettings;

        /// <summary>
        /// Constructor de ConsumoAPI
        /// </summary>
        /// <param name="logger"></param>
        /// <param name="httpInvoke"></param>
        /// <param name="dao"></param>
        /// <param name="apiSettings"></param>
        public ConsumoAPI(ILogger<ConsumoAPI> logger, IHttpInvoke httpInvoke, IDAO dao, IOptions<ApiSettings> apiSettings)
        {
            _logger = logger;
            _httpInvoke = httpInvoke;
            _dao = dao;
            _apiSettings = apiSettings.Value;
        }

        /// <summary>
        /// Requests the range from the start date held by IDAO up to pFecha. Any 200 reply gives
        /// CodigoStatus 1, and any other status returns the response body as the message.
        /// </summary>
        public async Task<ResultadoEjecucion> GetCuentasOrden(DateTime pFecha, string pUsuario)
        {

            var resultadoEjecucion = new ResultadoEjecucion();
            try
            {
                DateTime fechaDesde = await _dao.GetFechaCuentasOrden();
                //Obtengo Token
                string? base64Credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes(_apiSettings.Token.Key));
                // When GetFechaCuentasOrden returns the minimum date, no start is stored, so the
                // range shrinks to the single day pFecha.
                if (fechaDesde == DateTime.MinValue.Date)
                {
                    fechaDesde = pFecha;
                }

                // Month and day have no zero padding, so month 3 and day 5 are written as 3-5;
                // fechaHasta always takes pFecha.
                string queryParameters = $"fechaDesde={fechaDesde.Year}-{fechaDesde.Month}-{fechaDesde.Day}&fechaHasta={pFecha.Year}-{pFecha.Month}-{pFecha.Day}";

                var getCuentasOrden = await _httpInvoke.GetApiWithQueryParameters(_apiSettings.Base, _apiSettings.CuentasOrden, queryParameters, base64Credentials);

                // A null response skips both branches and reaches the final return with the
                // result's default values.
                if (getCuentasOrden != null)
                {
                    if (getCuentasOrden.Estado == 200)
                    {
                        resultadoEjecucion.CodigoStatus = 1;
                        resultadoEjecucion.Mensaje = "";
                        return resultadoEjecucion;
                    }
                        
                    else
                    {
                        resultadoEjecucion.CodigoStatus = 0;
                        // The raw response body becomes the message, so the caller sees the API's
                        // own error text.
                        resultadoEjecucion.Mensaje = getCuentasOrden.BodyResponse;
                        return resultadoEjecucion;
                    }
                }

            }
            catch (Exception ex)
            {
                // Any exception, including one from the DAO read, becomes a failed result instead
                // of propagating.
                resultadoEjecucion.CodigoStatus = 0;
                resultadoEjecucion.Mensaje = ex.Message;
                return resultadoEjecucion;
            }
            return resultadoEjecucion;

        }

        /// <summary>
        /// Fetches the exchange rate for pFecha between the currency pair supplied by IDAO and
        /// stores it through SetCotizacionBCRA. Every failure path sets CodigoRetorno -1 and
        /// CodigoStatus 0.
        /// </summary>
        public async Task<ResultadoEjecucion> GetCotizacionBCRA(DateTime pFecha, string pUsuario)
        {
            var resultadoEjecucion = new ResultadoEjecucion();  
            var cotizacionBCRA = new ResponseCotizacionBCRA(); 
            string parameters = string.Empty;
            string base64Credentials = string.Empty;
            string url = string.Empty;
            try
            {
                // The returned pair fills monedaOrigen and monedaDestino in the query string.
                var monedas = await _dao.GetMonedaAdministradora();

               
                    parameters = $"fecha={pFecha.Year}-{pFecha.Month}-{pFecha.Day}&monedaOrigen={monedas.MonedaOrigen}&monedaDestino={monedas.MonedaDestino}";


                base64Credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes(_apiSettings.Token.Key));


                // url is built only for the error logs below; the request receives the base,
                // resource and parameters separately.
                url = $"{_apiSettings.Base}{_apiSettings.CotizacionBCRA}?{parameters}";

                var getCotizacionBCRA = await _httpInvoke.GetApiWithQueryParameters(_apiSettings.Base, _apiSettings.CotizacionBCRA, parameters, base64Credentials);


                switch (getCotizacionBCRA.Estado)
                {
                    case 200:
                        cotizacionBCRA = JsonConvert.DeserializeObject<ResponseCotizacionBCRA>(getCotizacionBCRA.BodyResponse);

                        resultadoEjecucion = await _dao.SetCotizacionBCRA(cotizacionBCRA, pUsuario);
                        // The DAO's result replaces the local one; when its CodigoRetorno is not
                        // 1, the break returns it with whatever status and message the DAO set.
                        if (resultadoEjecucion.CodigoRetorno == 1)
                        {
                            resultadoEjecucion.CodigoStatus = 1;
                            resultadoEjecucion.Mensaje = "";
                            return resultadoEjecucion;
                        }

                        break;
                    // A 500 returns at once, with a fixed error text followed by the response
                    // body.
                    case 500:
                        resultadoEjecucion.CodigoRetorno = -1;
                        resultadoEjecucion.CodigoStatus = 0;
                        resultadoEjecucion.Mensaje = "Error al intentar obtener Cotizacion : " + getCotizacionBCRA.BodyResponse;
                        return resultadoEjecucion;

                    // Any other status records the requested date together with the body and
                    // leaves through the final return.
                    default:
                        resultadoEjecucion.CodigoRetorno = -1;
                        resultadoEjecucion.CodigoStatus = 0;
                        resultadoEjecucion.Mensaje = $"Cotizacion BCRA para la fecha {pFecha} - {getCotizacionBCRA.BodyResponse}";
                        break;

                }
            }
            catch (WebException we)
            {
                _logger.LogError("GetCotizacionBCRA", url, "resultadoEjecucionSQL: CodigoStatus:", resultadoEjecucion.CodigoStatus, "resultadoEjecucionSQL: CodigoStatus:", resultadoEjecucion.Mensaje);
                // WebException and all other exceptions are handled alike: the exception is
                // logged, then returned with CodigoRetorno -1, CodigoStatus 0 and the exception
                // message.
                resultadoEjecucion.CodigoRetorno = -1;
                resultadoEjecucion.CodigoStatus = 0;
                resultadoEjecucion.Mensaje = we.Message;
                return resultadoEjecucion;
            }
            catch(Exception ex)
            {
                _logger.LogError("GetCotizacionBCRA", url, "resultadoEjecucionSQL: CodigoStatus:", resultadoEjecucion.CodigoStatus, "resultadoEjecucionSQL: CodigoStatus:", resultadoEjecucion.Mensaje);
                resultadoEjecucion.CodigoRetorno = -1;
                resultadoEjecucion.CodigoStatus = 0;
                resultadoEjecucion.Mensaje = ex.Message;
                return resultadoEjecucion;
            }
            return resultadoEjecucion;

        }

        /// <summary>
        /// Asks the remote API for the day's collections and, after a 200, runs SetCobranzasCOREAPI
        /// for the same date and user; only the status code of the reply is inspected.
        /// </summary>
        public async Task<ResultadoEjecucion> GetCobrosCOREAPI(DateTime pFecha, string pUsuario)
        {
            var resultadoEjecucion = new ResultadoEjecucion();
            try
            {
                string queryParameters = $"fecha={pFecha.Year}-{pFecha.Month}-{pFecha.Day}";

                string base64Credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes(_apiSettings.Token.Key));
                
                var getCobro = await _httpInvoke.GetApiWithQueryParameters(_apiSettings.Base, _apiSettings.Cobros, queryParameters, base64Credentials);

                switch (getCobro.Estado)
                {
                    case 200:

                        // Success depends on the DAO here: CodigoRetorno 1 yields CodigoStatus 1,
                        // and any other value is returned as the DAO built it.
                        resultadoEjecucion = await _dao.SetCobranzasCOREAPI(pFecha, pUsuario);
                        if (resultadoEjecucion.CodigoRetorno == 1)
                        {
                            resultadoEjecucion.CodigoStatus = 1;
                            resultadoEjecucion.Mensaje = "";
                            return resultadoEjecucion;
                        }

                        break;
                    // A 500 and any other status give the same fixed message, and CodigoRetorno
                    // keeps its default here, unlike in the exchange-rate methods.
                    case 500:
                        resultadoEjecucion.CodigoStatus = 0;
                        resultadoEjecucion.Mensaje = "Error al intentar obtener Cobros desde el CORE";
                        return resultadoEjecucion;
                        
                    default:
                        resultadoEjecucion.CodigoStatus = 0;
                        resultadoEjecucion.Mensaje = "Error al intentar obtener Cobros desde el CORE";
                        break;

                }
            }

            catch (Exception)
            {
                // Exceptions are rethrown, so callers of this method must handle HTTP and DAO
                // failures themselves.
                throw;
            }
            return resultadoEjecucion;

        }

         /// <summary>
         /// Follows the same flow as GetCotizacionBCRA for the TALTATIX rate and persists it
         /// through SetCotizacionTALTATIX. Only the exception path sets CodigoRetorno -1.
         /// </summary>
         public async Task<ResultadoEjecucion> GetCotizacionTALTATIX(DateTime pFecha, string pUsuario)
        {
            var resultadoEjecucion = new ResultadoEjecucion();
            var cotizacionTALTATIX = new ResponseCotizacionTALTATIX();
            string parameters = string.Empty;
            string base64Credentials = string.Empty;
            string url = string.Empty;
            try
            {
                var monedas = await _dao.GetMonedaAdministradora();

                    parameters = $"fecha={pFecha.Year}-{pFecha.Month}-{pFecha.Day}&monedaOrigen={monedas.MonedaOrigen}&monedaDestino={monedas.MonedaDestino}";

                base64Credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes(_apiSettings.Token.Key));


                url = $"{_apiSettings.Base}{_apiSettings.CotizacionTALTATIX}?{parameters}";

                var getCotizacionTALTATIX = await _httpInvoke.GetApiWithQueryParameters(_apiSettings.Base, _apiSettings.CotizacionTALTATIX, parameters, base64Credentials);


                switch (getCotizacionTALTATIX.Estado)
                {
                    case 200:
                        cotizacionTALTATIX = JsonConvert.DeserializeObject<ResponseCotizacionTALTATIX>(getCotizacionTALTATIX.BodyResponse);

                        resultadoEjecucion = await _dao.SetCotizacionTALTATIX(cotizacionTALTATIX, pUsuario);
                        if (resultadoEjecucion.CodigoRetorno == 1)
                        {
                            resultadoEjecucion.CodigoStatus = 1;
                            resultadoEjecucion.Mensaje = "";
                            return resultadoEjecucion;
                        }

                        break;
                    case 500:
                        resultadoEjecucion.CodigoStatus = 0;
                        // Unlike the BCRA variant, a 500 leaves CodigoRetorno untouched and
                        // returns only status 0 with the body.
                        resultadoEjecucion.Mensaje = "Error al intentar obtener Cotizacion TALTATIX:" + getCotizacionTALTATIX.BodyResponse;
                        return resultadoEjecucion;
                        
                    default:
                        resultadoEjecucion.CodigoStatus = 0;
                        resultadoEjecucion.Mensaje = $"Cotizacion TALTATIX para la fecha {pFecha} - {getCotizacionTALTATIX.BodyResponse}";
                        break;

                }
            }
            catch (Exception ex)
            {
                // One catch logs the exception with its stack and then falls through to the final
                // return instead of returning inside the catch.
                _logger.LogError(ex, "GetCotizacionTALTATIX", url, "resultadoEjecucionSQL: CodigoStatus:", resultadoEjecucion.CodigoStatus, "resultadoEjecucionSQL: CodigoStatus:", resultadoEjecucion.Mensaje);
                resultadoEjecucion.CodigoRetorno = -1;
                resultadoEjecucion.CodigoStatus = 0;
                resultadoEjecucion.Mensaje = ex.Message;
            }
            return resultadoEjecucion;

        }
    }
}
