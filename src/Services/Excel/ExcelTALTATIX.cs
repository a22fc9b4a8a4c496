/*
 * Builds Excel workbooks with SpreadsheetLight from data read through the injected IDAO, writes
 * them to an output folder, and returns a ResultadoEjecucion. That result reports success as
 * CodigoRetorno 0, CodigoStatus 1 and an empty Mensaje, or failure as 1, 0 and the exception
 * message. Each public report method other than GeneraExcel fetches rows or header values from
 * _dao, builds the file path with GetNombreYRutaExcel, places and styles cells, and saves. Tabular
 * reports pass a DataTable to GeneraExcel, which owns the generic layout, while fixed-form reports
 * place every cell themselves. The style helpers return a new SLStyle on each call, and the logger
 * and data access object are the only state shared across calls.
 */
using System.Data;
using System.Drawing;
using Com.Zalronex.Veldafen.BatchDesatendido.Repositories.Model;
using DocumentFormat.OpenXml.Spreadsheet;
using Microsoft.Extensions.Logging;
using SpreadsheetLight;
using SpreadsheetLight.Drawing;


namespace Com.Zalronex.Veldafen.BatchDesatendido.Services.Excel
{
    /// <summary>
    /// Implements IExcel and keeps no per-report state, so one instance can produce several reports
    /// one after another.
    /// </summary>
    public class ExcelTALTATIX : IExcel
    {
        public ILogger<ExcelTALTATIX> _logger { get; }
        /// <summary>
        /// Supplies both the report data and, through GetRutaSalida, the output folder for each
        /// administrator code.
        /// </summary>
        public IDAO _dao { get; }

        public ExcelTALTATIX(ILogger<ExcelTALTATIX> logger, IDAO dao)
        {
            _logger = logger;
            _dao = dao;
        }

        /// <summary>
        /// Header style: Arial 8 bold white text on a solid dark gray fill, double white borders on
        /// all four sides, centered both ways and wrapped. The style comes from
        /// pDocumento.CreateStyle, so apply it to that same document. Each call returns a new
        /// object. The catch only rethrows, so any error reaches the calling report's own catch.
        /// </summary>
        public SLStyle GetEstiloCabecera(SLDocument pDocumento)
        {
            SLStyle slCellStyle = pDocumento.CreateStyle();
            try
            {
                slCellStyle.Alignment.JustifyLastLine = true;
                slCellStyle.Alignment.ReadingOrder = SLAlignmentReadingOrderValues.RightToLeft;
                slCellStyle.Alignment.ShrinkToFit = true;
                slCellStyle.SetFont("Arial", 8);
                slCellStyle.SetFontBold(true);
                slCellStyle.SetFontColor(System.Drawing.Color.White);
                // With a Solid pattern the first color is the visible fill, and the white second
                // color is the pattern background, which does not show.
                slCellStyle.Fill.SetPattern(PatternValues.Solid, System.Drawing.Color.FromArgb(51, 51, 51), System.Drawing.Color.White);
                slCellStyle.SetTopBorder(BorderStyleValues.Double, System.Drawing.Color.White);
                slCellStyle.SetBottomBorder(BorderStyleValues.Double, System.Drawing.Color.White);
                slCellStyle.SetLeftBorder(BorderStyleValues.Double, System.Drawing.Color.White);
                slCellStyle.SetRightBorder(BorderStyleValues.Double, System.Drawing.Color.White);
                slCellStyle.SetHorizontalAlignment(HorizontalAlignmentValues.Center);
                slCellStyle.SetVerticalAlignment(VerticalAlignmentValues.Center);
                slCellStyle.SetWrapText(true);
            }
            catch (Exception)
            {
                throw;
            }
            return slCellStyle;
        }

        /// <summary>
        /// Builds exactly the same settings as GetEstiloCabecera in a separate method, so changing
        /// one leaves the other as it is. The inventory report below applies it to the merged label
        /// cells of its amount-only rows.
        /// </summary>
        public SLStyle GetEstiloTotales(SLDocument pDocumento)
        {
            SLStyle slCellStyle = pDocumento.CreateStyle();
            try
            {
                slCellStyle.Alignment.JustifyLastLine = true;
                slCellStyle.Alignment.ReadingOrder = SLAlignmentReadingOrderValues.RightToLeft;
                slCellStyle.Alignment.ShrinkToFit = true;
                slCellStyle.SetFont("Arial", 8);
                slCellStyle.SetFontBold(true);
                slCellStyle.SetFontColor(System.Drawing.Color.White);
                slCellStyle.Fill.SetPattern(PatternValues.Solid, System.Drawing.Color.FromArgb(51, 51, 51), System.Drawing.Color.White);
                slCellStyle.SetTopBorder(BorderStyleValues.Double, System.Drawing.Color.White);
                slCellStyle.SetBottomBorder(BorderStyleValues.Double, System.Drawing.Color.White);
                slCellStyle.SetLeftBorder(BorderStyleValues.Double, System.Drawing.Color.White);
                slCellStyle.SetRightBorder(BorderStyleValues.Double, System.Drawing.Color.White);
                slCellStyle.SetHorizontalAlignment(HorizontalAlignmentValues.Center);
                slCellStyle.SetVerticalAlignment(VerticalAlignmentValues.Center);
                slCellStyle.SetWrapText(true);
            }
            catch (Exception)
            {
                throw;
            }
            return slCellStyle;
        }

