namespace Com.Zalronex.Veldafen.BatchDesatendido
{
    /// <summary>
    /// Interfaz para los procesos de las tareas programadas
    /// </summary>
    public interface IBusiness
    {
        /// <summary>
        /// Entry point that each scheduled-task process implements; it returns its result as text.
        /// </summary>
        Task<string> Execute(string usuario, DateTime fecha, string codigopaso, string avance);
    }
}
