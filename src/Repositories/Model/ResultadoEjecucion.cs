/*
 * Outcome of one step. The codes start at zero, and their meaning differs between services.
 */
namespace Com.Zalronex.Veldafen.BatchDesatendido.Repositories.Model
{
    public class ResultadoEjecucion
    {
        public int CodigoRetorno { get; set; }
        public int CodigoStatus { get; set; }
        public string Mensaje { get; set; } = "";
    }
}
