/*
 * Runs every database statement of the batch against PostgreSQL through one connection pool, using
 * two private helpers. Consultar loads a result into a DataTable, and Ejecutar reports whether a
 * statement changed any row. Readers either hand that DataTable on or map its rows into model
 * objects with direct casts. Each SQL column type must therefore unbox to the C# type it is cast
 * to: numeric to decimal, integer to int, timestamp to DateTime. Every date is bound through Fecha
 * as a plain calendar day, and the monthly reports widen it to the whole month with MesDeFecha.
 */
using System.Data;
using Com.Zalronex.Veldafen.BatchDesatendido.Repositories.Model;
using Microsoft.Extensions.Configuration;
using Npgsql;

namespace Com.Zalronex.Veldafen.BatchDesatendido.Repositories
{
    /// <summary>
    /// Acceso a la base de datos del batch (PostgreSQL), cadena de conexion ConnectionStrings:BatchDesatendido
    /// </summary>
    public class DAO : IDAO
    {
        private const string MesDeFecha = "date_trunc('month', fecha) = date_trunc('month', @fecha)";
        /// <summary>
        /// Built once per DAO. Each command created from it takes a pooled connection only for its
        /// own execution, so no transaction spans two calls.
        /// </summary>
        private readonly NpgsqlDataSource _dataSource;

        public DAO(IConfiguration configuration)
        {
            _dataSource = NpgsqlDataSource.Create(configuration.GetConnectionString("BatchDesatendido") ?? "");
        }

        public async Task<string> GetRutaSalida(int pAdministradora)
        {
            DataTable oDataTable = await Consultar("SELECT ruta FROM ruta_salida WHERE administradora = @administradora",
                new NpgsqlParameter("administradora", pAdministradora));
            // If there is no row for the administrator, this throws IndexOutOfRangeException, and
            // a NULL ruta fails the string cast. With several rows, whichever comes first wins,
            // since no order is set.
            return (string)oDataTable.Rows[0]["ruta"];
        }

        public Task<DataTable> GetRegistrosTasaCero()
        {
            // The date columns are cast to timestamp so they come back as DateTime.
            return Consultar("SELECT nro_prestamo, nro_cuenta, nro_documento, apellido_nombre, fecha_alta::timestamp AS fecha_alta, cantidad_cuotas, " +
                "cuotas_pagas, sucursal, importe, fecha_vencimiento::timestamp AS fecha_vencimiento FROM prestamo_tasa_cero ORDER BY nro_prestamo");
        }

        /// <summary>
        /// An aggregate without GROUP BY always returns one row, so Rows[0] exists even for an
        /// empty month. The three texts come from the parameter, not from the data. For Monto,
        /// monto_mes summing 1500 over a cantidad of 4 gives 375.00. A zero count becomes NULL
        /// through NULLIF and then 0 through COALESCE, instead of a division error.
        /// </summary>
        public async Task<RendicionNacionCabalCabecera> GetCabeceraRendicionNacionCabal(DateTime pFecha)
        {
            // Monto: valor de cada acreditacion (lo acreditado en el mes por prestaciones, sobre su cantidad).
            DataRow oFila = (await Consultar(
                "SELECT to_char(@fecha, 'MM-YYYY') AS fecha_numero1, to_char(@fecha, 'MM/YYYY') AS fecha_numero2, " +
                "to_char(@fecha, 'YYYYMM') AS fecha_numero3, COALESCE(round(SUM(monto_mes) / NULLIF(SUM(cantidad), 0), 2), 0) AS monto " +
                $"FROM rendicion_nacion_cabal WHERE {MesDeFecha}", Fecha(pFecha))).Rows[0];
            return new RendicionNacionCabalCabecera
            {
                FechaNumero1 = (string)oFila["fecha_numero1"],
                FechaNumero2 = (string)oFila["fecha_numero2"],
                FechaNumero3 = (string)oFila["fecha_numero3"],
                Monto = (decimal)oFila["monto"]
            };
        }

