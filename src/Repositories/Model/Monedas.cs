/*
 * Source and target currency pair; both start empty.
 */
namespace Com.Zalronex.Veldafen.BatchDesatendido.Repositories.Model
{
    public class Monedas
    {
        public string MonedaOrigen { get; set; } = "";
        public string MonedaDestino { get; set; } = "";
    }
}
