/*
 * Carries out the steps that need only the database or the file system. Each step wraps its work
 * in a try/catch, so a failure is logged and returned as a ResultadoEjecucion carrying the
 * exception message instead of reaching Business. CodigoStatus 1 means no pending files, a row
 * inserted or the folders emptied. The failure code is 1 in two methods and -1 in CobranzasCORE.
 */
using Com.Zalronex.Veldafen.BatchDesatendido.Repositories.Model;
using Microsoft.Extensions.Logging;

namespace Com.Zalronex.Veldafen.BatchDesatendido.Services.Procedimientos
{
    /// <summary>
    /// Procedimientos de la base de datos y de las carpetas de salida
    /// </summary>
    public class Procedimientos : IProcedimientos
    {
        private readonly ILogger<Procedimientos> _logger;
        private readonly IDAO _dao;

        public Procedimientos(ILogger<Procedimientos> logger, IDAO dao)
        {
            _logger = logger;
            _dao = dao;
        }

        public async Task<ResultadoEjecucion> ArchivosNoProcesados(DateTime pFecha)
        {
            ResultadoEjecucion oResultadoEjecucion = new ResultadoEjecucion();
            try
            {
                List<string> lstArchivos = await _dao.GetArchivosNoProcesados(pFecha);
                // Status 1 means no file is pending, and the message stays empty. Otherwise the
                // status is 0 and the message lists the names; for example, a.txt and b.txt give
                // "a.txt, b.txt".
                oResultadoEjecucion.CodigoStatus = lstArchivos.Count == 0 ? 1 : 0;
                oResultadoEjecucion.Mensaje = string.Join(", ", lstArchivos);
            }
            catch (Exception e)
            {
                oResultadoEjecucion.CodigoRetorno = 1;
                oResultadoEjecucion.CodigoStatus = 0;
                oResultadoEjecucion.Mensaje = e.Message;
                _logger.LogError(e, "Error: {0}. pFecha: {1}", e.Message, pFecha);
            }
            return oResultadoEjecucion;
        }

        public async Task<ResultadoEjecucion> CobranzasCORE(DateTime pFecha, string pUsuario)
        {
            ResultadoEjecucion oResultadoEjecucion = new ResultadoEjecucion();
            try
            {
                // The DAO's result replaces the initial one. CodigoRetorno 1 (row inserted) also
                // sets status 1, while zero rows leave both at 0 with an empty message.
                oResultadoEjecucion = await _dao.SetCobranzasCOREAPI(pFecha, pUsuario);
                if (oResultadoEjecucion.CodigoRetorno == 1)
                {
                    oResultadoEjecucion.CodigoStatus = 1;
                }
            }
            catch (Exception e)
            {
                // The object here is still the initial one, since the await threw before
                // assigning.
                oResultadoEjecucion.CodigoRetorno = -1;
                oResultadoEjecucion.CodigoStatus = 0;
                oResultadoEjecucion.Mensaje = e.Message;
                _logger.LogError(e, "Error: {0}. pFecha: {1}", e.Message, pFecha);
            }
            return oResultadoEjecucion;
        }

        public async Task<ResultadoEjecucion> VaciaCarpetas()
        {
            ResultadoEjecucion oResultadoEjecucion = new ResultadoEjecucion();
            try
            {
                int nArchivos = 0;
                // Paths that do not exist are skipped without error. Only files directly inside
                // each folder are deleted; subfolders stay.
                foreach (string sRuta in (await _dao.GetRutasSalida()).Where(Directory.Exists))
                {
                    foreach (string sArchivo in Directory.GetFiles(sRuta))
                    {
                        File.Delete(sArchivo);
                        nArchivos++;
                    }
                }
                // Status is 1 even when nothing was deleted. For example, folders with 3 and 0
                // files give "Archivos eliminados: 3".
                oResultadoEjecucion.CodigoStatus = 1;
                oResultadoEjecucion.Mensaje = $"Archivos eliminados: {nArchivos}";
            }
            catch (Exception e)
            {
                // A failure midway keeps the deletions already made. The count is lost, because
                // the message becomes the exception's.
                oResultadoEjecucion.CodigoRetorno = 1;
                oResultadoEjecucion.CodigoStatus = 0;
                oResultadoEjecucion.Mensaje = e.Message;
                _logger.LogError(e, "Error: {0}", e.Message);
            }
            return oResultadoEjecucion;
        }
    }
}
