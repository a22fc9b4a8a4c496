/*
 * Builds Excel workbooks with SpreadsheetLight for batch reports. Each report method pulls its
 * rows and headings through the injected data-access object and asks GetNombreYRutaExcel for the
 * output folder tied to an administrator code. It then lays out cells by fixed addresses or by a
 * running row counter and saves with SaveAs. The style helpers create each SLStyle inside the
 * document passed to them, so a style is applied to the same SLDocument that made it. The report
 * methods catch exceptions, log them and return them as a ResultadoEjecucion with CodigoRetorno 1
 * and CodigoStatus 0. TarjetasRecargablesExcel reuses GeneraExcel once per product type to dump a
 * DataTable into its own file.
 */
using Microsoft.Extensions.Logging;
using Com.Zalronex.Veldafen.BatchDesatendido.Repositories.Model;
using System.Data;

using SpreadsheetLight;
using SpreadsheetLight.Drawing;
using DocumentFormat.OpenXml.Spreadsheet;
using DocumentFormat.OpenXml;
using System.Drawing;
using Color = System.Drawing.Color;


namespace Com.Zalronex.Veldafen.BatchDesatendido.Services.Excel
{
    /// <summary>
    /// Holds no state beyond the logger and the DAO; every report call creates, fills and disposes
    /// its own SLDocument inside a using block.
    /// </summary>
    public class ExcelFSA : IExcel
    {
        /// <summary>
        /// Used for a trace entry when most report methods start and for an error entry in each of
        /// their catch blocks.
        /// </summary>
        public ILogger<ExcelFSA> _logger { get; }
        /// <summary>
        /// Every query, the business-day lookup and the output folder come from this dependency.
        /// </summary>
        public IDAO _dao { get; }

        /// <summary>
        /// Both dependencies are stored as given, with no null check.
        /// </summary>
        public ExcelFSA(ILogger<ExcelFSA> logger, IDAO dao)
        {
            _logger = logger;
            _dao = dao;
        }

        /// <summary>
        /// Header style: bold white Arial 8 on a solid dark gray fill, with white double borders on
        /// all four sides, centered both ways and wrapped. The wrap lets labels built with
        /// Environment.NewLine show on separate lines. The try block only rethrows, so any failure
        /// reaches the calling report method's catch.
        /// </summary>
        public SLStyle GetEstiloCabecera(SLDocument pDocumento)
        {
            SLStyle s = pDocumento.CreateStyle();

            try
            {
                s.Alignment.JustifyLastLine = true;
                s.Alignment.ReadingOrder = SLAlignmentReadingOrderValues.RightToLeft;
                s.Alignment.ShrinkToFit = true;    //force size or wrap text
                s.SetFont("Arial", 8);
                s.SetFontBold(true);
                s.SetFontColor(System.Drawing.Color.White);

                // With a Solid pattern only the first (foreground) color is visible, so the cell
                // shows the dark gray, not white.
                s.Fill.SetPattern(PatternValues.Solid, Color.FromArgb(0x33, 0x33, 0x33), Color.White);

                s.SetTopBorder(BorderStyleValues.Double, System.Drawing.Color.White);
                s.SetBottomBorder(BorderStyleValues.Double, System.Drawing.Color.White);
                s.SetLeftBorder(BorderStyleValues.Double, System.Drawing.Color.White);
                s.SetRightBorder(BorderStyleValues.Double, System.Drawing.Color.White);

                s.SetHorizontalAlignment(HorizontalAlignmentValues.Center);
                s.SetVerticalAlignment(VerticalAlignmentValues.Center);
                s.SetWrapText(true);
            }
            catch (Exception)
            {

                throw;
            }
            return s;
        }

        /// <summary>
        /// Returns a separate SLStyle instance with the same settings as GetEstiloCabecera, created
        /// in pDocumento.
        /// </summary>
        public SLStyle GetEstiloTotales(SLDocument pDocumento)
        {
            SLStyle s = pDocumento.CreateStyle();

            try
            {
                s.Alignment.JustifyLastLine = true;
                s.Alignment.ReadingOrder = SLAlignmentReadingOrderValues.RightToLeft;
                s.Alignment.ShrinkToFit = true;    //force size or wrap text
                s.SetFont("Arial", 8);
                s.SetFontBold(true);
                s.SetFontColor(System.Drawing.Color.White);

                s.Fill.SetPattern(PatternValues.Solid, Color.FromArgb(0x33, 0x33, 0x33), Color.White);

                s.SetTopBorder(BorderStyleValues.Double, System.Drawing.Color.White);
                s.SetBottomBorder(BorderStyleValues.Double, System.Drawing.Color.White);
                s.SetLeftBorder(BorderStyleValues.Double, System.Drawing.Color.White);
                s.SetRightBorder(BorderStyleValues.Double, System.Drawing.Color.White);

                s.SetHorizontalAlignment(HorizontalAlignmentValues.Center);
                s.SetVerticalAlignment(VerticalAlignmentValues.Center);
                s.SetWrapText(true);
            }
            catch (Exception)
            {

                throw;
            }
            return s;
        }

