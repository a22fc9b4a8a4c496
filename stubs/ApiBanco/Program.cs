// Stand-in for the bank's API server, which can't be had here: a small console on HttpListener.
//   ApiBanco <prefix> <usuario:clave> <cotizaciones.csv>
// The prefix (http://127.0.0.1:5080/api/) ends in '/', and the paths end in the resource names of appsettings.json:
// cuentasorden, cobros, cotizacionbcra, cotizaciontaltatix. It answers 401 unless the Basic credentials match, 400 when
// a date is missing or unparsable (or fechaDesde > fechaHasta), the quotes from the CSV (a header line, then
// fecha,monedaOrigen,monedaDestino,cotizacion,compra,venta) and 404 when it has no row; cobros and cuentasorden answer 200;
// any exception answers 500 with its message.
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.Json;

string credenciales = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(args[1]));
string csv = args[2];

using HttpListener listener = new HttpListener();
listener.Prefixes.Add(args[0]);
listener.Start();
Console.WriteLine($"ApiBanco escuchando en {args[0]}");
while (true)
{
    HttpListenerContext contexto = await listener.GetContextAsync();
    (int estado, string cuerpo) = Responder(contexto.Request);
    contexto.Response.StatusCode = estado;
    await contexto.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(cuerpo));
    contexto.Response.Close();
}

(int, string) Responder(HttpListenerRequest request)
{
    try
    {
        if (request.Headers["Authorization"] != credenciales)
        {
            return (401, "Credenciales invalidas");
        }
        string recurso = request.Url!.Segments.Last();
        switch (recurso)
        {
            case "cuentasorden":
                DateTime? desde = Fecha(request.QueryString["fechaDesde"]), hasta = Fecha(request.QueryString["fechaHasta"]);
                return desde == null || hasta == null || desde > hasta ? (400, "Rango de fechas invalido") : (200, "");
            case "cobros":
                return Fecha(request.QueryString["fecha"]) == null ? (400, "Fecha invalida") : (200, "");
            case "cotizacionbcra":
            case "cotizaciontaltatix":
                DateTime? fecha = Fecha(request.QueryString["fecha"]);
                if (fecha == null)
                {
                    return (400, "Fecha invalida");
                }
                string[]? fila = File.ReadLines(csv).Skip(1).Select(l => l.Split(',')).FirstOrDefault(c =>
                    Fecha(c[0]) == fecha && c[1] == request.QueryString["monedaOrigen"] && c[2] == request.QueryString["monedaDestino"]);
                if (fila == null)
                {
                    return (404, "No hay cotizacion para la fecha");
                }
                object cotizacion = recurso == "cotizacionbcra"
                    ? new { Fecha = fecha, MonedaOrigen = fila[1], MonedaDestino = fila[2], Cotizacion = decimal.Parse(fila[3], CultureInfo.InvariantCulture) }
                    : new { Fecha = fecha, MonedaOrigen = fila[1], MonedaDestino = fila[2], Compra = decimal.Parse(fila[4], CultureInfo.InvariantCulture), Venta = decimal.Parse(fila[5], CultureInfo.InvariantCulture) };
                return (200, JsonSerializer.Serialize(cotizacion));
            default:
                return (404, "Recurso desconocido");
        }
    }
    catch (Exception e)
    {
        return (500, e.Message);
    }
}

static DateTime? Fecha(string? valor)
{
    return DateTime.TryParseExact(valor, "yyyy-M-d", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime fecha) ? fecha : null;
}
