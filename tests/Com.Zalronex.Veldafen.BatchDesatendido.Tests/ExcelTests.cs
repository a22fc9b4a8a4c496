/*
 * Runs each Excel-writing step through BaseDatosFixture.Paso on seeded rows, then reopens the
 * saved workbook with ClosedXML. Workbooks sit in the shared temp folder, in the subfolder named
 * by the administradora of each ruta_salida row. The tests check cells, sheet names, pictures and
 * frozen panes. Several steps run for both TALTATIX and FSA with identical expectations. The last
 * tests cover failures: an unknown bank leaves IBusiness unresolvable, and an unknown step or too
 * few arguments make Paso throw and Program.Main return 1.
 */
using ClosedXML.Excel;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Com.Zalronex.Veldafen.BatchDesatendido.Tests
{
    /// <summary>
    /// Los pasos que escriben un informe Excel, leidos de vuelta con ClosedXML
    /// </summary>
    [Collection("BaseDatos")]
    public class ExcelTests
    {
        private readonly BaseDatosFixture _bd;

        public ExcelTests(BaseDatosFixture bd)
        {
            _bd = bd;
        }

        [Fact]
        public async Task ExcelDesarrolloPrestamosTasaCero_EscribeLosPrestamosYElTotal()
        {
            // Row 1 of the sheet holds column names and the data starts in row 2. After the two
            // loans comes one blank row, then the total line in row 5. Dates come back as Excel
            // dates.
            _bd.Ejecutar("INSERT INTO prestamo_tasa_cero VALUES " +
                "(1, '0001', '20111222', 'PEREZ JUAN', '2026-01-15', 12, 3, 10, 120000.50, '2027-01-15'), " +
                "(2, '0002', '27333444', 'GOMEZ ANA', '2026-02-01', 6, 1, 20, 60000, '2026-08-01')");

            string sLinea = await _bd.Paso("ExcelDesarrolloPrestamosTasaCero", new DateTime(2026, 3, 5));

            Assert.Contains("CodigoStatus: 1", sLinea);
            using XLWorkbook libro = new XLWorkbook(Path.Combine(_bd.Carpeta, "0", "DesarrolloPrestamosTasaCero_20260305.xlsx"));
            IXLWorksheet hoja = libro.Worksheet("PréstamosTasaCero");
            Assert.Equal("apellido_nombre", hoja.Cell(1, 4).GetString());
            Assert.Equal("PEREZ JUAN", hoja.Cell(2, 4).GetString());
            Assert.Equal(new DateTime(2026, 1, 15), hoja.Cell(2, 5).GetDateTime());
            Assert.Equal(120000.50m, hoja.Cell(2, 9).GetValue<decimal>());
            Assert.Equal(new DateTime(2026, 8, 1), hoja.Cell(3, 10).GetDateTime());
            Assert.Equal("Total: 2 registros.", hoja.Cell(5, 1).GetString());
        }

        [Fact]
        public async Task RendicionNacionCabalExcel_SumaElMesPorLocalidadConSaldoYTotal()
        {
            // Only the April rows are summed, per locality in name order. Resistencia adds
            // 1000+500, 1200+500, 700+100 and 10+5; the May row is left out. The fifth column is
            // the second amount minus the third, e.g. 1700 - 800 = 900 for Resistencia and 0 for
            // Barranqueras. The Total row sums each column.
            _bd.Ejecutar("INSERT INTO rendicion_nacion_cabal VALUES " +
                "('2026-04-03', 'Resistencia', 1000, 1200, 700, 10), ('2026-04-20', 'Resistencia', 500, 500, 100, 5), " +
                "('2026-04-10', 'Barranqueras', 300, 300, 300, 3), ('2026-05-01', 'Resistencia', 9999, 9999, 1, 99)");

            string sLinea = await _bd.Paso("RendicionNacionCabalExcel", new DateTime(2026, 4, 30));

            Assert.Contains("CodigoStatus: 1", sLinea);
            using XLWorkbook libro = new XLWorkbook(Path.Combine(_bd.Carpeta, "9", "Rendición p Nación_04 2026.xlsx"));
            IXLWorksheet hoja = libro.Worksheet("04-2026");
            Assert.Equal(100m, hoja.Cell("F5").GetValue<decimal>());
            Assert.Equal(new object[] { "Barranqueras", 300m, 300m, 300m, 0m, 3m }, Fila(hoja, 6));
            Assert.Equal(new object[] { "Resistencia", 1500m, 1700m, 800m, 900m, 15m }, Fila(hoja, 7));
            Assert.Equal(new object[] { "Total", 1800m, 2000m, 1100m, 900m, 18m }, Fila(hoja, 8));
        }

        [Theory]
        [InlineData("TALTATIX")]
        [InlineData("FSA")]
        public async Task RendicionTotalCabalExcel_EscribeTotalesConImagenesYTransacciones(string pBanco)
        {
            // Each bank starts from empty tables holding one June totals row and two June
            // transactions, plus one July transaction that must not appear.
            _bd.Ejecutar("DELETE FROM rendicion_total_cabal; DELETE FROM transaccion_cabal; " +
                "INSERT INTO rendicion_total_cabal VALUES ('2026-06-01', 'Junio 2026', '05/06/2026', '28/06/2026', " +
                "100, 200, 300, 400, 500, 600, 700, 800, 900, 1000, 1100, 7, 8); " +
                "INSERT INTO transaccion_cabal VALUES ('2026-06-02', '6042000011112222', 'SUPERMERCADO', 150.25), " +
                "('2026-06-09', '6042000033334444', 'CARNICERIA', 80), ('2026-07-01', '6042000055556666', 'OTRO MES', 1)");

            string sLinea = await _bd.Paso("RendicionTotalCabalExcel", new DateTime(2026, 6, 30), pBanco);

            Assert.Contains("CodigoStatus: 1", sLinea);
            using XLWorkbook libro = new XLWorkbook(Path.Combine(_bd.Carpeta, "9", "Planilla 1-06 2026.xlsx"));
            IXLWorksheet totales = libro.Worksheet("Totales");
            // B13 puts the stored date text inside its label, C13 takes the count 7, and D31 holds
            // the eleventh amount, 1100.
            Assert.Equal("Rendición Período: Junio 2026", totales.Cell("B10").GetString());
            Assert.Equal("Orden de acreditacion (05/06/2026) Nro", totales.Cell("B13").GetString());
            Assert.Equal(7, totales.Cell("C13").GetValue<int>());
            Assert.Equal(1100m, totales.Cell("D31").GetValue<decimal>());
            Assert.Equal(2, totales.Pictures.Count);
            IXLWorksheet transacciones = libro.Worksheet("Transacciones");
            Assert.Equal("comercio", transacciones.Cell(1, 3).GetString());
            Assert.Equal("SUPERMERCADO", transacciones.Cell(2, 3).GetString());
            Assert.Equal(80m, transacciones.Cell(3, 4).GetValue<decimal>());
            // Row 4 stays empty because the July transaction falls outside the month of
            // 2026-06-30.
            Assert.True(transacciones.Cell(4, 1).IsEmpty());
            // Solo queda fija la fila de encabezados, ninguna columna.
            Assert.Equal((1, 0), (transacciones.SheetView.SplitRow, transacciones.SheetView.SplitColumn));
        }

        [Theory]
        [InlineData("TALTATIX")]
        [InlineData("FSA")]
        public async Task InventarioContablePasivoVisaExcel_Escribe502OtrosCodigosSubtotalesYTotal(string pBanco)
        {
            // On 2026-07-15 the two 502/10 rows merge into one line of 150, and 502/20 adds 30,
            // for a subtotal of 180 in C6. The other codes follow in ascending order, 600 then
            // 601, with a subtotal of 7 + 3 = 10 in C11. Total General is 180 + 10 = 190. The
            // 2026-07-16 row is outside the date and is left out.
            _bd.Ejecutar("DELETE FROM movimiento_pasivo_visa; INSERT INTO movimiento_pasivo_visa VALUES " +
                "('2026-07-15', 502, 10, 100), ('2026-07-15', 502, 10, 50), ('2026-07-15', 502, 20, 30), " +
                "('2026-07-15', 601, 1, 3), ('2026-07-15', 600, 5, 7), ('2026-07-16', 502, 10, 1000)");

            string sLinea = await _bd.Paso("InventarioContablePasivoVisaExcel", new DateTime(2026, 7, 15), pBanco);

            Assert.Contains("CodigoStatus: 1", sLinea);
            using XLWorkbook libro = new XLWorkbook(Path.Combine(_bd.Carpeta, "3", "20260715_InventarioPasivoContableVisa.xlsx"));
            IXLWorksheet hoja = libro.Worksheet("Inventario");
            Assert.Equal(new object[] { 502m, 10m, 150m }, Fila(hoja, 4, 3));
            Assert.Equal(new object[] { 502m, 20m, 30m }, Fila(hoja, 5, 3));
            Assert.Equal(180m, hoja.Cell("C6").GetValue<decimal>());
            Assert.Equal("RESULTADOS Códigos Conciliación Diferentes a 502", hoja.Cell("A7").GetString());
            Assert.Equal(new object[] { 600m, 5m, 7m }, Fila(hoja, 9, 3));
            Assert.Equal(new object[] { 601m, 1m, 3m }, Fila(hoja, 10, 3));
            Assert.Equal(10m, hoja.Cell("C11").GetValue<decimal>());
            Assert.Equal(new object[] { "Total General", "", 190m }, Fila(hoja, 12, 3));
        }

        [Fact]
        public async Task InventarioContablePasivoVisaExcel_TituloEsDosDiasHabilesAtrasSaltandoFinDeSemanaYFeriado()
        {
            // El lunes anterior a hoy es el ultimo dia habil (los dias hasta hoy son feriados); el viernes anterior tambien es feriado.
            DateTime lunes = DateTime.Today.AddDays(-1);
            // Walks back from yesterday to the nearest Monday strictly before today.
            while (lunes.DayOfWeek != DayOfWeek.Monday)
            {
                lunes = lunes.AddDays(-1);
            }
            // Every day after that Monday up to yesterday becomes a holiday, and so does the
            // Friday before it. Counting two business days back from today therefore lands on the
            // Monday and then, past the weekend and that Friday, on the Thursday before. For
            // example, if today is a Thursday, that week's Tuesday and Wednesday and the previous
            // Friday become holidays, and the title shows the previous week's Thursday.
            for (DateTime dia = lunes.AddDays(1); dia < DateTime.Today; dia = dia.AddDays(1))
            {
                // ON CONFLICT DO NOTHING skips a date already in feriado without an error.
                _bd.Ejecutar($"INSERT INTO feriado VALUES ('{dia:yyyy-MM-dd}') ON CONFLICT DO NOTHING");
            }
            _bd.Ejecutar($"INSERT INTO feriado VALUES ('{lunes.AddDays(-3):yyyy-MM-dd}') ON CONFLICT DO NOTHING");

            // The step date 2026-08-03 only names the file; the title date is worked out from
            // today's date.
            await _bd.Paso("InventarioContablePasivoVisaExcel", new DateTime(2026, 8, 3));

            using XLWorkbook libro = new XLWorkbook(Path.Combine(_bd.Carpeta, "3", "20260803_InventarioPasivoContableVisa.xlsx"));
            Assert.Equal($"INVENTARIO A FECHA {lunes.AddDays(-4):dd-MM-yyyy}", libro.Worksheet("Inventario").Cell("A1").GetString());
        }

        [Theory]
        [InlineData("TALTATIX")]
        [InlineData("FSA")]
        public async Task TarjetasRecargablesExcel_EscribeUnArchivoPorTipoDeProductoDeCadaAdministradora(string pBanco)
        {
            // tipo_producto_recargable maps an administradora and a product type to a file suffix.
            // Each file is named by the date plus that suffix, sits in its administradora's
            // folder, and holds the one card seeded for its pair on 2026-09-10.
            _bd.Ejecutar("DELETE FROM tipo_producto_recargable; DELETE FROM tarjeta_recargable; INSERT INTO tipo_producto_recargable VALUES (3, 1, '_VisaPrepaga.xlsx'), (3, 2, '_VisaRegalo.xlsx'), " +
                "(9, 1, '_Cabal.xlsx'), (8, 4, '_Tuya.xlsx'); INSERT INTO tarjeta_recargable VALUES " +
                "('2026-09-10', 3, 1, '4500000011112222', 'PEREZ JUAN', 1000), ('2026-09-10', 3, 2, '4500000033334444', 'GOMEZ ANA', 500), " +
                "('2026-09-10', 9, 1, '6042000011112222', 'DIAZ LUIS', 300), ('2026-09-10', 8, 4, '5000000011112222', 'RUIZ EVA', 200), " +
                "('2026-09-11', 3, 1, '4500000055556666', 'OTRO DIA', 1)");

            string sLinea = await _bd.Paso("TarjetasRecargablesExcel", new DateTime(2026, 9, 10), pBanco);

            Assert.Contains("CodigoStatus: 1", sLinea);
            (string, string, string)[] informes =
            {
                ("3/20260910_VisaPrepaga.xlsx", "TarjetasRecargablesVisa", "PEREZ JUAN"),
                ("3/20260910_VisaRegalo.xlsx", "TarjetasRecargablesVisa", "GOMEZ ANA"),
                ("9/20260910_Cabal.xlsx", "TarjetasRecargablesCabal", "DIAZ LUIS"),
                ("8/20260910_Tuya.xlsx", "TarjetasRecargablestuya", "RUIZ EVA")
            };
            foreach ((string sArchivo, string sHoja, string sNombre) in informes)
            {
                using XLWorkbook libro = new XLWorkbook(Path.Combine(_bd.Carpeta, sArchivo));
                // The sheet name depends on the administradora: Visa for 3, Cabal for 9 and
                // lowercase tuya for 8.
                IXLWorksheet hoja = libro.Worksheet(sHoja);
                Assert.Equal(sNombre, hoja.Cell("B2").GetString());
                Assert.Equal("Total: 1 registros.", hoja.Cell("A4").GetString());
            }

            // El primer archivo de Visa no se puede escribir (una carpeta ocupa su nombre): el paso termina con error
            // aunque el segundo se escriba.
            Directory.CreateDirectory(Path.Combine(_bd.Carpeta, "3", "20260911_VisaPrepaga.xlsx"));
            // On 2026-09-11 only a VisaPrepaga card exists, yet the VisaRegalo file is still
            // written. So a type with no cards still gets a file, and one failed file does not
            // stop the rest.
            Assert.Contains("CodigoRetorno: 1 CodigoStatus: 0", await _bd.Paso("TarjetasRecargablesExcel", new DateTime(2026, 9, 11), pBanco));
            Assert.True(File.Exists(Path.Combine(_bd.Carpeta, "3", "20260911_VisaRegalo.xlsx")));
        }

        [Fact]
        public void BancoDesconocido_NoCreaElProceso()
        {
            // Paso sets Banco again on every call, so leaving OTRO here does not carry over to
            // later steps.
            Environment.SetEnvironmentVariable("Banco", "OTRO");
            using IHost host = Program.CrearHost();

            Assert.Throws<InvalidOperationException>(() => host.Services.GetRequiredService<IBusiness>());
        }

        [Fact]
        public async Task PasoDesconocidoOFaltanArgumentos_TerminaConError()
        {
            // Program.Main takes the user, the date and the step code. It returns 1 both for a
            // step it does not know and when the step argument is missing.
            await Assert.ThrowsAsync<InvalidOperationException>(() => _bd.Paso("NoExiste", new DateTime(2026, 1, 1)));
            Assert.Equal(1, await Program.Main(new[] { "prueba", "2026-01-01", "NoExiste" }));
            Assert.Equal(1, await Program.Main(new[] { "prueba", "2026-01-01" }));
        }

        private static object[] Fila(IXLWorksheet pHoja, int pFila, int pColumnas = 6)
        {
            // Numbers come back as decimal so they compare equal to decimal literals; any other
            // cell, blank included, comes back as its text.
            return Enumerable.Range(1, pColumnas).Select(c => pHoja.Cell(pFila, c).Value)
                .Select(v => v.IsNumber ? (object)(decimal)v.GetNumber() : v.ToString()).ToArray();
        }
    }
}
