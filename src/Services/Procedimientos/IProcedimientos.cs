using Com.Zalronex.Veldafen.BatchDesatendido.Repositories.Model;
namespace Com.Zalronex.Veldafen.BatchDesatendido.Services.Procedimientos
{
    /// <summary>
    /// Clase que llama a los procedimientos almacenados
    /// </summary>
    public interface IProcedimientos
    {
        /// <summary>
        /// Each call reports its outcome through a ResultadoEjecucion rather than a bare value.
        /// </summary>
        Task<ResultadoEjecucion> ArchivosNoProcesados(DateTime pFecha);
        Task<ResultadoEjecucion> CobranzasCORE(DateTime pFecha, string pUsuario);
        Task<ResultadoEjecucion> VaciaCarpetas();
    }
}