        /// <summary>
        /// Body-cell style in Arial 11. pBordeDoble adds light gray double borders, pNegrita makes
        /// the text bold, and pCentrado centers it horizontally. The number format is chosen in
        /// this order: a non-empty pFormatoCustom wins, otherwise pMoneda picks currency, otherwise
        /// a thousands-separated integer. For example, (true, false, false, true, "###0") gives
        /// bordered, centered integers with no separator.
        /// </summary>
        public SLStyle CeldasNumericas(SLDocument pDocumento, Boolean pBordeDoble, Boolean pMoneda, Boolean pNegrita, Boolean pCentrado = false, string pFormatoCustom = "")
        {
            SLStyle s = pDocumento.CreateStyle();

            try
            {
                s.Alignment.JustifyLastLine = true;
                s.Alignment.ReadingOrder = SLAlignmentReadingOrderValues.RightToLeft;
                s.Alignment.ShrinkToFit = true;    //force size or wrap text

                s.SetFont("Arial", 11);

                if (pNegrita == true)
                {
                    s.SetFontBold(true);
                }

                if (pBordeDoble == true)
                {
                    s.SetTopBorder(BorderStyleValues.Double, System.Drawing.Color.FromArgb(0xc0, 0xc0, 0xc0));
                    s.SetBottomBorder(BorderStyleValues.Double, System.Drawing.Color.FromArgb(0xc0, 0xc0, 0xc0));

                    s.SetLeftBorder(BorderStyleValues.Double, System.Drawing.Color.FromArgb(0xc0, 0xc0, 0xc0));
                    s.SetRightBorder(BorderStyleValues.Double, System.Drawing.Color.FromArgb(0xc0, 0xc0, 0xc0));

                }

                // Null and empty both count as no custom format, so the default "" falls through
                // to the pMoneda branch.
                if (!String.IsNullOrEmpty(pFormatoCustom))
                {
                    s.FormatCode = pFormatoCustom;
                }
                else
                {
                    if (pMoneda == true)
                    {
                        // Two sections: positives as $1,234.50 and negatives in red. Because the
                        // negative section has no minus sign, -1234.5 also displays as $1,234.50,
                        // only in red.
                        s.FormatCode = "\"$\"#,##0.00;[Red]\"$\"#,##0.00";
                    }
                    else
                    {
                        // Integers with thousands separators and no decimals; 1234.6 displays as
                        // 1,235.
                        s.FormatCode = "#,##0;";
                    }
                }

                if (pCentrado == true)
                {
                    s.SetHorizontalAlignment(HorizontalAlignmentValues.Center);
                }
            }
            catch (Exception)
            {

                throw;
            }
            return s;
        }

        public async Task<ResultadoEjecucion> ExcelDesarrolloPrestamosTasaCero(DateTime pFecha)
        {
            ResultadoEjecucion oResultadoEjecucion = new ResultadoEjecucion();
            
            try
            {
                oResultadoEjecucion.CodigoRetorno = 0;
                oResultadoEjecucion.Mensaje = "FSA";
            }
            catch (Exception ex)
            {
                oResultadoEjecucion.CodigoRetorno = 1;
                oResultadoEjecucion.CodigoStatus = 0;
                oResultadoEjecucion.Mensaje = ex.Message;
                _logger.LogError(ex, "Error: {0}. pFecha: {1}", ex.Message, pFecha);
            }

            return oResultadoEjecucion;
        }

        /// <summary>
        /// Writes one DataTable to a single-sheet workbook at pRutayNombre. Row 1 holds the column
        /// names with an autofilter and a dark header style, and data starts in row 2 with every
        /// other row shaded. A "Total: N registros." label sits two rows below the last data row.
        /// pColumnasNumericas and pColumnasFecha are 1-based sheet columns that get the "#,##0.00"
        /// and "dd/MM/yyyy" formats. Failures are logged and returned with CodigoRetorno 1 instead
        /// of thrown.
        /// </summary>
        public ResultadoEjecucion GeneraExcel(DataTable pDataTable, string pRutayNombre, string pNombreHoja, List<int> pColumnasNumericas, List<int> pColumnasFecha)
        {
            ResultadoEjecucion response = new ResultadoEjecucion();

            // The DataTable goes to the log through its ToString, so the entry shows the table's
            // name rather than its rows.
            _logger.LogTrace("GeneraExcel(DataTable pDataTable={0}, string pRutayNombre={1}) ", pDataTable, pRutayNombre);

            try
            {
                using (SLDocument oDocument = new SLDocument())
                {
                    // pNombreHoja must be a valid Excel sheet name: at most 31 characters and none
                    // of : \ / ? * [ ].
                    oDocument.RenameWorksheet(SLDocument.DefaultFirstSheetName, pNombreHoja);

                    SLStyle highlight1 = oDocument.CreateStyle();
                    highlight1.Fill.SetPattern(PatternValues.Solid, Color.FromArgb(231, 229, 241), Color.White);

                    SLStyle headerStyle = oDocument.CreateStyle();
                    headerStyle.SetFont("Calibri", 11);
                    headerStyle.SetFontBold(true);
                    headerStyle.SetFontColor(Color.White);

                    headerStyle.Fill.SetPattern(PatternValues.Solid, Color.FromArgb(79, 79, 79), Color.White);

                    SLStyle dateStyle = oDocument.CreateStyle();
                    dateStyle.FormatCode = "dd/MM/yyyy";

                    SLStyle numberStyle = oDocument.CreateStyle();
                    numberStyle.FormatCode = "#,##0.00";

                    // The filter covers row 1 from column 1 to the last DataTable column, matching
                    // the header cells that ImportDataTable writes with its header flag set.
                    oDocument.Filter(1, 1, 1, pDataTable.Columns.Count);
                    // Row 1 gets the header style because importing at A1 with headers puts the
                    // column names there and the data from row 2.
                    oDocument.SetRowStyle(1, headerStyle);

                    SLStyle totalStyle = oDocument.CreateStyle();
                    totalStyle.SetFont("Calibri", 11);
                    totalStyle.SetFontColor(Color.White);
                    totalStyle.Fill.SetPattern(PatternValues.Solid, Color.FromArgb(35, 41, 57), Color.White);

                    // Row count plus two; the label goes at registros + 1. With 10 data rows, data
                    // fills rows 2 to 11, row 12 stays blank and the total is on row 13.
                    int registros = pDataTable.Rows.Count + 2;

                    // A column listed in both lists is styled by both loops, the date loop last.
                    foreach (int columna in pColumnasNumericas)
                    {
                        oDocument.SetColumnStyle(columna, numberStyle);
                    }
                    
                    foreach (int columna in pColumnasFecha)
                    {
                        oDocument.SetColumnStyle(columna, dateStyle);
                    }
                   
                    oDocument.ImportDataTable("A1", pDataTable, true);
                    // i runs from 0 to Rows.Count and only odd values of i shade row i + 1. That
                    // shades sheet rows 2, 4, 6 and so on, which are the 1st, 3rd, 5th data rows.
                    // With 10 data rows the shaded rows are 2, 4, 6, 8 and 10, and row 1 (i = 0)
                    // keeps the header style.
                    for (int i = 0; i <= pDataTable.Rows.Count; i++)
                    {
                        if (i % 2 != 0)
                        {
                            oDocument.SetRowStyle(i + 1, highlight1);
                        }
                    }

                    oDocument.SetCellValue(registros + 1, 1, string.Format("Total: {0} registros.", pDataTable.Rows.Count));
                    oDocument.SetCellStyle(registros + 1, 1, totalStyle);

                    // Columns are fitted after all values, the total label included, are in place,
                    // so the widths measure the final contents.
                    oDocument.AutoFitColumn(1, pDataTable.Columns.Count);

                    // A file already at the path is deleted first; if it is locked, File.Delete
                    // throws and the catch below reports the error.
                    if (File.Exists(pRutayNombre))
                    {
                        File.Delete(pRutayNombre);
                    }
                    oDocument.SaveAs(pRutayNombre);

                     // The success codes are set only after SaveAs returns, so any earlier
                     // exception leaves the failure codes from the catch.
                     response.CodigoRetorno = 0;
                     response.CodigoStatus = 1;
                     response.Mensaje = "";
                }
            }
            catch (Exception ex)
            {
                // The exception text goes back to the caller in Mensaje as well as to the log.
                response.CodigoRetorno = 1;
                response.CodigoStatus = 0;
                response.Mensaje = ex.Message;
                _logger.LogError(ex, "Error: {0}", ex.Message);
            }

            return response;
        }

