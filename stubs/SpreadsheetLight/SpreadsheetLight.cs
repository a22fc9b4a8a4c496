// Stand-in for the SpreadsheetLight library, which NuGet does not serve here. It holds only the members that
// ExcelTALTATIX and ExcelFSA call, each handing on to ClosedXML, which writes the real .xlsx. The values of
// DocumentFormat.OpenXml.Spreadsheet (PatternValues, BorderStyleValues, ...) map to ClosedXML's by name.
using System.Data;
using ClosedXML.Excel;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Spreadsheet;
using SpreadsheetLight.Drawing;

namespace SpreadsheetLight
{
    public enum SLAlignmentReadingOrderValues { ContextDependent, LeftToRight, RightToLeft }

    public class SLDocument : IDisposable
    {
        public const string DefaultFirstSheetName = "Sheet1";

        private readonly XLWorkbook _libro = new XLWorkbook();
        private IXLWorksheet _hoja;

        public SLDocument()
        {
            _hoja = _libro.AddWorksheet(DefaultFirstSheetName);
        }

        public SLStyle CreateStyle() => new SLStyle();

        /// <summary>
        /// Returns nothing and throws when no sheet has the current name, whereas SpreadsheetLight
        /// returns a bool that is false when the rename fails.
        /// </summary>
        public void RenameWorksheet(string pNombreActual, string pNombreNuevo) => _libro.Worksheet(pNombreActual).Name = pNombreNuevo;

        public void AddWorksheet(string pNombre) => _hoja = _libro.AddWorksheet(pNombre);

        /// <summary>
        /// Returns nothing, unlike SpreadsheetLight, whose SetCellValue returns a bool telling
        /// whether the value was set.
        /// </summary>
        public void SetCellValue(int pFila, int pColumna, XLCellValue pValor) => _hoja.Cell(pFila, pColumna).Value = pValor;

        public void SetCellValue(string pCelda, XLCellValue pValor) => _hoja.Cell(pCelda).Value = pValor;

        public void SetCellStyle(int pFila, int pColumna, SLStyle pEstilo) => pEstilo.Aplicar(_hoja.Cell(pFila, pColumna).Style);

        public void SetCellStyle(string pDesde, string pHasta, SLStyle pEstilo) => pEstilo.Aplicar(_hoja.Range(pDesde, pHasta).Style);

        public void SetCellStyle(int pFilaDesde, int pColumnaDesde, int pFilaHasta, int pColumnaHasta, SLStyle pEstilo) =>
            pEstilo.Aplicar(_hoja.Range(pFilaDesde, pColumnaDesde, pFilaHasta, pColumnaHasta).Style);

        public void SetRowStyle(int pFila, SLStyle pEstilo) => pEstilo.Aplicar(_hoja.Row(pFila).Style);

        public void SetColumnStyle(int pColumna, SLStyle pEstilo) => pEstilo.Aplicar(_hoja.Column(pColumna).Style);

        public void MergeWorksheetCells(string pDesde, string pHasta) => _hoja.Range(pDesde, pHasta).Merge();

        public void MergeWorksheetCells(int pFilaDesde, int pColumnaDesde, int pFilaHasta, int pColumnaHasta) =>
            _hoja.Range(pFilaDesde, pColumnaDesde, pFilaHasta, pColumnaHasta).Merge();

        public void SetColumnWidth(int pColumna, double pAncho) => _hoja.Column(pColumna).Width = pAncho;

        public void SetRowHeight(int pFilaDesde, int pFilaHasta, double pAlto) => _hoja.Rows(pFilaDesde, pFilaHasta).Height = pAlto;

        public void AutoFitColumn(int pColumnaDesde, int pColumnaHasta) => _hoja.Columns(pColumnaDesde, pColumnaHasta).AdjustToContents();

        public void Filter(int pFilaDesde, int pColumnaDesde, int pFilaHasta, int pColumnaHasta) =>
            _hoja.Range(pFilaDesde, pColumnaDesde, pFilaHasta, pColumnaHasta).SetAutoFilter();

        public void FreezePanes(int pFilas, int pColumnas) => _hoja.SheetView.Freeze(pFilas, pColumnas);

        public void ImportDataTable(string pCelda, DataTable pDataTable, bool pEncabezado) =>
            ImportDataTable(_hoja.Cell(pCelda).Address.RowNumber, _hoja.Cell(pCelda).Address.ColumnNumber, pDataTable, pEncabezado);

        public void ImportDataTable(int pFila, int pColumna, DataTable pDataTable, bool pEncabezado)
        {
            if (pEncabezado)
            {
                for (int i = 0; i < pDataTable.Columns.Count; i++)
                {
                    _hoja.Cell(pFila, pColumna + i).Value = pDataTable.Columns[i].ColumnName;
                }
                pFila++;
            }
            _hoja.Cell(pFila, pColumna).InsertData(pDataTable);
        }

        public void InsertPicture(SLPicture pImagen)
        {
            // La posicion es fila y columna desde 0; la parte decimal es la fraccion de una celda (64 x 20 pixeles).
            _hoja.AddPicture(pImagen.Ruta).MoveTo(
                _hoja.Cell((int)pImagen.Arriba + 1, (int)pImagen.Izquierda + 1),
                (int)(pImagen.Izquierda % 1 * 64),
                (int)(pImagen.Arriba % 1 * 20));
        }