        /// <summary>
        /// Body-cell style used for both numbers and text: Arial 11, bold when pNegrita is set,
        /// double light-gray borders when pBordeDoble is set, and a currency or whole-number format
        /// chosen by pMoneda. Each call creates a new style, so the report methods call it once per
        /// cell. Errors are rethrown to the report method that asked for the style.
        /// </summary>
        public SLStyle CeldasNumericas(
            SLDocument pDocumento,
            bool pBordeDoble,
            bool pMoneda,
            bool pNegrita,
            bool pCentrado = false,
            string pFormatoCustom = "")
        {
            SLStyle style = pDocumento.CreateStyle();
            try
            {
                style.Alignment.JustifyLastLine = true;
                style.Alignment.ReadingOrder = SLAlignmentReadingOrderValues.RightToLeft;
                style.Alignment.ShrinkToFit = true;
                style.SetFont("Arial", 11);

                if (pNegrita) { style.SetFontBold(true); }

                // All four sides get a double border in light gray (192,192,192). Without the
                // flag, no border is set here.
                if (pBordeDoble)
                {
                    style.SetTopBorder(BorderStyleValues.Double, System.Drawing.Color.FromArgb(192, 192, 192));
                    style.SetBottomBorder(BorderStyleValues.Double, System.Drawing.Color.FromArgb(192, 192, 192));
                    style.SetLeftBorder(BorderStyleValues.Double, System.Drawing.Color.FromArgb(192, 192, 192));
                    style.SetRightBorder(BorderStyleValues.Double, System.Drawing.Color.FromArgb(192, 192, 192));
                }

                // Currency format with two decimals and thousands grouping, whose second section
                // draws negative values in red. For example, 1234.5 renders as $1,234.50, with
                // separators following the viewer's locale.
                if (pMoneda) { style.FormatCode = "\"$\"#,##0.00;[Red]\"$\"#,##0.00"; }
                else
                {
                    // Whole-number format with thousands grouping, so 1234.5 renders as 1,235. The
                    // reports use it for counts and codes.
                    style.FormatCode = "#,##0;";
                }
            }
            catch (Exception)
            {
                throw;
            }
            return style;
        }

        /// <summary>
        /// Writes the rows returned by _dao.GetRegistrosTasaCero into a single sheet through
        /// GeneraExcel. pFecha only shapes the file name and the log entries. The output folder
        /// comes from administrator code 0. Any failure, in the path lookup, the query or the
        /// writing, ends in the failure result and never in an exception.
        /// </summary>
        public async Task<ResultadoEjecucion> ExcelDesarrolloPrestamosTasaCero(DateTime pFecha)
        {
            ResultadoEjecucion oResultadoEjecucion = new ResultadoEjecucion();
            _logger.LogTrace("ExcelDesarrolloPrestamosTasaCero(DateTime pFecha={0})", pFecha);
            try
            {
                string sNombreHoja = "PréstamosTasaCero";

                // Zero-padded year, month and day form a sortable suffix. For example, month 3 and
                // day 7 become 03 and 07, so the name ends in 0307.xlsx after the four-digit year.
                string sNombreArchivo = $"DesarrolloPrestamosTasaCero_{pFecha.Year:0000}{pFecha.Month:00}{pFecha.Day:00}.xlsx";
                string sRutaExcel = await GetNombreYRutaExcel(sNombreArchivo, 0);

                // The query takes no parameters, so every run exports whatever rows the data layer
                // currently returns.
                DataTable oDataTable = await _dao.GetRegistrosTasaCero();

                // These are worksheet column numbers. Because GeneraExcel imports the table at A1,
                // column 9 is the DataTable's ninth column (index 8), and 5 and 10 are its fifth
                // and tenth. Reordering the query's columns means updating these lists too.
                List<int> colNumericas = new List<int>() { 9 }; // Index comienza en 1
                List<int> colFechas = new List<int>() { 5, 10 }; // Index comienza en 1

                // GeneraExcel catches its own errors and returns their result, so the catch below
                // handles only failures from the path lookup or the data query.
                oResultadoEjecucion = GeneraExcel(oDataTable, sRutaExcel, sNombreHoja, colNumericas, colFechas);
            }
            catch (System.Exception e)
            {
                oResultadoEjecucion.CodigoRetorno = 1;
                oResultadoEjecucion.CodigoStatus = 0;
                oResultadoEjecucion.Mensaje = e.Message;
                _logger.LogError(e, "Error: {0}. pFecha: {1}", e.Message, pFecha);
            }
            return oResultadoEjecucion;
        }

        /// <summary>
        /// Generic single-sheet writer. It puts the column names in row 1 with an autofilter and a
        /// bold white-on-gray title style, applies number or date formats to the listed 1-based
        /// columns, shades alternate data rows, writes a row count below the data and autofits the
        /// columns. An existing file at pRutayNombre is deleted before saving. Exceptions become
        /// the failure result, so callers inspect the returned codes instead of catching.
        /// </summary>
        public ResultadoEjecucion GeneraExcel(
            DataTable pDataTable,
            string pRutayNombre,
            string pNombreHoja,
            List<int> pColumnasNumericas,
            List<int> pColumnasFecha)