        /// <summary>
        /// Builds the monthly report for administrator code 9. It writes a five-row header block
        /// (A1:F5) with merged title cells, then one row per detail record from row 6, then a bold
        /// totals row right after the last detail. Headings, details and totals come from three DAO
        /// calls for pFecha, awaited one after another. An exception at any step is logged and
        /// returned instead of a file.
        /// </summary>
        public async Task<ResultadoEjecucion> RendicionNacionCabalExcel(DateTime pFecha)
        {
            ResultadoEjecucion oResultadoEjecucion = new ResultadoEjecucion();

            _logger.LogTrace("RendicionNacionCabalExcel(DateTime pFecha={0})) ", pFecha);

            try
            {
                RendicionNacionCabalCabecera oTitulos = await _dao.GetCabeceraRendicionNacionCabal(pFecha);

                List<RendicionNacionCabalDetalle> lstDetalles = await _dao.GetDetalleRendicionNacionCabal(pFecha);                
                
                RendicionNacionCabalTotal oTotales = await _dao.GetTotalesRendicionNacionCabal(pFecha);

                // The name carries only month and year, so a month 3 run gives "Rendición p
                // Nación_03 " plus the four-digit year and ".xlsx". Reruns in the same month
                // target the same path.
                string sArchivo = string.Format("{0}{1} {2}.xlsx",
                       "Rendición p Nación_",
                       pFecha.Month.ToString("00"),
                       pFecha.Year.ToString("0000"));

                // Code 9 selects the output folder through GetNombreYRutaExcel.
                string sRutaExcel = await GetNombreYRutaExcel(sArchivo, 9);

                // The detail count fixes the totals row at registros + 6. With 3 details they fill
                // rows 6 to 8 and the totals land on row 9, right after the loop's last row.
                int registros = lstDetalles.Count;

                using (SLDocument oDocument = new SLDocument())
                {
                    oDocument.SetCellValue(1, 1, "PERIODO DE RENDICION");
                    oDocument.SetCellValue(1, 2, oTitulos.FechaNumero1);
                    // Environment.NewLine inside the text, together with the header style's wrap
                    // setting, shows this label on two lines.
                    oDocument.SetCellValue(2, 1, "Municipalidad" + Environment.NewLine + "Comuna");
                    oDocument.SetCellValue(2, 2, "EJECUCION FINANCIERA");
                    oDocument.SetCellValue(2, 6, "EJECUCION SOCIAL");
                    oDocument.SetCellValue(3, 6, "Cantidad de prestaciones según valor de la acreditación");
                    oDocument.SetCellValue(4, 2, "Monto acreditado por mes correspondiente a prestaciones");
                    oDocument.SetCellValue(4, 3, "Monto Total Acreditado");
                    oDocument.SetCellValue(4, 4, "Monto Total consumido");
                    oDocument.SetCellValue(4, 5, "Saldo Total no utilizado (acreditado – consumido)");
                    oDocument.SetCellValue(4, 6, oTitulos.FechaNumero3);
                    oDocument.SetCellValue(5, 2, oTitulos.FechaNumero2);
                    oDocument.SetCellValue(5, 6, oTitulos.Monto);

                    // One header style covers the whole A1:F5 block, including the cells that the
                    // merges below absorb.
                    oDocument.SetCellStyle("A1", "F5", GetEstiloCabecera(oDocument));

                    // The merges shape the header: the period spans B:E in row 1, the locality
                    // label spans rows 2 to 5 in column A, and the financial heading spans B2:E3.
                    // Columns C to E join rows 4 and 5 under their labels. Column F and cells B4
                    // and B5 stay separate because each holds its own value.
                    oDocument.MergeWorksheetCells("B1", "E1");
                    oDocument.MergeWorksheetCells("A2", "A5");

                    oDocument.MergeWorksheetCells("B2", "E3");
                    oDocument.MergeWorksheetCells("C4", "C5");
                    oDocument.MergeWorksheetCells("D4", "D5");
                    oDocument.MergeWorksheetCells("E4", "E5");

                    int rowNum = 6;
                    foreach (RendicionNacionCabalDetalle oDetalle in lstDetalles)
                    {
                        oDocument.SetCellValue(rowNum, 1, oDetalle.Localidad);
                        oDocument.SetCellValue(rowNum, 2, oDetalle.Monto1);
                        oDocument.SetCellValue(rowNum, 3, oDetalle.Monto2);
                        oDocument.SetCellValue(rowNum, 4, oDetalle.Monto3);
                        oDocument.SetCellValue(rowNum, 5, oDetalle.Monto4);
                        oDocument.SetCellValue(rowNum, 6, oDetalle.Cantidad);

                        // A new style is created for each cell. Column 1 holds the locality text
                        // with the non-currency format, and columns 2 to 4 use currency. Column 5
                        // adds double borders to currency, and column 6 is a bordered integer
                        // count.
                        oDocument.SetCellStyle(rowNum, 1, CeldasNumericas(oDocument, false, false, false));
                        oDocument.SetCellStyle(rowNum, 2, CeldasNumericas(oDocument, false, true, false));
                        oDocument.SetCellStyle(rowNum, 3, CeldasNumericas(oDocument, false, true, false));
                        oDocument.SetCellStyle(rowNum, 4, CeldasNumericas(oDocument, false, true, false));
                        oDocument.SetCellStyle(rowNum, 5, CeldasNumericas(oDocument, true, true, false));
                        oDocument.SetCellStyle(rowNum, 6, CeldasNumericas(oDocument, true, false, false));

                        rowNum++;
                    }

                    // The totals come from their own DAO query rather than from summing the detail
                    // rows.
                    oDocument.SetCellValue(registros + 6, 1, oTotales.Leyenda);
                    oDocument.SetCellValue(registros + 6, 2, oTotales.Monto1);
                    oDocument.SetCellValue(registros + 6, 3, oTotales.Monto2);
                    oDocument.SetCellValue(registros + 6, 4, oTotales.Monto3);
                    oDocument.SetCellValue(registros + 6, 5, oTotales.Monto4);
                    oDocument.SetCellValue(registros + 6, 6, oTotales.Cantidad);

                    // i runs from 1 to 5, styling the totals text and the four amounts as bold,
                    // bordered currency. Column 6 is styled separately below as a non-currency
                    // count.
                    for (int i = 1; i < 6; i++)
                    {
                        oDocument.SetCellStyle(registros + 6, i, CeldasNumericas(oDocument, true, true, true));
                    }

                    oDocument.SetCellStyle(registros + 6, 6, CeldasNumericas(oDocument, true, false, true));
                    // FechaNumero1 becomes the sheet name, so it must follow Excel's sheet-name
                    // rules: at most 31 characters and none of : \ / ? * [ ].
                    oDocument.RenameWorksheet(SLDocument.DefaultFirstSheetName, oTitulos.FechaNumero1);
                    oDocument.SetColumnWidth(1, 30);
                    oDocument.SetColumnWidth(2, 19);
                    oDocument.SetColumnWidth(3, 19);
                    oDocument.SetColumnWidth(4, 19);
                    oDocument.SetColumnWidth(5, 25);
                    oDocument.SetColumnWidth(6, 25);

                    // Keeps the first 5 rows and the first 6 columns fixed, so the whole header
                    // block stays visible while scrolling through the detail rows.
                    oDocument.FreezePanes(5, 6);

                    oDocument.SaveAs(sRutaExcel);
                }

                oResultadoEjecucion.CodigoRetorno = 0;
                oResultadoEjecucion.CodigoStatus = 1;
                oResultadoEjecucion.Mensaje = "";
            }
            catch (Exception ex)
            {
                oResultadoEjecucion.CodigoRetorno = 1;
                oResultadoEjecucion.CodigoStatus = 0;
                oResultadoEjecucion.Mensaje = ex.Message;
                _logger.LogError(ex, "Error: {0}", ex.Message);
            }


            return oResultadoEjecucion;
        }

