/*
 * Starts the ApiBanco server on a free loopback port with a two-row quote CSV, then runs the
 * API-consuming steps through BaseDatosFixture.Paso and checks the status line and the stored
 * rows. The server, database and environment variables are shared by every test in the class, so
 * tests that change the base address or the token key restore it in finally.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

namespace Com.Zalronex.Veldafen.BatchDesatendido.Tests
{
    /// <summary>
    /// stubs/ApiBanco en un puerto libre de 127.0.0.1 con un CSV de cotizaciones; el host del programa apunta a el
    /// </summary>
    public class ApiBancoFixture : IDisposable
    {
        private readonly Process _proceso;
        private readonly string _csv = Path.GetTempFileName();

        public ApiBancoFixture()
        {
            // The 2026-10-01 row is valid. The 2026-10-02 row has numbers that cannot be parsed,
            // so the server answers 500 for that date. 2026-10-03 has no row at all, which gives
            // 404.
            File.WriteAllLines(_csv, new[] { "fecha,monedaOrigen,monedaDestino,cotizacion,compra,venta",
                "2026-10-01,USD,ARS,1000.5,990.25,1010.75", "2026-10-02,USD,ARS,abc,x,y" });
            string sBase = BaseEnPuertoLibre();
            string sCredenciales = BaseDatosFixture.Configuracion["ApiSettings:Token:Key"]!;
            // ApiBanco takes three arguments in this order: the prefix, the user:password pair it
            // Base64-encodes into the Basic header it expects, and the CSV path.
            _proceso = Process.Start(new ProcessStartInfo("dotnet", $"ApiBanco.dll {sBase} {sCredenciales} {_csv}")
            {
                WorkingDirectory = AppContext.BaseDirectory,
                RedirectStandardOutput = true
            })!;
            // ApiBanco prints one line once its listener has started, so reading that line blocks
            // until the server can accept requests.
            _proceso.StandardOutput.ReadLine();
            // Hosts built later by Paso read this value as ApiSettings:Base.
            Environment.SetEnvironmentVariable("ApiSettings__Base", sBase);
        }

        /// <summary>
        /// Una direccion base de la API en un puerto de 127.0.0.1 donde nada escucha
        /// </summary>
        public static string BaseEnPuertoLibre()
        {
            // Port 0 lets the OS pick a free port. The listener is stopped at once, so nothing
            // answers at the returned address until something else binds it.
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            string sBase = $"http://127.0.0.1:{((IPEndPoint)libre.LocalEndpoint).Port}/api/";
            libre.Stop();
            return sBase;
        }

        public void Dispose()
        {
            _proceso.Kill();
            File.Delete(_csv);
        }
    }

    [Collection("BaseDatos")]
    public class ConsumoAPITests : IClassFixture<ApiBancoFixture>
    {
        private readonly BaseDatosFixture _bd;

        /// <summary>
        /// Asking for ApiBancoFixture makes xUnit start the server once for this class, before its
        /// first test.
        /// </summary>
        public ConsumoAPITests(BaseDatosFixture bd, ApiBancoFixture api)
        {
            _bd = bd;
        }

        [Fact]
        public async Task GetCotizacionBCRA_GuardaLaCotizacionConElUsuario()
        {
            Assert.Contains("CodigoStatus: 1", await _bd.Paso("GetCotizacionBCRA", new DateTime(2026, 10, 1)));
            Assert.Equal(1000.5m, _bd.Consultar("SELECT cotizacion FROM cotizacion_bcra WHERE fecha = '2026-10-01' AND moneda_origen = 'USD' AND usuario = 'prueba'"));
        }

        [Fact]
        public async Task GetCotizacionTALTATIX_GuardaCompraYVenta()
        {
            Assert.Contains("CodigoStatus: 1", await _bd.Paso("GetCotizacionTALTATIX", new DateTime(2026, 10, 1)));
            Assert.Equal("990.250000/1010.750000", _bd.Consultar("SELECT compra || '/' || venta FROM cotizacion_taltatix WHERE fecha = '2026-10-01' AND usuario = 'prueba'"));
        }

        [Fact]
        public async Task GetCobrosCOREAPI_GuardaLaCobranza()
        {
            Assert.Contains("CodigoStatus: 1", await _bd.Paso("GetCobrosCOREAPI", new DateTime(2026, 10, 5)));
            Assert.Equal(1L, _bd.Consultar("SELECT COUNT(*) FROM cobranza_core WHERE fecha = '2026-10-05' AND usuario = 'prueba'"));
        }

        [Fact]
        public async Task GetCuentasOrden_PideDesdeLaUltimaFechaCargada()
        {
            // With cuenta_orden empty, the step has no loaded date to start from. A row dated
            // 2026-10-20 then makes a run for 2026-10-05 end with the message ApiBanco gives when
            // fechaDesde is after fechaHasta. A run for 2026-10-25 succeeds.
            _bd.Ejecutar("DELETE FROM cuenta_orden");
            Assert.Contains("CodigoStatus: 1", await _bd.Paso("GetCuentasOrden", new DateTime(2026, 10, 5)));

            _bd.Ejecutar("INSERT INTO cuenta_orden VALUES ('2026-10-20', '9001', 10)");
            Assert.EndsWith("CodigoStatus: 0 Mensaje: Rango de fechas invalido", await _bd.Paso("GetCuentasOrden", new DateTime(2026, 10, 5)));
            Assert.Contains("CodigoStatus: 1", await _bd.Paso("GetCuentasOrden", new DateTime(2026, 10, 25)));
        }

        [Theory]
        [InlineData("GetCotizacionBCRA", 3, "Cotizacion BCRA para la fecha {0} - No hay cotizacion para la fecha")]
        [InlineData("GetCotizacionBCRA", 2, "Error al intentar obtener Cotizacion : The input string 'abc' was not in a correct format.")]
        [InlineData("GetCotizacionTALTATIX", 3, "Cotizacion TALTATIX para la fecha {0} - No hay cotizacion para la fecha")]
        [InlineData("GetCotizacionTALTATIX", 2, "Error al intentar obtener Cotizacion TALTATIX:The input string 'x' was not in a correct format.")]
        public async Task Cotizacion_SinCotizacionOErrorDelServidor_NoGuardaNada(string pPaso, int pDia, string pMensaje)
        {
            // For day 3 the CSV has no row, so the server answers 404. For day 2 the server's
            // decimal.Parse fails on 'abc' for BCRA, or on 'x' for TALTATIX's compra, and it
            // answers 500 with that text. In both cases neither quote table gets a row for the
            // day.
            DateTime fecha = new DateTime(2026, 10, pDia);
            Assert.EndsWith("CodigoStatus: 0 Mensaje: " + string.Format(pMensaje, fecha), await _bd.Paso(pPaso, fecha));
            Assert.Equal(0L, _bd.Consultar($"SELECT (SELECT COUNT(*) FROM cotizacion_bcra WHERE fecha = '2026-10-0{pDia}') + (SELECT COUNT(*) FROM cotizacion_taltatix WHERE fecha = '2026-10-0{pDia}')"));
        }

        [Fact]
        public async Task GetCotizacionTALTATIX_ApiSinRespuesta_DevuelveElError()
        {
            // Saved so the finally block can point later tests back at the running server.
            string sBase = Environment.GetEnvironmentVariable("ApiSettings__Base")!;
            Environment.SetEnvironmentVariable("ApiSettings__Base", ApiBancoFixture.BaseEnPuertoLibre());
            try
            {
                // Nothing listens on the port, so no HTTP status comes back. The step reports
                // CodigoRetorno -1 with whatever message the failure carries.
                Assert.Matches("CodigoRetorno: -1 CodigoStatus: 0 Mensaje: .+", await _bd.Paso("GetCotizacionTALTATIX", new DateTime(2026, 10, 1)));
            }
            finally
            {
                Environment.SetEnvironmentVariable("ApiSettings__Base", sBase);
            }
        }

        [Fact]
        public async Task CredencialesInvalidas_TerminaConCodigoStatus0()
        {
            // ApiBanco compares the whole Authorization header, so any other key gets 401.
            // GetCuentasOrden passes the server's text on, while GetCobrosCOREAPI reports its own
            // message.
            Environment.SetEnvironmentVariable("ApiSettings__Token__Key", "batchdesatendido:otra");
            try
            {
                Assert.EndsWith("CodigoStatus: 0 Mensaje: Credenciales invalidas", await _bd.Paso("GetCuentasOrden", new DateTime(2026, 10, 30)));
                Assert.EndsWith("CodigoStatus: 0 Mensaje: Error al intentar obtener Cobros desde el CORE", await _bd.Paso("GetCobrosCOREAPI", new DateTime(2026, 10, 30)));
            }
            finally
            {
                // Setting null removes the variable, so later hosts read the key from
                // appsettings.json again.
                Environment.SetEnvironmentVariable("ApiSettings__Token__Key", null);
            }
        }
    }
}