        /// <summary>
        /// Returns one row per localidad, ordered by it, or an empty list for a month with no rows;
        /// Monto4 is acreditado minus consumido. The ::integer cast lets the (int) unboxing work,
        /// since SUM returns a wider type than integer.
        /// </summary>
        public async Task<List<RendicionNacionCabalDetalle>> GetDetalleRendicionNacionCabal(DateTime pFecha)
        {
            DataTable oDataTable = await Consultar(
                "SELECT localidad, SUM(monto_mes) AS monto1, SUM(monto_acreditado) AS monto2, SUM(monto_consumido) AS monto3, " +
                "SUM(monto_acreditado) - SUM(monto_consumido) AS monto4, SUM(cantidad)::integer AS cantidad " +
                $"FROM rendicion_nacion_cabal WHERE {MesDeFecha} GROUP BY localidad ORDER BY localidad", Fecha(pFecha));
            return oDataTable.Rows.Cast<DataRow>().Select(oFila => new RendicionNacionCabalDetalle
            {
                Localidad = (string)oFila["localidad"],
                Monto1 = (decimal)oFila["monto1"],
                Monto2 = (decimal)oFila["monto2"],
                Monto3 = (decimal)oFila["monto3"],
                Monto4 = (decimal)oFila["monto4"],
                Cantidad = (int)oFila["cantidad"]
            }).ToList();
        }

        /// <summary>
        /// This query also always returns one row. Every column is wrapped in COALESCE, so a month
        /// with no rows gives a Total row of zeros. Example: acreditado 800 and consumido 300 give
        /// monto4 = 500.
        /// </summary>
        public async Task<RendicionNacionCabalTotal> GetTotalesRendicionNacionCabal(DateTime pFecha)
        {
            DataRow oFila = (await Consultar(
                "SELECT 'Total' AS leyenda, COALESCE(SUM(monto_mes), 0) AS monto1, COALESCE(SUM(monto_acreditado), 0) AS monto2, " +
                "COALESCE(SUM(monto_consumido), 0) AS monto3, COALESCE(SUM(monto_acreditado) - SUM(monto_consumido), 0) AS monto4, " +
                $"COALESCE(SUM(cantidad), 0)::integer AS cantidad FROM rendicion_nacion_cabal WHERE {MesDeFecha}", Fecha(pFecha))).Rows[0];
            return new RendicionNacionCabalTotal
            {
                Leyenda = (string)oFila["leyenda"],
                Monto1 = (decimal)oFila["monto1"],
                Monto2 = (decimal)oFila["monto2"],
                Monto3 = (decimal)oFila["monto3"],
                Monto4 = (decimal)oFila["monto4"],
                Cantidad = (int)oFila["cantidad"]
            };
        }

        /// <summary>
        /// Reads the month's row, whose periodo must equal the first day of the month. If no such
        /// row exists, this throws IndexOutOfRangeException, and a NULL in any mapped column fails
        /// its cast.
        /// </summary>
        public async Task<RendicionTotalCabalCabecera> GetCabeceraRendicionTotalCabal(DateTime pFecha, string pUsuario)
        {
            DataRow oFila = (await Consultar("SELECT * FROM rendicion_total_cabal WHERE periodo = date_trunc('month', @fecha)",
                Fecha(pFecha))).Rows[0];
            return new RendicionTotalCabalCabecera
            {
                Fecha1 = (string)oFila["fecha1"],
                Fecha2 = (string)oFila["fecha2"],
                Fecha3 = (string)oFila["fecha3"],
                Monto1 = (decimal)oFila["monto1"],
                Monto2 = (decimal)oFila["monto2"],
                Monto3 = (decimal)oFila["monto3"],
                Monto4 = (decimal)oFila["monto4"],
                Monto5 = (decimal)oFila["monto5"],
                Monto6 = (decimal)oFila["monto6"],
                Monto7 = (decimal)oFila["monto7"],
                Monto8 = (decimal)oFila["monto8"],
                Monto9 = (decimal)oFila["monto9"],
                Monto10 = (decimal)oFila["monto10"],
                Monto11 = (decimal)oFila["monto11"],
                Cantidad1 = (int)oFila["cantidad1"],
                Cantidad2 = (int)oFila["cantidad2"]
            };
        }

        /// <summary>
        /// Returns the month's card transactions, ordered by date and then by card number.
        /// </summary>
        public Task<DataTable> GetRendicionTotalCabal(DateTime pFecha, int pOpcion, string pUsuario)
        {
            return Consultar($"SELECT fecha::timestamp AS fecha, nro_tarjeta, comercio, importe FROM transaccion_cabal WHERE {MesDeFecha} ORDER BY fecha, nro_tarjeta",
                Fecha(pFecha));
        }