        /// <summary>
        /// Builds the two-sheet "Planilla 1" workbook for administrator code 9. The "Totales" sheet
        /// is laid out cell by cell from the header record for pFecha and pUsuario, with two images
        /// and a signature line. The "Transacciones" sheet holds the DataTable returned by
        /// GetRendicionTotalCabal with argument 2. All styles are created up front in the document,
        /// then applied by range after the values are written.
        /// </summary>
        public async Task<ResultadoEjecucion> RendicionTotalCabalExcel(DateTime pFecha, string pUsuario)
        {
            ResultadoEjecucion oResultadoEjecucion = new ResultadoEjecucion();

            _logger.LogTrace("RendicionTotalExcel(DateTime pFecha={0})) ", pFecha);

            try
            {
                RendicionTotalCabalCabecera oTitulos = await _dao.GetCabeceraRendicionTotalCabal(pFecha, pUsuario);

                DataTable oDataTable = await _dao.GetRendicionTotalCabal(pFecha, 2, pUsuario);
                

                // A month 3 run gives "Planilla 1-03 " followed by the year and ".xlsx", shared by
                // every run in that month.
                string sArchivo = string.Format("{0}{1} {2}.xlsx",
                       "Planilla 1-",
                       pFecha.Month.ToString("00"),
                       pFecha.Year.ToString("0000"));

                string sRutaExcel = await GetNombreYRutaExcel(sArchivo, 9);

                using (SLDocument oDocument = new SLDocument())
                {
                    // Header-row style for the Transacciones sheet, applied cell by cell in the
                    // loop near the end.
                    SLStyle style = oDocument.CreateStyle();

                    style.SetFont("Calibri", 11);
                    style.SetFontBold(true);
                    style.Fill.SetPattern(PatternValues.Solid, Color.FromArgb(184, 204, 228), Color.Black);
                    style.SetTopBorder(BorderStyleValues.Medium, Color.Black);
                    style.SetBottomBorder(BorderStyleValues.Medium, Color.Black);
                    style.SetLeftBorder(BorderStyleValues.Medium, Color.Black);
                    style.SetRightBorder(BorderStyleValues.Medium, Color.Black);
                    style.SetHorizontalAlignment(HorizontalAlignmentValues.Center);
                    style.SetVerticalAlignment(VerticalAlignmentValues.Center);

                    // Base style for the A1:Z255 area of Totales; the solid white fill covers the
                    // gridlines there.
                    SLStyle styleFondoBlanco = oDocument.CreateStyle();

                    styleFondoBlanco.SetFont("Arial", 10);
                    styleFondoBlanco.Fill.SetPattern(PatternValues.Solid, Color.White, Color.Black);

                    // Yellow, bold, bordered currency style for the three result cells D16, D22
                    // and D28.
                    SLStyle styleCentroAmarilloNegrita = oDocument.CreateStyle();

                    styleCentroAmarilloNegrita.SetFont("Arial", 10);
                    styleCentroAmarilloNegrita.SetFontBold(true);
                    styleCentroAmarilloNegrita.SetTopBorder(BorderStyleValues.Medium, System.Drawing.Color.Black);
                    styleCentroAmarilloNegrita.SetBottomBorder(BorderStyleValues.Medium, System.Drawing.Color.Black);
                    styleCentroAmarilloNegrita.SetLeftBorder(BorderStyleValues.Medium, System.Drawing.Color.Black);
                    styleCentroAmarilloNegrita.SetRightBorder(BorderStyleValues.Medium, System.Drawing.Color.Black);
                    styleCentroAmarilloNegrita.Fill.SetPattern(PatternValues.Solid, Color.FromArgb(240, 240, 0), Color.Black);
                    styleCentroAmarilloNegrita.SetVerticalAlignment(VerticalAlignmentValues.Center);
                    styleCentroAmarilloNegrita.FormatCode = "\"$\" #,##0.00;[Red]\"-$\" #,##0.00";

                    SLStyle styleBordeMedio = oDocument.CreateStyle();

                    styleBordeMedio.SetFont("Arial", 10);
                    styleBordeMedio.SetTopBorder(BorderStyleValues.Medium, System.Drawing.Color.Black);
                    styleBordeMedio.SetBottomBorder(BorderStyleValues.Medium, System.Drawing.Color.Black);
                    styleBordeMedio.SetLeftBorder(BorderStyleValues.Medium, System.Drawing.Color.Black);
                    styleBordeMedio.SetRightBorder(BorderStyleValues.Medium, System.Drawing.Color.Black);
                    styleBordeMedio.Fill.SetPattern(PatternValues.Solid, Color.White, Color.Black);

                    SLStyle styleBordeFino = oDocument.CreateStyle();

                    styleBordeFino.SetTopBorder(BorderStyleValues.Thin, System.Drawing.Color.Black);
                    styleBordeFino.SetBottomBorder(BorderStyleValues.Thin, System.Drawing.Color.Black);
                    styleBordeFino.SetLeftBorder(BorderStyleValues.Thin, System.Drawing.Color.Black);
                    styleBordeFino.SetRightBorder(BorderStyleValues.Thin, System.Drawing.Color.Black);
                    styleBordeFino.Fill.SetPattern(PatternValues.Solid, Color.White, Color.Black);

                    // Each of these four styles draws a medium border on a single edge. They are
                    // applied to the outer edges of the boxed blocks after the thin-border fill.
                    SLStyle styleBordeIzq = oDocument.CreateStyle();

                    styleBordeIzq.SetLeftBorder(BorderStyleValues.Medium, System.Drawing.Color.Black);

                    SLStyle styleBordeDer = oDocument.CreateStyle();

                    styleBordeDer.SetRightBorder(BorderStyleValues.Medium, System.Drawing.Color.Black);

                    SLStyle styleBordeSup = oDocument.CreateStyle();

                    styleBordeSup.SetTopBorder(BorderStyleValues.Medium, System.Drawing.Color.Black);

                    SLStyle styleBordeInf = oDocument.CreateStyle();

                    styleBordeInf.SetBottomBorder(BorderStyleValues.Medium, System.Drawing.Color.Black);

                    // Blue bold Arial 10 for the ministry and period lines in B9 and B10.
                    SLStyle styleBold = oDocument.CreateStyle();

                    styleBold.SetFont("Arial", 10);
                    styleBold.SetFontBold(true);
                    styleBold.SetFontColor(System.Drawing.Color.FromArgb(0, 0, 255));

                    SLStyle styleBoldItalic = oDocument.CreateStyle();

                    styleBoldItalic.SetFontBold(true);
                    styleBoldItalic.SetFontItalic(true);
                    styleBoldItalic.SetFontUnderline(UnderlineValues.Single);

                    SLStyle styleFormatoMoneda = oDocument.CreateStyle();

                    styleFormatoMoneda.SetFontBold(true);
                    styleFormatoMoneda.FormatCode = "\"$\" #,##0.00;[Red]\"-$\" #,##0.00";

                    SLStyle styleAlineadoDerecha = oDocument.CreateStyle();
                    styleAlineadoDerecha.SetFontBold(true);
                    styleAlineadoDerecha.SetHorizontalAlignment(HorizontalAlignmentValues.Right);

                    // Puts a dotted line above the "Firma" label in D37 as the place to sign.
                    SLStyle styleFirma = oDocument.CreateStyle();

                    styleFirma.SetHorizontalAlignment(HorizontalAlignmentValues.Center);
                    styleFirma.SetTopBorder(BorderStyleValues.Dotted, System.Drawing.Color.Black);

                    SLStyle styleImporte = oDocument.CreateStyle();

                    styleImporte.FormatCode = "\"$\" #,##0.00;[Red]\"-$\" #,##0.00";

                    SLStyle styleCentrado = oDocument.CreateStyle();

                    styleCentrado.SetHorizontalAlignment(HorizontalAlignmentValues.Center);

                    oDocument.RenameWorksheet(SLDocument.DefaultFirstSheetName, "Totales");

                    // Layout uses fixed addresses: labels in column B, amounts in column D, and
                    // order numbers in column C next to their labels.
                    oDocument.SetCellValue("B4", "TARJETA ALIMENTARIA");
                    oDocument.SetCellValue("B5", "PROVINCIA DEL CHACO");

                    oDocument.SetCellValue("B9", "MINISTERIO DE DESARROLLO SOCIAL DE LA PROVINCIA DEL CHACO");
                    oDocument.SetCellValue("B10", "Rendición Período: " + oTitulos.Fecha1);
                    oDocument.SetCellValue("B11", "Saldo Inicial (Disponible no utiliz mes anterior)");
                    oDocument.SetCellValue("D11", oTitulos.Monto1);

                    oDocument.SetCellValue("B13", "Orden de acreditacion (" + oTitulos.Fecha2 + ") Nro");
                    oDocument.SetCellValue("C13", oTitulos.Cantidad1);
                    oDocument.SetCellValue("D13", oTitulos.Monto2);

                    oDocument.SetCellValue("B16", "MONTO TOTAL DE CARGAS SOLICITADAS");
                    oDocument.SetCellValue("D16", oTitulos.Monto3);

                    oDocument.SetCellValue("B18", "Control Créditos");
                    oDocument.SetCellValue("D18", oTitulos.Monto4);

                    oDocument.SetCellValue("B20", "TRANSACCIONES REALIZADAS EN COMERCIOS");
                    oDocument.SetCellValue("D20", oTitulos.Monto5);

                    oDocument.SetCellValue("B21", "IMPORTE NO UTILIZADO");
                    oDocument.SetCellValue("D21", oTitulos.Monto6);

                    // D22 and D28 hold Monto7 and Monto9 with no label in column B; they get the
                    // yellow result style below.
                    oDocument.SetCellValue("D22", oTitulos.Monto7);

                    oDocument.SetCellValue("B25", "Ordenes de Credito generadas por consumos no realizados");
                    oDocument.SetCellValue("D25", "IMPORTE");

                    oDocument.SetCellValue("B26", "Orden de Crédito (" + oTitulos.Fecha3 + ") Nro");
                    oDocument.SetCellValue("C26", oTitulos.Cantidad2);
                    oDocument.SetCellValue("D26", oTitulos.Monto8);

                    oDocument.SetCellValue("D28", oTitulos.Monto9);

                    oDocument.SetCellValue("B30", "Control Débitos");
                    oDocument.SetCellValue("D30", oTitulos.Monto10);

                    oDocument.SetCellValue("B31", "Control");
                    oDocument.SetCellValue("D31", oTitulos.Monto11);

                    oDocument.SetCellValue("D37", "Firma");

                    // Column C keeps the default width.
                    oDocument.SetColumnWidth(1, 5);
                    oDocument.SetColumnWidth(2, 45);
                    oDocument.SetColumnWidth(4, 20);

                    // The order of these calls matters. The white base over A1:Z255 goes first,
                    // then the block borders, highlights, edge borders and number formats, each
                    // applied to its range after the ones above it.
                    oDocument.SetCellStyle("A1", "Z255", styleFondoBlanco);
                    oDocument.SetCellStyle("B13", "D16", styleBordeMedio);
                    oDocument.SetCellStyle("B25", "D27", styleBordeFino);
                    oDocument.SetCellStyle("B13", "D15", styleBordeFino);
                    oDocument.SetCellStyle("B20", "D21", styleBordeFino);
                    oDocument.SetCellStyle(16, 4, styleCentroAmarilloNegrita);
                    oDocument.SetCellStyle(22, 4, styleCentroAmarilloNegrita);
                    oDocument.SetCellStyle(28, 4, styleCentroAmarilloNegrita);
                    oDocument.SetCellStyle("B13", "B16", styleBordeIzq);
                    oDocument.SetCellStyle("B20", "B21", styleBordeIzq);
                    oDocument.SetCellStyle("B25", "B27", styleBordeIzq);
                    oDocument.SetCellStyle("D13", "D16", styleBordeDer);
                    oDocument.SetCellStyle("D25", "D27", styleBordeDer);
                    oDocument.SetCellStyle("D20", "D21", styleBordeDer);
                    oDocument.SetCellStyle("B13", "D13", styleBordeSup);
                    oDocument.SetCellStyle("B20", "D20", styleBordeSup);
                    oDocument.SetCellStyle("B25", "D25", styleBordeSup);
                    oDocument.SetCellStyle("B15", "D15", styleBordeInf);
                    oDocument.SetCellStyle("B21", "D21", styleBordeInf);
                    oDocument.SetCellStyle("B27", "D27", styleBordeInf);
                    oDocument.SetCellStyle("B4", "B5", styleAlineadoDerecha);
                    oDocument.SetCellStyle("B9", "B10", styleBold);
                    oDocument.SetCellStyle("B18", "B18", styleBoldItalic);
                    oDocument.SetCellStyle("B30", "B30", styleBoldItalic);
                    oDocument.SetCellStyle("D18", "D18", styleFormatoMoneda);
                    oDocument.SetCellStyle("D30", "D30", styleFormatoMoneda);
                    oDocument.SetCellStyle("D37", "D37", styleFirma);
                    oDocument.SetCellStyle("D11", "D11", styleImporte);
                    oDocument.SetCellStyle("D13", "D15", styleImporte);
                    oDocument.SetCellStyle("D20", "D21", styleImporte);
                    oDocument.SetCellStyle("D26", "D27", styleImporte);
                    oDocument.SetCellStyle("D31", "D31", styleImporte);
                    oDocument.SetCellStyle("D25", "D25", styleCentrado);

                    // Label cells are merged across B:C only in rows where column C holds no order
                    // number. Rows 13 and 26 stay unmerged because C13 and C26 hold Cantidad1 and
                    // Cantidad2.
                    oDocument.MergeWorksheetCells("B16", "C16");
                    oDocument.MergeWorksheetCells("B20", "C20");
                    oDocument.MergeWorksheetCells("B21", "C21");
                    oDocument.MergeWorksheetCells("B26", "C26");
                    oDocument.MergeWorksheetCells("B27", "C27");

                    // The image paths are relative, so they resolve against the process's current
                    // directory, and the Images folder must be reachable from there when the batch
                    // runs.
                    SLPicture pic = new SLPicture(@"Images\excel_rendicion_totales_re_3.jpg");
                    SLPicture pic2 = new SLPicture(@"Images\excel_rendicion_totales_re_2.jpg");
                    // Both pictures share the same row anchor, with the second a quarter column to
                    // the right of the first.
                    pic.SetPosition(2, 1);
                    pic2.SetPosition(2, 1.25);
                    oDocument.InsertPicture(pic);
                    oDocument.InsertPicture(pic2);

                    // SpreadsheetLight makes a newly added worksheet the current one, so the
                    // import and formatting below go to Transacciones while Totales keeps its
                    // content.
                    oDocument.AddWorksheet("Transacciones");

                    // Column names go to row 1 and the data from row 2.
                    oDocument.ImportDataTable(1, 1, oDataTable, true);
                    oDocument.AutoFitColumn(1, oDataTable.Columns.Count);
                    oDocument.SetRowHeight(1, 1, 30);

                    // Header cells are styled only across the DataTable's columns, so the style
                    // stops at the last one.
                    for (int i = 1; i <= oDataTable.Columns.Count; i++)
                    {
                        oDocument.SetCellStyle(1, i, style);
                    }

                    // Only row 1 stays fixed, keeping the column names visible while scrolling the
                    // transactions.
                    oDocument.FreezePanes(1, 0);
                    oDocument.SaveAs(sRutaExcel);
                }

                oResultadoEjecucion.CodigoRetorno = 0;
                oResultadoEjecucion.CodigoStatus = 1;
                oResultadoEjecucion.Mensaje = "";

            }
            catch (Exception ex)
            {
                oResultadoEjecucion.CodigoRetorno = 1;
                oResultadoEjecucion.CodigoStatus = 0;
                oResultadoEjecucion.Mensaje = ex.Message;
                _logger.LogError(ex, "Error: {0}", ex.Message);
            }

            return oResultadoEjecucion;
        }