        {
            ResultadoEjecucion oResultadoEjecucion = new ResultadoEjecucion();
            _logger.LogTrace("GeneraExcel(DataTable pDataTable={0}, string pRutayNombre={1}) ", pDataTable, pRutayNombre);

            try
            {
                // The using block disposes the document even when a step throws, and the success
                // codes are set only after SaveAs returns.
                using (SLDocument sl = new SLDocument())
                {
                    // The default first sheet is renamed before anything is written, so every
                    // later call acts on that sheet.
                    sl.RenameWorksheet(SLDocument.DefaultFirstSheetName, pNombreHoja);

                    // Light solid fill used for the banded rows further down.
                    SLStyle styleImpar = sl.CreateStyle();
                    styleImpar.Fill.SetPattern(PatternValues.Solid, System.Drawing.Color.FromArgb(231, 229, 241), System.Drawing.Color.White);

                    SLStyle styleTitulo = sl.CreateStyle();
                    styleTitulo.SetFont("Calibri", 11);
                    styleTitulo.SetFontBold(true);
                    styleTitulo.SetFontColor(System.Drawing.Color.White);
                    styleTitulo.Fill.SetPattern(PatternValues.Solid, System.Drawing.Color.FromArgb(79, 79, 79), System.Drawing.Color.White);

                    SLStyle styleFechas = sl.CreateStyle();
                    // Dates show the day first, then the month, then the four-digit year.
                    styleFechas.FormatCode = "dd/MM/yyyy";

                    SLStyle styleNumericos = sl.CreateStyle();
                    styleNumericos.FormatCode = "#,##0.00";

                    // The autofilter spans row 1 from column 1 to the last DataTable column, which
                    // is the same row that receives the column names on import.
                    sl.Filter(1, 1, 1, pDataTable.Columns.Count);
                    sl.SetRowStyle(1, styleTitulo);

                    SLStyle style1 = sl.CreateStyle();
                    style1.SetFont("Calibri", 11);
                    style1.SetFontColor(System.Drawing.Color.White);
                    style1.Fill.SetPattern(PatternValues.Solid, System.Drawing.Color.FromArgb(35, 41, 57), System.Drawing.Color.White);
                    // row is the first row after the data: the header takes row 1 and n records
                    // take rows 2 to n+1, so row is n+2, and the total line at row+1 leaves one
                    // blank row. With 10 records, data fills rows 2-11, row 12 stays empty and the
                    // count lands in row 13.
                    int row = pDataTable.Rows.Count + 2;

                    // Column styles are applied before ImportDataTable writes the values. The
                    // numbers in these lists are worksheet columns starting at 1.
                    foreach (int columnas in pColumnasNumericas)
                    {
                        sl.SetColumnStyle(columnas, styleNumericos);
                    }

                    foreach (int columnasFecha in pColumnasFecha)
                    {
                        sl.SetColumnStyle(columnasFecha, styleFechas);
                    }

                    // Writes the column names to row 1 and each DataRow to the rows beneath,
                    // starting at column A.
                    sl.ImportDataTable("A1", pDataTable, true);
                    // i runs from 0 to the record count, and each odd i shades row i+1. So rows 2,
                    // 4, 6 and so on get the fill, while the header (i = 0) and rows 3, 5 and so
                    // on keep the default. With 4 records, i runs 0-4 and rows 2 and 4 are shaded.
                    // With no records, nothing is shaded.
                    for (int i = 0; i <= pDataTable.Rows.Count; i++)
                    {
                        if (i % 2 != 0)
                        {
                            sl.SetRowStyle(i + 1, styleImpar);
                        }
                    }
                    // The count covers every DataTable row. An empty table still produces "Total:
                    // 0 registros." in row 3.
                    sl.SetCellValue(row + 1, 1, $"Total: {pDataTable.Rows.Count} registros.");
                    sl.SetCellStyle(row + 1, 1, style1);
                    // Autofit runs after all values are in place, including the total line in
                    // column A, so the widths reflect the final content.
                    sl.AutoFitColumn(1, pDataTable.Columns.Count);

                    // Deleting first lets a rerun with the same name replace the earlier file. If
                    // the file is in use, Delete throws, and the exception lands in the catch
                    // below.
                    if (File.Exists(pRutayNombre))
                    {
                        File.Delete(pRutayNombre);
                    }
                    sl.SaveAs(pRutayNombre);

                    oResultadoEjecucion.CodigoRetorno = 0;
                    oResultadoEjecucion.CodigoStatus = 1;
                    oResultadoEjecucion.Mensaje = "";
                }
            }
            catch (Exception e)
            {
                // The failure codes mirror the success pair: CodigoRetorno 1, CodigoStatus 0, and
                // the exception message for the caller.
                oResultadoEjecucion.CodigoRetorno = 1;
                oResultadoEjecucion.CodigoStatus = 0;
                oResultadoEjecucion.Mensaje = e.Message;
                _logger.LogError(e, "Error: {0}", e.Message);
            }

            return oResultadoEjecucion;
        }

