/*
 * One row of the liability inventory. Orden 1 to 5 tells detail rows from subtotals, and subtotals
 * carry 0 codes.
 */
namespace Com.Zalronex.Veldafen.BatchDesatendido.Repositories.Model
{
    public class InventarioContablePasivoVisa
    {
        public int Orden { get; set; }
        public int CodConciliacion { get; set; }
        public int CodEvevi { get; set; }
        public decimal Importe { get; set; }
    }
}
