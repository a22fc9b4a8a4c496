/*
 * Runs the database-procedure steps and the folder cleanup step through BaseDatosFixture.Paso,
 * then checks the returned status line and the rows or files left behind.
 */
namespace Com.Zalronex.Veldafen.BatchDesatendido.Tests
{
    [Collection("BaseDatos")]
    public class ProcedimientosTests
    {
        private readonly BaseDatosFixture _bd;

        public ProcedimientosTests(BaseDatosFixture bd)
        {
            _bd = bd;
        }

        [Fact]
        public async Task ArchivosNoProcesados_NombraLosDelDiaSinProcesar()
        {
            // Only the unprocessed files of 2026-11-10 are listed, in name order and
            // comma-separated, with CodigoStatus 0. A date with none gives status 1 and an empty
            // message.
            _bd.Ejecutar("INSERT INTO archivo_recibido VALUES ('2026-11-10', 'visa_b.txt', false), ('2026-11-10', 'cabal_a.txt', false), " +
                "('2026-11-10', 'tuya.txt', true), ('2026-11-11', 'otro_dia.txt', false)");

            Assert.EndsWith("CodigoStatus: 0 Mensaje: cabal_a.txt, visa_b.txt", await _bd.Paso("ArchivosNoProcesados", new DateTime(2026, 11, 10)));
            Assert.EndsWith("CodigoStatus: 1 Mensaje: ", await _bd.Paso("ArchivosNoProcesados", new DateTime(2026, 11, 12)));
        }

        [Fact]
        public async Task CobranzasCORE_GuardaLaCobranza()
        {
            Assert.Contains("CodigoStatus: 1", await _bd.Paso("CobranzasCORE", new DateTime(2026, 11, 13)));
            Assert.Equal(1L, _bd.Consultar("SELECT COUNT(*) FROM cobranza_core WHERE fecha = '2026-11-13' AND usuario = 'prueba'"));
        }

        [Fact]
        public async Task VaciaCarpetas_BorraLosArchivosDeCadaCarpetaDeSalidaYLasDeja()
        {
            string[] carpetas = { "0", "3", "8", "9" };
            foreach (string sCarpeta in carpetas)
            {
                Directory.CreateDirectory(Path.Combine(_bd.Carpeta, sCarpeta));
            }
            File.WriteAllText(Path.Combine(_bd.Carpeta, "0", "informe.xlsx"), "");
            File.WriteAllText(Path.Combine(_bd.Carpeta, "9", "informe.xlsx"), "");
            // Counted after the two writes, so files that earlier tests left in the shared folder,
            // such as Excel reports, are part of the expected total.
            int nArchivos = carpetas.Sum(c => Directory.GetFiles(Path.Combine(_bd.Carpeta, c)).Length);

            Assert.EndsWith($"CodigoStatus: 1 Mensaje: Archivos eliminados: {nArchivos}", await _bd.Paso("VaciaCarpetas", new DateTime(2026, 11, 14)));
            // The folders must still exist, since Directory.GetFiles throws on a missing one.
            Assert.All(carpetas, c => Assert.Empty(Directory.GetFiles(Path.Combine(_bd.Carpeta, c))));
        }
    }
}