        /// <summary>
        /// Builds a one-sheet summary per locality from three queries for pFecha: header values,
        /// one detail object per locality, and a totals object. Rows 1-5 form a fixed header block,
        /// detail rows start at row 6, and the totals row follows directly after the last locality.
        /// A null header, which the nullable type allows, throws at its first use and returns the
        /// failure result.
        /// </summary>
        public async Task<ResultadoEjecucion> RendicionNacionCabalExcel(DateTime pFecha)
        {
            ResultadoEjecucion oResultadoEjecucion = new ResultadoEjecucion();
            _logger.LogTrace("RendicionNacionCabalExcel(DateTime pFecha={0})) ", pFecha);
            try
            {
                RendicionNacionCabalCabecera? oTitulos = await _dao.GetCabeceraRendicionNacionCabal(pFecha);
                List<RendicionNacionCabalDetalle> lstDetalles = await _dao.GetDetalleRendicionNacionCabal(pFecha);
                RendicionNacionCabalTotal oTotales = await _dao.GetTotalesRendicionNacionCabal(pFecha);

                // The name carries only month and year, so runs on different days of the same
                // month target the same file. The folder comes from administrator code 9.
                string sNombreArchivo = $"Rendición p Nación_{pFecha.Month:00} {pFecha.Year:0000}.xlsx";
                string sRutaExcel = await GetNombreYRutaExcel(sNombreArchivo, 9);

                // The detail count fixes the totals row at nCantidadFilas + 6. Three localities
                // use rows 6-8 and put the totals in row 9, and an empty list puts the totals in
                // row 6.
                int nCantidadFilas = lstDetalles.Count;

                using (SLDocument sl = new SLDocument())
                {
                    //Títulos Principales
                    sl.SetCellValue(1, 1, "PERIODO DE RENDICION");
                    sl.SetCellValue(1, 2, oTitulos.FechaNumero1);

                    sl.SetCellValue(2, 1, "Municipalidad" + Environment.NewLine + "Comuna");
                    sl.SetCellValue(2, 2, "EJECUCION FINANCIERA");

                    sl.SetCellValue(2, 6, "EJECUCION SOCIAL");

                    sl.SetCellValue(3, 6, "Cantidad de prestaciones según valor de la acreditación");

                    sl.SetCellValue(4, 2, "Monto acreditado por mes correspondiente a prestaciones");
                    sl.SetCellValue(4, 3, "Monto Total Acreditado");
                    sl.SetCellValue(4, 4, "Monto Total consumido");
                    sl.SetCellValue(4, 5, "Saldo Total no utilizado (acreditado – consumido)");
                    sl.SetCellValue(4, 6, oTitulos.FechaNumero3);

                    sl.SetCellValue(5, 2, oTitulos.FechaNumero2);
                    sl.SetCellValue(5, 6, oTitulos.Monto);
                    // One header style covers the whole A1:F5 block, including the empty cells
                    // that the merges below hide.
                    sl.SetCellStyle("A1", "F5", GetEstiloCabecera(sl));

                    // A merged range shows the content of its top-left cell. B1 shows the period
                    // value across B1:E1, the label in A2 spans rows 2-5, the title in B2 spans
                    // B2:E3, and the headers in C4, D4 and E4 each span two rows. B4, B5 and
                    // column F stay separate because each holds its own value.
                    sl.MergeWorksheetCells("B1", "E1");
                    sl.MergeWorksheetCells("A2", "A5");
                    sl.MergeWorksheetCells("B2", "E3");
                    sl.MergeWorksheetCells("C4", "C5");
                    sl.MergeWorksheetCells("D4", "D5");
                    sl.MergeWorksheetCells("E4", "E5");

                    int nFila = 6;

                    //Montos y cantidades por Localidad.
                    foreach (RendicionNacionCabalDetalle localidad in lstDetalles)
                    {
                        sl.SetCellValue(nFila, 1, localidad.Localidad);
                        sl.SetCellValue(nFila, 2, localidad.Monto1);
                        sl.SetCellValue(nFila, 3, localidad.Monto2);
                        sl.SetCellValue(nFila, 4, localidad.Monto3);
                        sl.SetCellValue(nFila, 5, localidad.Monto4);
                        sl.SetCellValue(nFila, 6, localidad.Cantidad);

                        // Column A holds text, so its style only sets the font. Columns B-D get
                        // currency without borders, E gets currency with double borders, and F
                        // gets a whole-number count with double borders.
                        sl.SetCellStyle(nFila, 1, CeldasNumericas(sl, false, false, false, false));
                        sl.SetCellStyle(nFila, 2, CeldasNumericas(sl, false, true, false));
                        sl.SetCellStyle(nFila, 3, CeldasNumericas(sl, false, true, false));
                        sl.SetCellStyle(nFila, 4, CeldasNumericas(sl, false, true, false));
                        sl.SetCellStyle(nFila, 5, CeldasNumericas(sl, true, true, false));
                        sl.SetCellStyle(nFila, 6, CeldasNumericas(sl, true, false, false));
                        nFila++;
                    }

                    //Item Total final.
                    sl.SetCellValue(nCantidadFilas + 6, 1, oTotales.Leyenda);
                    sl.SetCellValue(nCantidadFilas + 6, 2, oTotales.Monto1);
                    sl.SetCellValue(nCantidadFilas + 6, 3, oTotales.Monto2);
                    sl.SetCellValue(nCantidadFilas + 6, 4, oTotales.Monto3);
                    sl.SetCellValue(nCantidadFilas + 6, 5, oTotales.Monto4);
                    sl.SetCellValue(nCantidadFilas + 6, 6, oTotales.Cantidad);
                    // Columns 1-5 of the totals row get bold currency with double borders. The
                    // loop stops before column 6, which gets a bold whole-number style because it
                    // holds a count.
                    for (int f = 1; f < 6; f++)
                    {
                        sl.SetCellStyle(nCantidadFilas + 6, f, CeldasNumericas(sl, true, true, true));
                    }
                    sl.SetCellStyle(nCantidadFilas + 6, 6, CeldasNumericas(sl, true, false, true));

                    // The sheet is renamed only after all cells are written, using the header's
                    // FechaNumero1 as the sheet name.
                    sl.RenameWorksheet(SLDocument.DefaultFirstSheetName, oTitulos.FechaNumero1);
                    sl.SetColumnWidth(1, 30);
                    sl.SetColumnWidth(2, 19);
                    sl.SetColumnWidth(3, 19);
                    sl.SetColumnWidth(4, 19);
                    sl.SetColumnWidth(5, 25);
                    sl.SetColumnWidth(6, 25);

                    // Freezes the top five rows and the six left columns, which keeps the whole
                    // header block visible while scrolling through the localities.
                    sl.FreezePanes(5, 6);
                    sl.SaveAs(sRutaExcel);
                }

                oResultadoEjecucion.CodigoRetorno = 0;
                oResultadoEjecucion.CodigoStatus = 1;
                oResultadoEjecucion.Mensaje = "";
            }
            catch (Exception e)
            {
                oResultadoEjecucion.CodigoRetorno = 1;
                oResultadoEjecucion.CodigoStatus = 0;
                oResultadoEjecucion.Mensaje = e.Message;
                _logger.LogError(e, "Error: {0}", e.Message);
            }
            return oResultadoEjecucion;
        }

