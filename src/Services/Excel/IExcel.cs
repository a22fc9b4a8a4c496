/*
 * Contract for spreadsheet generation built on SpreadsheetLight. Style helpers return SLStyle
 * objects for a given SLDocument. GeneraExcel writes a DataTable to a path and sheet name,
 * receiving lists of column indexes for numeric and date columns. The remaining methods build
 * specific reports for a date and report the outcome as a ResultadoEjecucion.
 */
using Com.Zalronex.Veldafen.BatchDesatendido;
using Com.Zalronex.Veldafen.BatchDesatendido.Repositories.Model;
using SpreadsheetLight;

namespace Com.Zalronex.Veldafen.BatchDesatendido.Services.Excel
{
    public interface IExcel
    {
        SLStyle GetEstiloCabecera(SLDocument pDocumento);

        SLStyle CeldasNumericas(SLDocument pDocumento, bool pBordeDoble, bool pMoneda, bool pNegrita, bool pCentrado, string pFormatoCustom);

        ResultadoEjecucion GeneraExcel(System.Data.DataTable pDataTable, string pRutayNombre, string pNombreHoja, List<int> pColumnasNumericas, List<int> pColumnasFecha);

        Task<ResultadoEjecucion> ExcelDesarrolloPrestamosTasaCero(DateTime pFecha);

        Task<ResultadoEjecucion> RendicionNacionCabalExcel(DateTime pFecha);

        Task<ResultadoEjecucion> TarjetasRecargablesExcel(DateTime pFecha, int pAdministradora);

        Task<ResultadoEjecucion> RendicionTotalCabalExcel(DateTime pFecha, string pUsuario);

        Task<ResultadoEjecucion> InventarioContablePasivoVisaExcel(DateTime pFecha);
    }
}
