using Com.Zalronex.Veldafen.BatchDesatendido.Services.Excel;

namespace Com.Zalronex.Veldafen.BatchDesatendido.Services.DependencyFactory
{
    /// <summary>
    /// Clase Factory para obtener la instancia del servicio IExcel segun el key
    /// </summary>
    public class BankServiceFactory : IBankServiceFactory
    {
        private readonly IEnumerable<IExcel> _bankServices;
        /// <summary>
        /// Constructor Principal
        /// </summary>
        /// <param name="bankServices"></param>
        public BankServiceFactory(IEnumerable<IExcel> bankServices)
        {
            _bankServices = bankServices;
        }
        /// <summary>
        /// Obtiene el servicios a ser utilizado en ejecucion
        /// </summary>
        /// <param name="keyBank"></param>
        /// <returns></returns>
        /// <exception cref="InvalidOperationException"></exception>
        public IExcel GetInstance(string keyBank)
        {
            // An empty key falls back to TALTATIX. A null or unrecognized key reaches default and
            // throws InvalidOperationException.
            switch (keyBank)
            {
                case "TALTATIX":
                    return GetService(typeof(ExcelTALTATIX));
                case "FSA":
                    return GetService(typeof(ExcelFSA));
                case "":
                    return GetService(typeof(ExcelTALTATIX));
                default:
                    throw new InvalidOperationException();
            }
        }
        /// <summary>
        /// Obitene la instancia del type deseado
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public IExcel GetService(Type type)
        {
            // Matches only the exact runtime type, so subclasses are not found. Returns null when
            // no such service is registered, and the first match when several are.
            return _bankServices.FirstOrDefault(x => x.GetType() == type);
        }
    }
}