        /// <summary>
        /// Produces a two-sheet workbook for pFecha and pUsuario. "Totales" is a fixed form filled
        /// from the header query's fields plus two pictures, and "Transacciones" holds the
        /// DataTable from the second query. Styles are built first, then values go to fixed
        /// addresses, then styles are laid over ranges in an order that decides the final borders
        /// and formats. Any error, including a null header, is logged and returned as the failure
        /// result.
        /// </summary>
        public async Task<ResultadoEjecucion> RendicionTotalCabalExcel(DateTime pFecha, string pUsuario)
        {
            ResultadoEjecucion oResultadoEjecucion = new ResultadoEjecucion();
            _logger.LogTrace("RendicionTotalExcel(DateTime pFecha={0})) ", pFecha);
            try
            {
                RendicionTotalCabalCabecera? oTitulos = await _dao.GetCabeceraRendicionTotalCabal(pFecha, pUsuario);
                DataTable oDataTable = await _dao.GetRendicionTotalCabal(pFecha, 2, pUsuario);

                // The name carries only month and year. The folder comes from administrator code
                // 9, the same code used by the other fixed-form report.
                string sNombreArchivo = $"Planilla 1-{pFecha.Month:00} {pFecha.Year:0000}.xlsx";
                string sRutaExcel = await GetNombreYRutaExcel(sNombreArchivo, 9);

                using (SLDocument sl = new SLDocument())
                {
                    //Aplicamos los principales estilos.
                    SLStyle style2 = sl.CreateStyle();
                    // style2 is the bold, centered, light-blue style with medium black borders,
                    // used for row 1 of the second sheet.
                    style2.SetFont("Calibri", 11);
                    style2.SetFontBold(true);
                    style2.Fill.SetPattern(PatternValues.Solid, System.Drawing.Color.FromArgb(184, 204, 228), System.Drawing.Color.Black);
                    style2.SetTopBorder(BorderStyleValues.Medium, System.Drawing.Color.Black);
                    style2.SetBottomBorder(BorderStyleValues.Medium, System.Drawing.Color.Black);
                    style2.SetLeftBorder(BorderStyleValues.Medium, System.Drawing.Color.Black);
                    style2.SetRightBorder(BorderStyleValues.Medium, System.Drawing.Color.Black);
                    style2.SetHorizontalAlignment(HorizontalAlignmentValues.Center);
                    style2.SetVerticalAlignment(VerticalAlignmentValues.Center);

                    SLStyle style1 = sl.CreateStyle();
                    style1.SetFont("Arial", 10);
                    style1.Fill.SetPattern(PatternValues.Solid, System.Drawing.Color.White, System.Drawing.Color.Black);

                    // style3 marks the headline amounts: bold, yellow fill, medium borders, and a
                    // currency format that writes negatives in red with a leading minus.
                    SLStyle style3 = sl.CreateStyle();
                    style3.SetFont("Arial", 10);
                    style3.SetFontBold(true);
                    style3.SetTopBorder(BorderStyleValues.Medium, System.Drawing.Color.Black);
                    style3.SetBottomBorder(BorderStyleValues.Medium, System.Drawing.Color.Black);
                    style3.SetLeftBorder(BorderStyleValues.Medium, System.Drawing.Color.Black);
                    style3.SetRightBorder(BorderStyleValues.Medium, System.Drawing.Color.Black);
                    style3.Fill.SetPattern(PatternValues.Solid, System.Drawing.Color.FromArgb(240, 240, 0), System.Drawing.Color.Black);
                    style3.SetVerticalAlignment(VerticalAlignmentValues.Center);
                    style3.FormatCode = "\"$\" #,##0.00;[Red]\"-$\" #,##0.00";

                    SLStyle style5 = sl.CreateStyle();
                    style5.SetFont("Arial", 10);
                    style5.SetTopBorder(BorderStyleValues.Medium, System.Drawing.Color.Black);
                    style5.SetBottomBorder(BorderStyleValues.Medium, System.Drawing.Color.Black);
                    style5.SetLeftBorder(BorderStyleValues.Medium, System.Drawing.Color.Black);
                    style5.SetRightBorder(BorderStyleValues.Medium, System.Drawing.Color.Black);
                    style5.Fill.SetPattern(PatternValues.Solid, System.Drawing.Color.White, System.Drawing.Color.Black);

                    SLStyle style4 = sl.CreateStyle();
                    style4.SetTopBorder(BorderStyleValues.Thin, System.Drawing.Color.Black);
                    style4.SetBottomBorder(BorderStyleValues.Thin, System.Drawing.Color.Black);
                    style4.SetLeftBorder(BorderStyleValues.Thin, System.Drawing.Color.Black);
                    style4.SetRightBorder(BorderStyleValues.Thin, System.Drawing.Color.Black);
                    style4.Fill.SetPattern(PatternValues.Solid, System.Drawing.Color.White, System.Drawing.Color.Black);

                    // style6 to style9 each set one medium border side (left, right, top, bottom)
                    // and are applied to the edges of the boxed ranges further down.
                    SLStyle style6 = sl.CreateStyle();
                    style6.SetLeftBorder(BorderStyleValues.Medium, System.Drawing.Color.Black);

                    SLStyle style7 = sl.CreateStyle();
                    style7.SetRightBorder(BorderStyleValues.Medium, System.Drawing.Color.Black);

                    SLStyle style8 = sl.CreateStyle();
                    style8.SetTopBorder(BorderStyleValues.Medium, System.Drawing.Color.Black);

                    SLStyle style9 = sl.CreateStyle();
                    style9.SetBottomBorder(BorderStyleValues.Medium, System.Drawing.Color.Black);

                    // style10 to style16 cover headings and single cells: blue bold titles, bold
                    // italic underlined labels, bold or plain currency, right-aligned bold
                    // headings, a centered signature cell with a dotted top line, and a centered
                    // column label.
                    SLStyle style10 = sl.CreateStyle();
                    style10.SetFont("Arial", 10);
                    style10.SetFontBold(true);
                    style10.SetFontColor(System.Drawing.Color.FromArgb(0, 0, 255));

                    SLStyle style11 = sl.CreateStyle();
                    style11.SetFontBold(true);
                    style11.SetFontItalic(true);
                    style11.SetFontUnderline(UnderlineValues.Single);

                    SLStyle style12 = sl.CreateStyle();
                    style12.SetFontBold(true);
                    style12.FormatCode = "\"$\" #,##0.00;[Red]\"-$\" #,##0.00";

                    SLStyle style13 = sl.CreateStyle();
                    style13.SetFontBold(true);
                    style13.SetHorizontalAlignment(HorizontalAlignmentValues.Right);

                    SLStyle style14 = sl.CreateStyle();
                    style14.SetHorizontalAlignment(HorizontalAlignmentValues.Center);
                    style14.SetTopBorder(BorderStyleValues.Dotted, System.Drawing.Color.Black);

                    SLStyle style15 = sl.CreateStyle();
                    style15.FormatCode = "\"$\" #,##0.00;[Red]\"-$\" #,##0.00";

                    SLStyle style16 = sl.CreateStyle();
                    style16.SetHorizontalAlignment(HorizontalAlignmentValues.Center);

                    sl.RenameWorksheet(SLDocument.DefaultFirstSheetName, $"Totales");

                    // Every value sits at a fixed address, so the style ranges below must change
                    // together with these positions. Labels go in column B, order numbers in
                    // column C and amounts in column D.
                    sl.SetCellValue(4, 2, $"TARJETA ALIMENTARIA");
                    sl.SetCellValue(5, 2, $"PROVINCIA DEL CHACO");
                    sl.SetCellValue(9, 2, $"MINISTERIO DE DESARROLLO SOCIAL DE LA PROVINCIA DEL CHACO");
                    // Header fields are concatenated into the labels, so a null oTitulos already
                    // throws here and ends in the failure result.
                    sl.SetCellValue(10, 2, $"Rendición Período: " + oTitulos.Fecha1);
                    sl.SetCellValue(11, 2, $"Saldo Inicial (Disponible no utiliz mes anterior)");
                    sl.SetCellValue(11, 4, oTitulos.Monto1);
                    sl.SetCellValue(13, 2, $"Orden de acreditacion (" + oTitulos.Fecha2 + ") Nro");
                    sl.SetCellValue(13, 3, oTitulos.Cantidad1);
                    sl.SetCellValue(13, 4, oTitulos.Monto2);
                    sl.SetCellValue(16, 2, $"MONTO TOTAL DE CARGAS SOLICITADAS");
                    sl.SetCellValue(16, 4, oTitulos.Monto3);
                    sl.SetCellValue(18, 2, $"Control Créditos");
                    sl.SetCellValue(18, 4, oTitulos.Monto4);
                    sl.SetCellValue(20, 2, $"TRANSACCIONES REALIZADAS EN COMERCIOS");
                    sl.SetCellValue(20, 4, oTitulos.Monto5);
                    sl.SetCellValue(21, 2, $"IMPORTE NO UTILIZADO");
                    sl.SetCellValue(21, 4, oTitulos.Monto6);
                    sl.SetCellValue(22, 4, oTitulos.Monto7);
                    sl.SetCellValue(25, 2, $"Ordenes de Credito generadas por consumos no realizados");
                    sl.SetCellValue(25, 4, "IMPORTE");
                    sl.SetCellValue(26, 2, $"Orden de Crédito (" + oTitulos.Fecha3 + ") Nro");
                    sl.SetCellValue(26, 3, oTitulos.Cantidad2);
                    sl.SetCellValue(26, 4, oTitulos.Monto8);
                    sl.SetCellValue(28, 4, oTitulos.Monto9);
                    sl.SetCellValue(30, 2, $"Control Débitos");
                    sl.SetCellValue(30, 4, oTitulos.Monto10);
                    sl.SetCellValue(31, 2, $"Control");
                    sl.SetCellValue(31, 4, oTitulos.Monto11);
                    sl.SetCellValue(37, 4, $"Firma");

                    // Column C keeps its default width. Only the spacer column A, the label column
                    // B and the amount column D are sized.
                    sl.SetColumnWidth(1, 5);
                    sl.SetColumnWidth(2, 45);
                    sl.SetColumnWidth(4, 20);
                    // A1:Z255 first receives the white Arial 10 base, whose solid fill hides
                    // gridlines over the form area. Every later range call runs after it, so
                    // moving this line below the others changes the outcome.
                    sl.SetCellStyle("A1", "Z255", style1);
                    // Later calls on the same cells run after earlier ones. B13:D16 first gets
                    // style5's medium borders, then B13:D15 gets style4's thin borders, which
                    // leaves row 16 as the only row of that box last styled by style5.
                    sl.SetCellStyle("B13", "D16", style5);
                    sl.SetCellStyle("B25", "D27", style4);
                    sl.SetCellStyle("B13", "D15", style4);
                    sl.SetCellStyle("B20", "D21", style4);
                    // D16, D22 and D28 hold the headline amounts. D16 lies inside B13:D16, so this
                    // call has to come after the box styling of that range.
                    sl.SetCellStyle(16, 4, style3);
                    sl.SetCellStyle(22, 4, style3);
                    sl.SetCellStyle(28, 4, style3);
                    // The single-side border styles are applied after the box styles, and the
                    // column D currency formats further down are applied after them.
                    sl.SetCellStyle("B13", "B16", style6);
                    sl.SetCellStyle("B20", "B21", style6);
                    sl.SetCellStyle("B25", "B27", style6);
                    sl.SetCellStyle("D13", "D16", style7);
                    sl.SetCellStyle("D25", "D27", style7);
                    sl.SetCellStyle("D20", "D21", style7);
                    sl.SetCellStyle("B13", "D13", style8);
                    sl.SetCellStyle("B20", "D20", style8);
                    sl.SetCellStyle("B25", "D25", style8);
                    sl.SetCellStyle("B15", "D15", style9);
                    sl.SetCellStyle("B21", "D21", style9);
                    sl.SetCellStyle("B27", "D27", style9);
                    sl.SetCellStyle("B4", "B5", style13);
                    sl.SetCellStyle("B9", "B10", style10);
                    sl.SetCellStyle("B18", "B18", style11);
                    sl.SetCellStyle("B30", "B30", style11);
                    sl.SetCellStyle("D18", "D18", style12);
                    sl.SetCellStyle("D30", "D30", style12);
                    sl.SetCellStyle("D37", "D37", style14);
                    // The currency formats go on the column D amount cells, after all border
                    // passes.
                    sl.SetCellStyle("D11", "D11", style15);
                    sl.SetCellStyle("D13", "D15", style15);
                    sl.SetCellStyle("D20", "D21", style15);
                    sl.SetCellStyle("D26", "D27", style15);
                    sl.SetCellStyle("D31", "D31", style15);
                    sl.SetCellStyle("D25", "D25", style16);

                    sl.MergeWorksheetCells("B16", "C16");
                    sl.MergeWorksheetCells("B20", "C20");
                    sl.MergeWorksheetCells("B21", "C21");
                    sl.MergeWorksheetCells("B26", "C26");
                    sl.MergeWorksheetCells("B27", "C27");

                    // Picture files are loaded from an Images folder given as a relative path,
                    // which resolves against the process's current directory.
                    SLPicture pic = new SLPicture(@"Images\excel_rendicion_totales_re_1.jpg");
                    SLPicture pic2 = new SLPicture(@"Images\excel_rendicion_totales_re_2.jpg");

                    // Positions are fractional row and column offsets from the sheet's top-left
                    // corner. 2 is the top of row 3, 1 is the left edge of column B, and 1.25 is a
                    // quarter of the way into column B, so both pictures start at row 3 with the
                    // second shifted right.
                    pic.SetPosition(2, 1);
                    pic2.SetPosition(2, 1.25);

                    sl.InsertPicture(pic);
                    sl.InsertPicture(pic2);

                    // AddWorksheet also makes the new sheet current, so the import, autofit,
                    // header styling and freeze below all apply to "Transacciones" and not to
                    // "Totales".
                    sl.AddWorksheet($"Transacciones");

                    sl.ImportDataTable(1, 1, oDataTable, true);
                    sl.AutoFitColumn(1, oDataTable.Columns.Count);
                    // Only row 1, which holds the column names, is given a height of 30.
                    sl.SetRowHeight(1, 1, 30);

                    // Header cells are styled one by one across exactly the imported columns.
                    for (int i = 1; i <= oDataTable.Columns.Count; i++)
                    {
                        sl.SetCellStyle(1, i, style2);
                    }
                    // Freezes only the header row, with no frozen columns.
                    sl.FreezePanes(1, 0);
                    sl.SaveAs(sRutaExcel);
                }
                oResultadoEjecucion.CodigoRetorno = 0;
                oResultadoEjecucion.CodigoStatus = 1;
                oResultadoEjecucion.Mensaje = "";
            }
            catch (Exception e)
            {
                oResultadoEjecucion.CodigoRetorno = 1;
                oResultadoEjecucion.CodigoStatus = 0;
                oResultadoEjecucion.Mensaje = e.Message;
                _logger.LogError(e, "Error: {0}", e.Message);
            }
            return oResultadoEjecucion;
        }

