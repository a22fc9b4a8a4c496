/*
 * Header of the RendicionTotalCabal report, filled column by column from rendicion_total_cabal:
 * three text dates, eleven decimal amounts and two integer counts. Each property is read with a
 * direct cast, so a NULL column fails in the DAO.
 */
namespace Com.Zalronex.Veldafen.BatchDesatendido.Repositories.Model
{
    public class RendicionTotalCabalCabecera
    {
        public string Fecha1 { get; set; } = "";
        public string Fecha2 { get; set; } = "";
        public string Fecha3 { get; set; } = "";
        public decimal Monto1 { get; set; }
        public decimal Monto2 { get; set; }
        public decimal Monto3 { get; set; }
        public decimal Monto4 { get; set; }
        public decimal Monto5 { get; set; }
        public decimal Monto6 { get; set; }
        public decimal Monto7 { get; set; }
        public decimal Monto8 { get; set; }
        public decimal Monto9 { get; set; }
        public decimal Monto10 { get; set; }
        public decimal Monto11 { get; set; }
        public int Cantidad1 { get; set; }
        public int Cantidad2 { get; set; }
    }
}
