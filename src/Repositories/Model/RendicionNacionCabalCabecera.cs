/*
 * Report heading: three month texts taken from the date, plus the average credit amount.
 */
namespace Com.Zalronex.Veldafen.BatchDesatendido.Repositories.Model
{
    public class RendicionNacionCabalCabecera
    {
        public string FechaNumero1 { get; set; } = "";
        public string FechaNumero2 { get; set; } = "";
        public string FechaNumero3 { get; set; } = "";
        public decimal Monto { get; set; }
    }
}
