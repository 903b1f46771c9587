/*
 * Catches unhandled controller exceptions and replaces the result with the translator's output.
 * All of them are logged through one shared logger, with no cause.
 */
using log4net;
using Microsoft.AspNetCore.Mvc.Filters;

namespace Dratavo.DorriRo.Service.LocationManager.Api
{
    public class ExceptionFilter : IExceptionFilter
    {

        #region - Constants -

        private static readonly ILog _logger = LogManager.GetLogger(typeof(ExceptionFilter));

        #endregion

        #region - Public Methods -

        public void OnException(ExceptionContext context)
        {
            // Marking the exception handled stops it from propagating further, so the assigned
            // Result is sent instead.
            context.ExceptionHandled = true;
            context.Result = ControllerExceptionsTranslator.TranslateToResult(context.Exception, _logger);
        }

        #endregion
    }
}
