/*
 * Contract for all database access of the batch. DAO implements it, and it is registered as a
 * singleton, so every service shares one instance. The interface sits in the root namespace, while
 * DAO and the models sit under Repositories.
 */
using System.Data;
using Com.Zalronex.Veldafen.BatchDesatendido.Repositories.Model;

namespace Com.Zalronex.Veldafen.BatchDesatendido
{
    /// <summary>
    /// Interfaz de acceso a la base de datos del batch
    /// </summary>
    public interface IDAO
    {
        Task<string> GetRutaSalida(int pAdministradora);
        Task<DataTable> GetRegistrosTasaCero();
        Task<RendicionNacionCabalCabecera> GetCabeceraRendicionNacionCabal(DateTime pFecha);
        Task<List<RendicionNacionCabalDetalle>> GetDetalleRendicionNacionCabal(DateTime pFecha);
        Task<RendicionNacionCabalTotal> GetTotalesRendicionNacionCabal(DateTime pFecha);
        Task<RendicionTotalCabalCabecera> GetCabeceraRendicionTotalCabal(DateTime pFecha, string pUsuario);
        Task<DataTable> GetRendicionTotalCabal(DateTime pFecha, int pOpcion, string pUsuario);
        Task<List<InventarioContablePasivoVisa>> GetInventarioContablePasivoVisa(DateTime pFecha);
        /// <summary>
        /// pDias is a signed count of business days from today; 0 gives today.
        /// </summary>
        Task<DateTime> GetDiaHabil(int pDias);
        Task<DataTable> GetTiposProductoRecargable(int pAdministradora);
        Task<DataTable> GetTarjetasRecargables(DateTime pFecha, int pAdministradora, int pCodigoOrigenSolicitud);
        /// <summary>
        /// Gives DateTime.MinValue when cuenta_orden has no rows.
        /// </summary>
        Task<DateTime> GetFechaCuentasOrden();
        Task<Monedas> GetMonedaAdministradora();
        Task<ResultadoEjecucion> SetCotizacionBCRA(ResponseCotizacionBCRA pCotizacion, string pUsuario);
        Task<ResultadoEjecucion> SetCotizacionTALTATIX(ResponseCotizacionTALTATIX pCotizacion, string pUsuario);
        /// <summary>
        /// CodigoRetorno 1 means the row was inserted, and 0 that none was.
        /// </summary>
        Task<ResultadoEjecucion> SetCobranzasCOREAPI(DateTime pFecha, string pUsuario);
        Task<List<string>> GetArchivosNoProcesados(DateTime pFecha);
        Task<List<string>> GetRutasSalida();
    }
}
