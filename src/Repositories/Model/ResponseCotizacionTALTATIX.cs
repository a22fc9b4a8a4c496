/*
 * Buy and sell rates for one day and currency pair, written to cotizacion_taltatix together with
 * the calling user.
 */
namespace Com.Zalronex.Veldafen.BatchDesatendido.Repositories.Model
{
    public class ResponseCotizacionTALTATIX
    {
        public DateTime Fecha { get; set; }
        public string MonedaOrigen { get; set; } = "";
        public string MonedaDestino { get; set; } = "";
        public decimal Compra { get; set; }
        public decimal Venta { get; set; }
    }
}
