/*
 * One localidad row of the report. Monto4 is Monto2 minus Monto3, as computed in the query, and
 * Cantidad is the summed count.
 */
namespace Com.Zalronex.Veldafen.BatchDesatendido.Repositories.Model
{
    public class RendicionNacionCabalDetalle
    {
        public string Localidad { get; set; } = "";
        public decimal Monto1 { get; set; }
        public decimal Monto2 { get; set; }
        public decimal Monto3 { get; set; }
        public decimal Monto4 { get; set; }
        public int Cantidad { get; set; }
    }
}
