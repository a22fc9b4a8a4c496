/*
 * Exchange rate for one day and currency pair. The DAO stores only its date part, together with
 * the calling user.
 */
namespace Com.Zalronex.Veldafen.BatchDesatendido.Repositories.Model
{
    public class ResponseCotizacionBCRA
    {
        public DateTime Fecha { get; set; }
        public string MonedaOrigen { get; set; } = "";
        public string MonedaDestino { get; set; } = "";
        public decimal Cotizacion { get; set; }
    }
}
