/*
 * Runs one scheduled step chosen by its exact, case-sensitive code, hands it to the spreadsheet,
 * API or procedure service, and flattens that service's ResultadoEjecucion into one summary line.
 * The factory picks the spreadsheet service once in the constructor from the Banco setting, so
 * every step in the process uses the same implementation. An unrecognised code throws instead of
 * returning a line.
 */
using Com.Zalronex.Veldafen.BatchDesatendido.Repositories.Model;
using Com.Zalronex.Veldafen.BatchDesatendido.Services.API;
using Com.Zalronex.Veldafen.BatchDesatendido.Services.DependencyFactory;
using Com.Zalronex.Veldafen.BatchDesatendido.Services.Excel;
using Com.Zalronex.Veldafen.BatchDesatendido.Services.Procedimientos;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace Com.Zalronex.Veldafen.BatchDesatendido
{
    /// <summary>
    /// Ejecuta el paso de la tarea programada que indica el codigo de paso
    /// </summary>
    public class Business : IBusiness
    {
        private readonly ILogger<Business> _logger;
        private readonly IExcel _excel;
        private readonly IConsumoAPI _consumoAPI;
        private readonly IProcedimientos _procedimientos;

        public Business(ILogger<Business> logger, IConfiguration configuration, IBankServiceFactory bankServiceFactory, IConsumoAPI consumoAPI,
            IProcedimientos procedimientos)
        {
            _logger = logger;
            // A missing Banco key reaches the factory as an empty string, not as null.
            _excel = bankServiceFactory.GetInstance(configuration["Banco"] ?? "");
            _consumoAPI = consumoAPI;
            _procedimientos = procedimientos;
        }

        /// <summary>
        /// avance only appears in the log and in the returned line; it never changes which call
        /// runs.
        /// </summary>
        public async Task<string> Execute(string usuario, DateTime fecha, string codigopaso, string avance)
        {
            _logger.LogInformation("Paso {0} avance {1}: usuario {2}, fecha {3:yyyy-MM-dd}", codigopaso, avance, usuario, fecha);
            ResultadoEjecucion oResultadoEjecucion = new ResultadoEjecucion();
            switch (codigopaso)
            {
                case "ExcelDesarrolloPrestamosTasaCero":
                    oResultadoEjecucion = await _excel.ExcelDesarrolloPrestamosTasaCero(fecha);
                    break;
                case "RendicionNacionCabalExcel":
                    oResultadoEjecucion = await _excel.RendicionNacionCabalExcel(fecha);
                    break;
                case "RendicionTotalCabalExcel":
                    oResultadoEjecucion = await _excel.RendicionTotalCabalExcel(fecha, usuario);
                    break;
                case "InventarioContablePasivoVisaExcel":
                    oResultadoEjecucion = await _excel.InventarioContablePasivoVisaExcel(fecha);
                    break;
                case "TarjetasRecargablesExcel":
                    // Un informe por tipo de producto de cada administradora: Visa, Cabal y tuya.
                    foreach (int nAdministradora in new[] { 3, 9, 8 })
                    {
                        // Administrators run in the listed order. The first result with a nonzero
                        // CodigoRetorno ends the loop and is the one reported: the inner break
                        // leaves only the foreach, and the later break leaves the switch. So if 9
                        // fails, 8 never runs. When all three succeed, the summary shows only the
                        // result for 8.
                        oResultadoEjecucion = await _excel.TarjetasRecargablesExcel(fecha, nAdministradora);
                        if (oResultadoEjecucion.CodigoRetorno != 0)
                        {
                            break;
                        }
                    }
                    break;
                case "GetCuentasOrden":
                    oResultadoEjecucion = await _consumoAPI.GetCuentasOrden(fecha, usuario);
                    break;
                case "GetCobrosCOREAPI":
                    oResultadoEjecucion = await _consumoAPI.GetCobrosCOREAPI(fecha, usuario);
                    break;
                case "GetCotizacionBCRA":
                    oResultadoEjecucion = await _consumoAPI.GetCotizacionBCRA(fecha, usuario);
                    break;
                case "GetCotizacionTALTATIX":
                    oResultadoEjecucion = await _consumoAPI.GetCotizacionTALTATIX(fecha, usuario);
                    break;
                case "ArchivosNoProcesados":
                    oResultadoEjecucion = await _procedimientos.ArchivosNoProcesados(fecha);
                    break;
                case "CobranzasCORE":
                    oResultadoEjecucion = await _procedimientos.CobranzasCORE(fecha, usuario);
                    break;
                case "VaciaCarpetas":
                    oResultadoEjecucion = await _procedimientos.VaciaCarpetas();
                    break;
                default:
                    // Only the log call has run when this throws, so an unknown code changes
                    // nothing. The message names the code received, and Main prints it and exits
                    // with 1.
                    throw new InvalidOperationException($"Codigo de paso desconocido: {codigopaso}");
            }
            // Example: VaciaCarpetas with an empty avance gives "VaciaCarpetas  CodigoRetorno: 0
            // CodigoStatus: 1 Mensaje: Archivos eliminados: 3". There is a double space where
            // avance would go, and the meaning of the codes depends on the service that set them.
            return $"{codigopaso} {avance} CodigoRetorno: {oResultadoEjecucion.CodigoRetorno} CodigoStatus: {oResultadoEjecucion.CodigoStatus} Mensaje: {oResultadoEjecucion.Mensaje}";
        }
    }
}