        /// <summary>
        /// Writes an inventory sheet whose layout follows each item's Orden value. Orden 1 and 3
        /// are detail rows, and 2, 4 and 5 are amount rows with a merged label. Orden 2 also opens
        /// a second section with its own title and column headers, and Orden 5 is labelled as the
        /// overall total. Items are written in the order the list returns them, one row each, plus
        /// two extra rows after an Orden 2 item. pFecha selects the data and names the file, while
        /// the title date comes from _dao.GetDiaHabil(-2).
        /// </summary>
        public async Task<ResultadoEjecucion> InventarioContablePasivoVisaExcel(DateTime pFecha)
        {
            ResultadoEjecucion oResultadoEjecucion = new ResultadoEjecucion();
            _logger.LogTrace("InventarioContablePasivoVisaExcel(DateTime pFecha={0})) ", pFecha);
            try
            {
                List<InventarioContablePasivoVisa> lstDetalles = await _dao.GetInventarioContablePasivoVisa(pFecha);
                DateTime oDiaHabil = await _dao.GetDiaHabil(-2);

                // Here the date comes first as a prefix (yyyyMMdd). The folder comes from
                // administrator code 3.
                string sNombreArchivo = $"{pFecha.Year:0000}{pFecha.Month:00}{pFecha.Day:00}_InventarioPasivoContableVisa.xlsx";
                string sRutaExcel = await GetNombreYRutaExcel(sNombreArchivo, 3);

                using (SLDocument sl = new SLDocument())
                {
                    //Títulos Principales
                    sl.SetCellValue(1, 1, $"INVENTARIO A FECHA {oDiaHabil.Day:00}-{oDiaHabil.Month:00}-{oDiaHabil.Year:0000}");
                    sl.SetCellValue(2, 1, $"RESULTADO Código Conciliación 502");
                    sl.SetCellValue(3, 1, $"Cód. Conciliación");
                    sl.SetCellValue(3, 2, $"Código Evento");
                    sl.SetCellValue(3, 3, $"Importe");
                    sl.SetCellStyle("A1", "C3", GetEstiloCabecera(sl));

                    sl.MergeWorksheetCells("A1", "C1");
                    sl.MergeWorksheetCells("A2", "C2");

                    // nFila is the next free row. It advances once per item at the end of the loop
                    // and twice more inside the Orden 2 branch. For Orden values 1,1,2,3,4,5:
                    // details go in rows 4-5, the subtotal in row 6, the section title in 7, the
                    // headers in 8, a detail in 9, a subtotal in 10 and the overall total in 11.
                    int nFila = 4;

                    //Importes por código de conciliación y evento, subtotales y total general.
                    foreach (InventarioContablePasivoVisa detalle in lstDetalles)
                    {
                        // Detail rows show the conciliation and event codes as bordered whole
                        // numbers and the amount as bordered currency.
                        if (detalle.Orden == 1 || detalle.Orden == 3)
                        {
                            sl.SetCellValue(nFila, 1, detalle.CodConciliacion);
                            sl.SetCellValue(nFila, 2, detalle.CodEvevi);
                            sl.SetCellValue(nFila, 3, detalle.Importe);
                            sl.SetCellStyle(nFila, 1, CeldasNumericas(sl, true, false, false, true));
                            sl.SetCellStyle(nFila, 2, CeldasNumericas(sl, true, false, false, true));
                            sl.SetCellStyle(nFila, 3, CeldasNumericas(sl, true, true, false));
                        }

                        // Amount-only rows leave A:B without values, give them the totals style
                        // and merge them, so the Orden 5 label written further down spans both
                        // columns. An Orden outside 1-5 matches no branch and leaves an empty row.
                        if (detalle.Orden == 2 || detalle.Orden == 4 || detalle.Orden == 5)
                        {
                            sl.SetCellValue(nFila, 3, detalle.Importe);
                            sl.SetCellStyle(nFila, 3, CeldasNumericas(sl, true, true, true));
                            sl.SetCellStyle(nFila, 1, nFila, 2, GetEstiloTotales(sl));
                            sl.MergeWorksheetCells(nFila, 1, nFila, 2);
                        }

                        // Runs after the amount block, so the subtotal stays on the current row
                        // and the new section takes the next two rows.
                        if (detalle.Orden == 2)
                        {
                            nFila++;
                            sl.SetCellValue(nFila, 1, $"RESULTADOS Códigos Conciliación Diferentes a 502");
                            nFila++;
                            sl.SetCellValue(nFila, 1, $"Cód. Conciliación");
                            sl.SetCellValue(nFila, 2, $"Código Evento");
                            sl.SetCellValue(nFila, 3, $"Importe");
                            // Styles the new title row and header row together, then merges only
                            // the title row across A:C.
                            sl.SetCellStyle(nFila - 1, 1, nFila, 3, GetEstiloCabecera(sl));
                            sl.MergeWorksheetCells(nFila - 1, 1, nFila - 1, 3);
                        }

                        // The right-aligned style is the last style call on this cell, coming
                        // after the totals style that the amount block applied to A:B.
                        if (detalle.Orden == 5)
                        {
                            SLStyle style1 = sl.CreateStyle();
                            style1.SetHorizontalAlignment(HorizontalAlignmentValues.Right);
                            sl.SetCellValue(nFila, 1, $"Total General");
                            sl.SetCellStyle(nFila, 1, style1);
                        }
                        // Advancing here is what keeps every item, even one that matched no
                        // branch, on its own row.
                        nFila++;
                    }

                    // Renaming happens after all content is written. Only columns A-C are used, so
                    // only those are sized.
                    sl.RenameWorksheet(SLDocument.DefaultFirstSheetName, $"Inventario");
                    sl.SetColumnWidth(1, 30);
                    sl.SetColumnWidth(2, 19);
                    sl.SetColumnWidth(3, 19);
                    sl.SaveAs(sRutaExcel);
                }

                oResultadoEjecucion.CodigoRetorno = 0;
                oResultadoEjecucion.CodigoStatus = 1;
                oResultadoEjecucion.Mensaje = "";
            }
            catch (Exception e)
            {
                oResultadoEjecucion.CodigoRetorno = 1;
                oResultadoEjecucion.CodigoStatus = 0;
                oResultadoEjecucion.Mensaje = e.Message;
                _logger.LogError(e, "Error: {0}", e.Message);
            }
            return oResultadoEjecucion;
        }

