/*
 * Numeric HTTP status and raw body text of one call made by HttpInvoke.
 */
namespace Com.Zalronex.Veldafen.BatchDesatendido.Services.HttpInvoke
{
    public class ResponseGeneric
    {
        public int Estado { get; set; }
        public string BodyResponse { get; set; } = "";
    }
}
