/*
 * Resolves the IExcel implementation that matches a given bank key.
 */
using Com.Zalronex.Veldafen.BatchDesatendido.Services.Excel;

namespace Com.Zalronex.Veldafen.BatchDesatendido.Services.DependencyFactory
{
    public interface IBankServiceFactory
    {
        IExcel GetInstance(string keyBank);
    }
}
