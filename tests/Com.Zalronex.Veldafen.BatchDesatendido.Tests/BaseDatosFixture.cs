using Com.Zalronex.Veldafen.BatchDesatendido;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Npgsql;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Com.Zalronex.Veldafen.BatchDesatendido.Tests
{
    /// <summary>
    /// Base de datos de pruebas hecha con db/schema.sql, con las carpetas de salida en una carpeta temporal;
    /// el host del programa apunta a ella por la variable de entorno de la cadena de conexion.
    /// </summary>
    public class BaseDatosFixture : IDisposable
    {
        private const string BasePruebas = "batchdesatendido_pruebas";

        public BaseDatosFixture()
        {
            string raiz = AppContext.BaseDirectory;
            // Walks up to the folder holding db/schema.sql; if none exists, the root gives null
            // and Path.Combine throws.
            while (!File.Exists(Path.Combine(raiz, "db", "schema.sql")))
            {
                raiz = Path.GetDirectoryName(raiz)!;
            }
            string conexion = Configuracion.GetConnectionString("BatchDesatendido")!;
            using (NpgsqlConnection oConexion = new NpgsqlConnection(conexion))
            {
                oConexion.Open();
                // The test database is recreated on every run; FORCE ends sessions still attached
                // so the drop does not fail because of them.
                new NpgsqlCommand($"DROP DATABASE IF EXISTS {BasePruebas} WITH (FORCE)", oConexion).ExecuteNonQuery();
                new NpgsqlCommand($"CREATE DATABASE {BasePruebas}", oConexion).ExecuteNonQuery();
            }
            Conexion = new NpgsqlConnectionStringBuilder(conexion) { Database = BasePruebas }.ConnectionString;
            // Set before any host is built so Program.CrearHost uses the test database; "__"
            // stands for ':' in environment variable names.
            Environment.SetEnvironmentVariable("ConnectionStrings__BatchDesatendido", Conexion);

            Carpeta = Directory.CreateTempSubdirectory("batchdesatendido").FullName;
            Ejecutar(File.ReadAllText(Path.Combine(raiz, "db", "schema.sql")));
            // Each administradora writes under Carpeta/<administradora>, e.g. Carpeta/9, which is
            // where the tests read reports.
            Ejecutar($"UPDATE ruta_salida SET ruta = '{Carpeta}/' || administradora");
        }

        /// <summary>
        /// El appsettings.json del programa, copiado junto a las pruebas
        /// </summary>
        public static IConfiguration Configuracion { get; } =
            new ConfigurationBuilder().SetBasePath(AppContext.BaseDirectory).AddJsonFile("appsettings.json").Build();

        public string Conexion { get; }

        public string Carpeta { get; }

        public void Ejecutar(string pSql)
        {
            Consultar(pSql);
        }

        public object? Consultar(string pSql)
        {
            using NpgsqlConnection oConexion = new NpgsqlConnection(Conexion);
            oConexion.Open();
            return new NpgsqlCommand(pSql, oConexion).ExecuteScalar();
        }

        /// <summary>
        /// Ejecuta un paso como lo hace Program: el host del programa, IBusiness y el banco de la configuracion.
        /// </summary>
        public async Task<string> Paso(string pCodigoPaso, DateTime pFecha, string pBanco = "TALTATIX")
        {
            // Stays set after the call, so each call sets it again.
            Environment.SetEnvironmentVariable("Banco", pBanco);
            using IHost host = Program.CrearHost();
            return await host.Services.GetRequiredService<IBusiness>().Execute("prueba", pFecha, pCodigoPaso, "1");
        }

        public void Dispose()
        {
            // The database is kept; the next run drops it.
            Directory.Delete(Carpeta, true);
        }
    }

    [CollectionDefinition("BaseDatos")]
    public class BaseDatosCollection : ICollectionFixture<BaseDatosFixture>
    {
    }
}