        /// <summary>
        /// Builds the daily inventory workbook for administrator code 3 from the detail list for
        /// pFecha. Each record's Orden decides how its row is drawn. 1 and 3 are detail rows, and
        /// 2, 4 and 5 are subtotal rows with only an amount. Orden 2 also opens a second section,
        /// and 5 is labelled "Total General". rowNum moves down one row per record, plus two extra
        /// rows after an Orden 2.
        /// </summary>
        public async Task<ResultadoEjecucion> InventarioContablePasivoVisaExcel(DateTime pFecha)
        {
            ResultadoEjecucion oResultadoEjecucion = new ResultadoEjecucion();

            _logger.LogTrace("InventarioContablePasivoVisaExcel(DateTime pFecha={0})) ", pFecha);

            try
            {
                List<InventarioContablePasivoVisa> lstDetalles = await _dao.GetInventarioContablePasivoVisa(pFecha);

                // The heading date is the business day returned by GetDiaHabil(-2), not pFecha. It
                // is printed day-month-year with two-digit day and month.
                DateTime oDiaHabil = await _dao.GetDiaHabil(-2);

                string sDiaHabil = string.Format("{0}-{1}-{2}",
                       oDiaHabil.Day.ToString("00"),
                       oDiaHabil.Month.ToString("00"),
                       oDiaHabil.Year.ToString("0000"));

                // The name starts with pFecha as yyyyMMdd followed by
                // "_InventarioPasivoContableVisa.xlsx", so each day gets its own file.
                string sArchivo = string.Format("{0}{1}{2}{3}.xlsx",
                       pFecha.Year.ToString("0000"),
                       pFecha.Month.ToString("00"),
                       pFecha.Day.ToString("00"),
                       "_InventarioPasivoContableVisa");

                string sRutaExcel = await GetNombreYRutaExcel(sArchivo, 3);

                // Prints integers with no thousands separator, so codes such as 502 appear exactly
                // as stored.
                string sFormatoNumero = "###0";
                // Accounting format in four sections: positives with $ and two decimals, negatives
                // in parentheses, zero as a dash, and text passed through. The padding lines up
                // the symbols.
                string sFormatoNumeroColumna3 = "_($* #,##0.00_);_($* (#,##0.00);_($* \" - \" ?? _);_(@_)";

                using (SLDocument oDocument = new SLDocument())
                {
                    oDocument.SetCellValue(1, 1, "INVENTARIO A FECHA " + sDiaHabil);
                    oDocument.SetCellValue(2, 1, "RESULTADO Código Conciliación 502");
                    oDocument.SetCellValue(3, 1, "Cód. Conciliación");
                    oDocument.SetCellValue(3, 2, "Código Evento");
                    oDocument.SetCellValue(3, 3, "Importe");

                    // The header style covers A1:C3. Rows 1 and 2 are then merged across three
                    // columns, while row 3 keeps three separate column heads.
                    oDocument.SetCellStyle("A1", "C3", GetEstiloCabecera(oDocument));

                    oDocument.MergeWorksheetCells("A1", "C1");
                    oDocument.MergeWorksheetCells("A2", "C2");                    

                    // Records start right under the three heading rows.
                    int rowNum = 4;
                    foreach (InventarioContablePasivoVisa oDetalle in lstDetalles)
                    {
                        // Orden values outside 1 to 5 match none of the branches, yet rowNum still
                        // advances, so such a record leaves an empty row.
                        if (oDetalle.Orden == 1 || oDetalle.Orden == 3)
                        { 
                            oDocument.SetCellValue(rowNum, 1, oDetalle.CodConciliacion);
                            oDocument.SetCellValue(rowNum, 2, oDetalle.CodEvevi);
                            oDocument.SetCellValue(rowNum, 3, oDetalle.Importe);
                            // The two code columns are bordered, centered plain integers; the
                            // amount is bordered and uses the accounting format.
                            oDocument.SetCellStyle(rowNum, 1, CeldasNumericas(oDocument, true, false, false, true, sFormatoNumero));
                            oDocument.SetCellStyle(rowNum, 2, CeldasNumericas(oDocument, true, false, false, true, sFormatoNumero));
                            oDocument.SetCellStyle(rowNum, 3, CeldasNumericas(oDocument, true, false, false, false, sFormatoNumeroColumna3));
                        }                        

                        // Subtotal rows show a bold, bordered amount in column C, while A and B
                        // take the header style and are merged into one cell.
                        if (oDetalle.Orden == 2 || oDetalle.Orden == 4 || oDetalle.Orden == 5) 
                        {
                            oDocument.SetCellValue(rowNum, 3, oDetalle.Importe);
                            oDocument.SetCellStyle(rowNum, 3, CeldasNumericas(oDocument, true, false, true, false, sFormatoNumeroColumna3));
                            oDocument.SetCellStyle(rowNum, 1, rowNum, 2, GetEstiloCabecera(oDocument));
                            oDocument.MergeWorksheetCells(rowNum, 1, rowNum, 2);
                        }

                        // After the Orden 2 subtotal, the second section's heading and column
                        // heads take the next two rows. With Orden 1 at row 4 and Orden 2 at row
                        // 5, the heading lands on row 6, the column heads on row 7 and the next
                        // record on row 8.
                        if (oDetalle.Orden == 2)
                        {
                            rowNum++;
                            oDocument.SetCellValue(rowNum, 1, "RESULTADOS Códigos Conciliación Diferentes a 502");
                            rowNum++;
                            oDocument.SetCellValue(rowNum, 1, "Cód. Conciliación");
                            oDocument.SetCellValue(rowNum, 2, "Código Evento");
                            oDocument.SetCellValue(rowNum, 3, "Importe");

                            // Both new rows get the header style, but only the heading row is
                            // merged across A:C.
                            oDocument.SetCellStyle(rowNum - 1, 1, rowNum, 3, GetEstiloCabecera(oDocument));

                            oDocument.MergeWorksheetCells(rowNum - 1, 1, rowNum - 1, 3);
                        }


                        // Orden 5 also went through the 2/4/5 branch, so this label lands in the
                        // merged A:B cell, with a right-aligned style applied after the header
                        // style.
                        if (oDetalle.Orden == 5)
                        {
                            oDocument.SetCellValue(rowNum, 1, "Total General");

                            SLStyle styleAlineadoDerecha = oDocument.CreateStyle();
                            styleAlineadoDerecha.SetHorizontalAlignment(HorizontalAlignmentValues.Right);
                            oDocument.SetCellStyle(rowNum, 1, styleAlineadoDerecha);
                        }

                        rowNum++;
                    } 
                    
                    oDocument.RenameWorksheet(SLDocument.DefaultFirstSheetName, "Inventario");
                    
                    oDocument.SetColumnWidth(1, 30);
                    oDocument.SetColumnWidth(2, 19);
                    oDocument.SetColumnWidth(3, 19);

                    oDocument.SaveAs(sRutaExcel);
                }

                oResultadoEjecucion.CodigoRetorno = 0;
                oResultadoEjecucion.CodigoStatus = 1;
                oResultadoEjecucion.Mensaje = "";
            }
            catch (Exception ex)
            {
                oResultadoEjecucion.CodigoRetorno = 1;
                oResultadoEjecucion.CodigoStatus = 0;
                oResultadoEjecucion.Mensaje = ex.Message;
                _logger.LogError(ex, "Error: {0}", ex.Message);
            }

            return oResultadoEjecucion;
        }