        /// <summary>
        /// Writes one workbook per product type returned by GetTiposProductoRecargable, each
        /// through GeneraExcel with the same sheet name and no special column formats. The result
        /// is the first failed file's result, or the last file's result when all succeed. With no
        /// types, the fresh result object is returned. An exception from a query or from parsing a
        /// type code stops the loop, leaves the files already saved in place, and returns the
        /// failure result.
        /// </summary>
        public async Task<ResultadoEjecucion> TarjetasRecargablesExcel(DateTime pFecha, int pAdministradora)
        {
            ResultadoEjecucion oResultadoEjecucion = new ResultadoEjecucion();
            String sNombreHoja = String.Empty;
            try
            {
                // Codes 3, 9 and 8 each pick a sheet name. Any other code leaves sNombreHoja empty
                // and still goes on to the queries.
                switch (pAdministradora)
                {
                    case 3:
                        sNombreHoja = "TarjetasRecargablesVisa";
                        break;
                    case 9:
                        sNombreHoja = "TarjetasRecargablesCabal";
                        break;
                    case 8:
                        sNombreHoja = "TarjetasRecargablestuya";
                        break;
                }
                DataTable dtOrigenSolicitud = await _dao.GetTiposProductoRecargable(pAdministradora);
                foreach (DataRow row in dtOrigenSolicitud.Rows)
                {
                    // cod_orisol is read as text and later parsed with int.Parse, so an empty or
                    // non-numeric value throws and ends the whole loop in the catch.
                    String nCodigoOrigenSolicitud = row["cod_orisol"].ToString();
                    String sNombreArchivo = row["nom_arch_ext_informe"].ToString();
                    // The file name is the date prefix followed by the nom_arch_ext_informe value
                    // exactly as stored, so any extension must come from that column.
                    String sNombreExcel = $"{pFecha.Year:0000}{pFecha.Month:00}{pFecha.Day:00}{sNombreArchivo}";
                    String sRutaExcel = await GetNombreYRutaExcel(sNombreExcel, pAdministradora);
                    // Empty lists mean GeneraExcel applies no number or date column formats to
                    // these files.
                    List<int> colNumericas = new List<int>() { }; // Index comienza en 1
                    List<int> colFechas = new List<int>() { }; // Index comienza en 1
                    DataTable oDataTable = await _dao.GetTarjetasRecargables(pFecha, pAdministradora, int.Parse(nCodigoOrigenSolicitud));

                    // Un archivo que no se pudo escribir deja el error aunque los siguientes se escriban.
                    ResultadoEjecucion oResultadoArchivo = GeneraExcel(oDataTable, sRutaExcel, sNombreHoja, colNumericas, colFechas);
                    if (oResultadoEjecucion.CodigoRetorno == 0)
                    {
                        oResultadoEjecucion = oResultadoArchivo;
                    }
                }
            }
            catch (Exception e)
            {
                // Overwrites whatever result earlier files produced, so a late exception reports
                // failure even when some files were saved.
                oResultadoEjecucion.CodigoRetorno = 1;
                oResultadoEjecucion.CodigoStatus = 0;
                oResultadoEjecucion.Mensaje = e.Message;
                _logger.LogError(e, "Error: {0}", e.Message);
            }
            return oResultadoEjecucion;
        }
        /// <summary>
        /// Joins the folder returned by _dao.GetRutaSalida for the administrator code with the file
        /// name. The query runs outside the try, and the catch only rethrows, so every error
        /// reaches the calling report's catch. If pNombreArchivo is an absolute path, Path.Combine
        /// returns it unchanged and ignores the folder.
        /// </summary>
        public async Task<String> GetNombreYRutaExcel(String pNombreArchivo, int pAdministradora)
        {
            String sNombreYRutaArchivo = "";
            String sRutaArchivo = await _dao.GetRutaSalida(pAdministradora);
            try
            {
                sNombreYRutaArchivo = Path.Combine(sRutaArchivo, pNombreArchivo);
            }
            catch (System.Exception)
            {
                throw;
            }
            return sNombreYRutaArchivo;
        }
    }

}
