/*
 * Binds the ApiSettings configuration section: the base address, one resource name per bank
 * service, and a Token whose Key holds the user:password pair used for Basic credentials.
 */
namespace Com.Zalronex.Veldafen.BatchDesatendido.Services.API
{
    /// <summary>
    /// Configuracion de la API del banco (seccion ApiSettings)
    /// </summary>
    public class ApiSettings
    {
        public string Base { get; set; } = "";
        public string CuentasOrden { get; set; } = "";
        public string Cobros { get; set; } = "";
        public string CotizacionBCRA { get; set; } = "";
        public string CotizacionTALTATIX { get; set; } = "";
        public Token Token { get; set; } = new Token();
    }

    public class Token
    {
        public string Key { get; set; } = "";
    }
}