        public async Task<List<InventarioContablePasivoVisa>> GetInventarioContablePasivoVisa(DateTime pFecha)
        {
            // Orden 1: eventos del codigo 502, 2: su subtotal, 3: los demas codigos por evento, 4: su subtotal, 5: total general.
            DataTable oDataTable = await Consultar(
                "WITH m AS (SELECT cod_conciliacion, cod_evevi, importe, cod_conciliacion = 502 AS es502 FROM movimiento_pasivo_visa WHERE fecha = @fecha) " +
                "SELECT 1 AS orden, cod_conciliacion, cod_evevi, SUM(importe) AS importe FROM m WHERE es502 GROUP BY cod_conciliacion, cod_evevi " +
                "UNION ALL SELECT 2, 0, 0, COALESCE(SUM(importe), 0) FROM m WHERE es502 " +
                "UNION ALL SELECT 3, cod_conciliacion, cod_evevi, SUM(importe) FROM m WHERE NOT es502 GROUP BY cod_conciliacion, cod_evevi " +
                "UNION ALL SELECT 4, 0, 0, COALESCE(SUM(importe), 0) FROM m WHERE NOT es502 " +
                "UNION ALL SELECT 5, 0, 0, COALESCE(SUM(importe), 0) FROM m " +
                "ORDER BY orden, cod_conciliacion, cod_evevi", Fecha(pFecha));
            // The (int) casts need orden, cod_conciliacion and cod_evevi to arrive as integer, and
            // importe to arrive as numeric.
            return oDataTable.Rows.Cast<DataRow>().Select(oFila => new InventarioContablePasivoVisa
            {
                Orden = (int)oFila["orden"],
                CodConciliacion = (int)oFila["cod_conciliacion"],
                CodEvevi = (int)oFila["cod_evevi"],
                Importe = (decimal)oFila["importe"]
            }).ToList();
        }

        /// <summary>
        /// Walks from the server's current date one day at a time in the direction of pDias's sign.
        /// It counts only weekdays absent from feriado and stops on the day that brings the count
        /// to the absolute value of pDias. Example: pDias 1 on a Friday before a Monday holiday
        /// returns Tuesday, and pDias 0 returns today even on a weekend. Holiday matching works
        /// because DateTime equality ignores Kind and the cast dates carry no time. int.MinValue
        /// makes Math.Abs throw OverflowException.
        /// </summary>
        public async Task<DateTime> GetDiaHabil(int pDias)
        {
            HashSet<DateTime> feriados = (await Consultar("SELECT fecha::timestamp AS fecha FROM feriado")).Rows.Cast<DataRow>()
                .Select(oFila => (DateTime)oFila["fecha"]).ToHashSet();
            DateTime dia = DateTime.Today;
            for (int nHabiles = 0; nHabiles < Math.Abs(pDias);)
            {
                dia = dia.AddDays(Math.Sign(pDias));
                if (dia.DayOfWeek != DayOfWeek.Saturday && dia.DayOfWeek != DayOfWeek.Sunday && !feriados.Contains(dia))
                {
                    nHabiles++;
                }
            }
            return dia;
        }

        public Task<DataTable> GetTiposProductoRecargable(int pAdministradora)
        {
            return Consultar("SELECT cod_orisol, nom_arch_ext_informe FROM tipo_producto_recargable WHERE administradora = @administradora ORDER BY cod_orisol",
                new NpgsqlParameter("administradora", pAdministradora));
        }

        public Task<DataTable> GetTarjetasRecargables(DateTime pFecha, int pAdministradora, int pCodigoOrigenSolicitud)
        {
            return Consultar("SELECT nro_tarjeta, apellido_nombre, importe FROM tarjeta_recargable " +
                "WHERE fecha = @fecha AND administradora = @administradora AND cod_orisol = @cod_orisol ORDER BY nro_tarjeta",
                Fecha(pFecha), new NpgsqlParameter("administradora", pAdministradora), new NpgsqlParameter("cod_orisol", pCodigoOrigenSolicitud));
        }

        /// <summary>
        /// MAX over an empty table still returns one row holding NULL, which is reported as
        /// DateTime.MinValue.
        /// </summary>
        public async Task<DateTime> GetFechaCuentasOrden()
        {
            object oFecha = (await Consultar("SELECT MAX(fecha)::timestamp AS fecha FROM cuenta_orden")).Rows[0]["fecha"];
            return oFecha == DBNull.Value ? DateTime.MinValue : (DateTime)oFecha;
        }

        public async Task<Monedas> GetMonedaAdministradora()
        {
            // Only the first row is used, and no order is set; an empty table throws
            // IndexOutOfRangeException.
            DataRow oFila = (await Consultar("SELECT moneda_origen, moneda_destino FROM moneda_administradora")).Rows[0];
            return new Monedas { MonedaOrigen = (string)oFila["moneda_origen"], MonedaDestino = (string)oFila["moneda_destino"] };
        }