        public void SaveAs(string pRuta) => _libro.SaveAs(pRuta);

        public void Dispose() => _libro.Dispose();
    }

    public class SLStyle
    {
        private readonly List<Action<IXLStyle>> _cambios = new List<Action<IXLStyle>>();

        public SLStyle()
        {
            Alignment = new SLAlignment(_cambios);
            Fill = new SLFill(_cambios);
        }

        public SLAlignment Alignment { get; }

        public SLFill Fill { get; }

        /// <summary>
        /// Write-only in this stub; in SpreadsheetLight, FormatCode can also be read.
        /// </summary>
        public string FormatCode { set => _cambios.Add(s => s.NumberFormat.Format = value); }

        public void SetFont(string pNombre, double pTamanio) => _cambios.Add(s => s.Font.SetFontName(pNombre).Font.SetFontSize(pTamanio));

        public void SetFontBold(bool pNegrita) => _cambios.Add(s => s.Font.Bold = pNegrita);

        public void SetFontItalic(bool pItalica) => _cambios.Add(s => s.Font.Italic = pItalica);

        public void SetFontUnderline(UnderlineValues pSubrayado) => _cambios.Add(s => s.Font.Underline = Valor<XLFontUnderlineValues>(pSubrayado));

        public void SetFontColor(System.Drawing.Color pColor) => _cambios.Add(s => s.Font.FontColor = XLColor.FromColor(pColor));

        public void SetTopBorder(BorderStyleValues pBorde, System.Drawing.Color pColor) =>
            _cambios.Add(s => s.Border.SetTopBorder(Valor<XLBorderStyleValues>(pBorde)).Border.SetTopBorderColor(XLColor.FromColor(pColor)));

        public void SetBottomBorder(BorderStyleValues pBorde, System.Drawing.Color pColor) =>
            _cambios.Add(s => s.Border.SetBottomBorder(Valor<XLBorderStyleValues>(pBorde)).Border.SetBottomBorderColor(XLColor.FromColor(pColor)));

        public void SetLeftBorder(BorderStyleValues pBorde, System.Drawing.Color pColor) =>
            _cambios.Add(s => s.Border.SetLeftBorder(Valor<XLBorderStyleValues>(pBorde)).Border.SetLeftBorderColor(XLColor.FromColor(pColor)));

        public void SetRightBorder(BorderStyleValues pBorde, System.Drawing.Color pColor) =>
            _cambios.Add(s => s.Border.SetRightBorder(Valor<XLBorderStyleValues>(pBorde)).Border.SetRightBorderColor(XLColor.FromColor(pColor)));

        public void SetHorizontalAlignment(HorizontalAlignmentValues pAlineacion) =>
            _cambios.Add(s => s.Alignment.Horizontal = Valor<XLAlignmentHorizontalValues>(pAlineacion));

        public void SetVerticalAlignment(VerticalAlignmentValues pAlineacion) =>
            _cambios.Add(s => s.Alignment.Vertical = Valor<XLAlignmentVerticalValues>(pAlineacion));

        public void SetWrapText(bool pAjustar) => _cambios.Add(s => s.Alignment.WrapText = pAjustar);

        internal void Aplicar(IXLStyle pEstilo) => _cambios.ForEach(c => c(pEstilo));

        internal static T Valor<T>(IEnumValue pValor) where T : struct, Enum => Enum.Parse<T>(pValor.Value, true);
    }

    public class SLAlignment
    {
        private readonly List<Action<IXLStyle>> _cambios;

        internal SLAlignment(List<Action<IXLStyle>> pCambios)
        {
            _cambios = pCambios;
        }

        public bool JustifyLastLine { set => _cambios.Add(s => s.Alignment.JustifyLastLine = value); }

        public SLAlignmentReadingOrderValues ReadingOrder { set => _cambios.Add(s => s.Alignment.ReadingOrder = Enum.Parse<XLAlignmentReadingOrderValues>(value.ToString())); }

        public bool ShrinkToFit { set => _cambios.Add(s => s.Alignment.ShrinkToFit = value); }
    }

    public class SLFill
    {
        private readonly List<Action<IXLStyle>> _cambios;

        internal SLFill(List<Action<IXLStyle>> pCambios)
        {
            _cambios = pCambios;
        }

        public void SetPattern(PatternValues pPatron, System.Drawing.Color pColorFrente, System.Drawing.Color pColorFondo) =>
            _cambios.Add(s => s.Fill.SetBackgroundColor(XLColor.FromColor(pColorFrente))
                .Fill.SetPatternColor(XLColor.FromColor(pColorFondo))
                .Fill.SetPatternType(SLStyle.Valor<XLFillPatternValues>(pPatron)));
    }
}

namespace SpreadsheetLight.Drawing
{
    public class SLPicture
    {
        public SLPicture(string pRuta)
        {
            // Las rutas del proyecto separan las carpetas con '\'.
            Ruta = pRuta.Replace('\\', Path.DirectorySeparatorChar);
        }

        internal string Ruta { get; }

        internal double Arriba { get; private set; }

        internal double Izquierda { get; private set; }

        public void SetPosition(double pArriba, double pIzquierda)
        {
            Arriba = pArriba;
            Izquierda = pIzquierda;
        }
    }
}
