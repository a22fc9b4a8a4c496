/*
 * Contract for the date-driven API calls: each one takes the processing date and user and reports
 * its outcome as a ResultadoEjecucion.
 */
using Com.Zalronex.Veldafen.BatchDesatendido.Repositories.Model;
namespace Com.Zalronex.Veldafen.BatchDesatendido.Services.API
{
    public interface IConsumoAPI
    {
        Task<ResultadoEjecucion> GetCuentasOrden(DateTime pFecha, string pUsuario);
        Task<ResultadoEjecucion> GetCobrosCOREAPI(DateTime pFecha, string pUsuario);
        Task<ResultadoEjecucion> GetCotizacionBCRA(System.DateTime pFecha, string pUsuario);
        Task<ResultadoEjecucion> GetCotizacionTALTATIX(System.DateTime pFecha, string pUsuario);
    }
}
