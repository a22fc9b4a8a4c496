/*
 * Validates the command line, builds a host holding the configuration and every service, resolves
 * the step dispatcher and prints its summary line. The exit code is 0 when Execute returns, and 1
 * for too few arguments or any exception that escapes. CrearHost changes the working directory
 * before creating the builder, so configuration is looked up next to the executable.
 */
using System.Globalization;
using Com.Zalronex.Veldafen.BatchDesatendido.Repositories;
using Com.Zalronex.Veldafen.BatchDesatendido.Services.API;
using Com.Zalronex.Veldafen.BatchDesatendido.Services.DependencyFactory;
using Com.Zalronex.Veldafen.BatchDesatendido.Services.Excel;
using Com.Zalronex.Veldafen.BatchDesatendido.Services.HttpInvoke;
using Com.Zalronex.Veldafen.BatchDesatendido.Services.Procedimientos;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Com.Zalronex.Veldafen.BatchDesatendido
{
    /// <summary>
    /// Inicio del batch: lo ejecuta el planificador una vez por paso
    /// </summary>
    public class Program
    {
        public static async Task<int> Main(string[] args)
        {
            // Arguments are user, date, step code and an optional avance. With fewer than three,
            // the host is never built.
            if (args.Length < 3)
            {
                Console.WriteLine("Uso: Com.Zalronex.Veldafen.BatchDesatendido <usuario> <fecha yyyy-MM-dd> <codigopaso> [avance]");
                return 1;
            }
            try
            {
                using IHost host = CrearHost();
                // Only the yyyy-MM-dd layout is accepted. Anything else throws FormatException,
                // which the catch below turns into exit code 1, after the host was already built.
                DateTime fecha = DateTime.ParseExact(args[1], "yyyy-MM-dd", CultureInfo.InvariantCulture);
                IBusiness business = host.Services.GetRequiredService<IBusiness>();
                Console.WriteLine(await business.Execute(args[0], fecha, args[2], args.Length > 3 ? args[3] : ""));
                return 0;
            }
            catch (Exception e)
            {
                // Only the message is printed. Errors that a service catches itself arrive inside
                // the summary line instead, with exit code 0.
                Console.WriteLine(e.Message);
                return 1;
            }
        }

        /// <summary>
        /// Host con la configuracion (appsettings.json y variables de entorno) y todos los servicios del batch
        /// </summary>
        public static IHost CrearHost()
        {
            // Las rutas relativas (appsettings.json, Images) son las de la carpeta del programa.
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            HostApplicationBuilder builder = Host.CreateApplicationBuilder();
            builder.Services.AddSingleton<IDAO, DAO>();
            builder.Services.AddSingleton<IExcel, ExcelTALTATIX>();
            // There are two IExcel registrations. Resolving IExcel alone yields the last one,
            // ExcelFSA, while IEnumerable<IExcel> yields both in this order.
            builder.Services.AddSingleton<IExcel, ExcelFSA>();
            builder.Services.AddSingleton<IBankServiceFactory, BankServiceFactory>();
            builder.Services.Configure<ApiSettings>(builder.Configuration.GetSection("ApiSettings"));
            // A typed client: HttpInvoke is registered as transient and receives an HttpClient
            // from the factory each time it is created.
            builder.Services.AddHttpClient<IHttpInvoke, HttpInvoke>();
            builder.Services.AddSingleton<IConsumoAPI, ConsumoAPI>();
            builder.Services.AddSingleton<IProcedimientos, Procedimientos>();
            builder.Services.AddSingleton<IBusiness, Business>();
            return builder.Build();
        }
    }
}