        /// <summary>
        /// Writes one workbook per rechargeable product type returned for pAdministradora, each
        /// through GeneraExcel. Each workbook gets the product type's own file name and a sheet
        /// name chosen by administrator code. GeneraExcel catches its own errors, so a file that
        /// fails does not stop the loop; only an exception raised here does.
        /// </summary>
        public async Task<ResultadoEjecucion> TarjetasRecargablesExcel(DateTime pFecha, int pAdministradora)
        {
            ResultadoEjecucion oResultadoEjecucion = new ResultadoEjecucion();
            string sNombreHoja = "";
            try
            {
                    // Codes other than 3, 9 and 8 leave sNombreHoja empty, and that empty name is
                    // passed on to GeneraExcel.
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

                    // Each row supplies cod_orisol, the origin code passed to the transactions
                    // query, and nom_arch_ext_informe, the part of the file name after the date.
                    DataTable oDataTableTiposProducto = await _dao.GetTiposProductoRecargable(pAdministradora);                    

                    // With no product-type rows the loop never runs and the newly created result
                    // is returned untouched.
                    foreach (DataRow oTDataRow in oDataTableTiposProducto.Rows)
                    {
                        string nCodigoOrigenSolicitud = oTDataRow["cod_orisol"].ToString();
                        string sNombreArchivo = oTDataRow["nom_arch_ext_informe"].ToString();


                        // No extension is added here, so any extension comes from
                        // nom_arch_ext_informe itself.
                        string sArchivo = string.Format("{0}{1}{2}{3}",
                               pFecha.Year.ToString("0000"),
                               pFecha.Month.ToString("00"),
                               pFecha.Day.ToString("00"),
                               sNombreArchivo);

                        string sRutaExcel = await GetNombreYRutaExcel(sArchivo, pAdministradora);

                        // Convert.ToInt32 throws FormatException for a non-numeric or empty
                        // cod_orisol, including a DBNull that ToString turns into "". That
                        // exception leaves the loop and skips the remaining product types.
                        DataTable oDataTable = await _dao.GetTarjetasRecargables(pFecha, pAdministradora, Convert.ToInt32(nCodigoOrigenSolicitud));

                        // The same empty list goes in as both the numeric and the date columns, so
                        // GeneraExcel applies neither format.
                        List<int> lstColumnasNumericas = new List<int>();
                        // Un archivo que no se pudo escribir deja el error aunque los siguientes se escriban.
                        ResultadoEjecucion oResultadoArchivo = GeneraExcel(oDataTable, sRutaExcel, sNombreHoja, lstColumnasNumericas, lstColumnasNumericas);
                        if (oResultadoEjecucion.CodigoRetorno == 0)
                        {
                            oResultadoEjecucion = oResultadoArchivo;
                        }
                    }
            }
            catch (Exception ex)
            {
                oResultadoEjecucion.CodigoRetorno = 1;
                oResultadoEjecucion.CodigoStatus = 0;
                oResultadoEjecucion.Mensaje = ex.Message;
                _logger.LogError(ex, "Error: {0}", ex.Message);
            }

            return oResultadoEjecucion;
        }

        /// <summary>
        /// Joins the DAO's output folder for pAdministradora with pNombreArchivo using
        /// Path.Combine. A rooted pNombreArchivo replaces the folder entirely, and a null folder or
        /// name makes Path.Combine throw ArgumentNullException.
        /// </summary>
        public async Task<string> GetNombreYRutaExcel(string pNombreArchivo, int pAdministradora)
        {
            string sNombreyRutaExcel = "";
            // The folder lookup runs outside the try, but the catch only rethrows anyway, so in
            // both cases the exception reaches the calling report method's catch block.
            string sRutaExcel = await _dao.GetRutaSalida(pAdministradora);

            try
            {
                sNombreyRutaExcel = Path.Combine(sRutaExcel, pNombreArchivo);

            }
            catch (Exception)
            {

                throw;
            }
            
            return sNombreyRutaExcel;
        }
    }
}