        public Task<ResultadoEjecucion> SetCotizacionBCRA(ResponseCotizacionBCRA pCotizacion, string pUsuario)
        {
            return Ejecutar("INSERT INTO cotizacion_bcra (fecha, moneda_origen, moneda_destino, cotizacion, usuario) " +
                "VALUES (@fecha, @moneda_origen, @moneda_destino, @cotizacion, @usuario)",
                Fecha(pCotizacion.Fecha), new NpgsqlParameter("moneda_origen", pCotizacion.MonedaOrigen),
                new NpgsqlParameter("moneda_destino", pCotizacion.MonedaDestino), new NpgsqlParameter("cotizacion", pCotizacion.Cotizacion),
                new NpgsqlParameter("usuario", pUsuario));
        }

        public Task<ResultadoEjecucion> SetCotizacionTALTATIX(ResponseCotizacionTALTATIX pCotizacion, string pUsuario)
        {
            return Ejecutar("INSERT INTO cotizacion_taltatix (fecha, moneda_origen, moneda_destino, compra, venta, usuario) " +
                "VALUES (@fecha, @moneda_origen, @moneda_destino, @compra, @venta, @usuario)",
                Fecha(pCotizacion.Fecha), new NpgsqlParameter("moneda_origen", pCotizacion.MonedaOrigen),
                new NpgsqlParameter("moneda_destino", pCotizacion.MonedaDestino), new NpgsqlParameter("compra", pCotizacion.Compra),
                new NpgsqlParameter("venta", pCotizacion.Venta), new NpgsqlParameter("usuario", pUsuario));
        }

        public Task<ResultadoEjecucion> SetCobranzasCOREAPI(DateTime pFecha, string pUsuario)
        {
            return Ejecutar("INSERT INTO cobranza_core (fecha, usuario) VALUES (@fecha, @usuario)",
                Fecha(pFecha), new NpgsqlParameter("usuario", pUsuario));
        }

        public async Task<List<string>> GetArchivosNoProcesados(DateTime pFecha)
        {
            // Matches the exact day, unlike the monthly queries. With no unprocessed file, the
            // result is an empty list.
            DataTable oDataTable = await Consultar("SELECT nombre FROM archivo_recibido WHERE fecha = @fecha AND NOT procesado ORDER BY nombre", Fecha(pFecha));
            return oDataTable.Rows.Cast<DataRow>().Select(oFila => (string)oFila["nombre"]).ToList();
        }

        public async Task<List<string>> GetRutasSalida()
        {
            // Returns every configured output path, ordered by administrator; VaciaCarpetas
            // empties each one that exists.
            DataTable oDataTable = await Consultar("SELECT ruta FROM ruta_salida ORDER BY administradora");
            return oDataTable.Rows.Cast<DataRow>().Select(oFila => (string)oFila["ruta"]).ToList();
        }

        private static NpgsqlParameter Fecha(DateTime pFecha)
        {
            // Binds a DateOnly, so only the calendar day reaches PostgreSQL and the time part is
            // dropped; a value of the 17th at 18:30 matches rows of the 17th. The name fecha is
            // what each @fecha in the SQL binds to.
            return new NpgsqlParameter("fecha", DateOnly.FromDateTime(pFecha));
        }

        /// <summary>
        /// The parameter list may be empty. DataTable.Load reads every row while the reader is
        /// open. The await using declarations then dispose the reader and then the command,
        /// releasing the connection before the table is returned.
        /// </summary>
        private async Task<DataTable> Consultar(string pSql, params NpgsqlParameter[] pParametros)
        {
            await using NpgsqlCommand oComando = _dataSource.CreateCommand(pSql);
            oComando.Parameters.AddRange(pParametros);
            await using NpgsqlDataReader oLector = await oComando.ExecuteReaderAsync();
            DataTable oDataTable = new DataTable();
            oDataTable.Load(oLector);
            return oDataTable;
        }

        private async Task<ResultadoEjecucion> Ejecutar(string pSql, params NpgsqlParameter[] pParametros)
        {
            await using NpgsqlCommand oComando = _dataSource.CreateCommand(pSql);
            oComando.Parameters.AddRange(pParametros);
            int nFilas = await oComando.ExecuteNonQueryAsync();
            // CodigoRetorno is 1 when at least one row changed and 0 otherwise; CodigoStatus and
            // Mensaje keep their defaults. A database error propagates as an exception, not as a
            // code.
            return new ResultadoEjecucion { CodigoRetorno = nFilas > 0 ? 1 : 0 };
        }
    }
}
