/*
 * Turns exceptions thrown by controller actions into HTTP results, with a status code, an
 * error-code body and a log entry. Each exception is matched against two type tables, and the most
 * specific matching entry wins, measured by base-class steps. BusinessLogicException carries its
 * own status and code, which override the tables. An HttpResponseException bypasses the tables and
 * is returned as-is. StatusCodeResult builds the same error body shape directly from a status
 * code, without an exception.
 */
using FluentValidation;
using log4net;
using log4net.Core;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Dratavo.DorriRo.LocationService.Framework.Contracts.BusinessException;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Web.Http;

namespace Dratavo.DorriRo.Service.LocationManager.Api
{
    public static class ControllerExceptionsTranslator
    {
        /// <summary>
        /// Maps exception types to a status and log level. Every exception is assignable to
        /// Exception, so its last row catches anything unmatched.
        /// </summary>
        private static readonly IReadOnlyList<(Type exceptionType, HttpStatusCode status, Level logLevel)> _defaults =
            new List<(Type exceptionType, HttpStatusCode status, Level logLevel)>
            {
                (typeof(BusinessLogicException), HttpStatusCode.UnprocessableEntity, Level.Warn),
                (typeof(ValidationException), HttpStatusCode.BadRequest, Level.Warn),
                (typeof(DbUpdateException), HttpStatusCode.BadRequest, Level.Error),
                (typeof(DbUpdateConcurrencyException), HttpStatusCode.NotFound, Level.Error),
                (typeof(DataException), HttpStatusCode.BadRequest, Level.Error),
                (typeof(ArgumentException), HttpStatusCode.BadRequest, Level.Error),
                (typeof(Exception), HttpStatusCode.InternalServerError, Level.Error),
            };

        /// <summary>
        /// Error codes by type. BusinessLogicException is absent because its code comes from the
        /// exception itself.
        /// </summary>
        private static readonly IReadOnlyList<(Type exceptionType, string errorCode)> _defaultErrorCode =
            new List<(Type exceptionType, string errorCode)>
            {
                (typeof(ValidationException), "ls_InvalidData"),
                (typeof(DataException), "ls_BadData"),
                (typeof(DbUpdateException), "ls_BadData"),
                (typeof(DbUpdateConcurrencyException), "ls_DataNotFound"),
                (typeof(ArgumentException), "ls_BadData"),
            };

        /// <summary>
        /// Fallback if no row matches. It is reachable only if the Exception row is removed.
        /// </summary>
        private static readonly (Type exceptionType, HttpStatusCode status, Level logLevel) _default = (typeof(object),
            HttpStatusCode.InternalServerError, Level.Error);

        #region - Methods -

        /// <summary>
        /// A null error yields 200 OK. Otherwise the status comes from the exception or the table,
        /// and the code from tryGetErrorCode. The body shape depends on the exception type.
        /// </summary>
        public static ActionResult TranslateToResult(Exception error, ILog logger, string cause = null)
        {
            if (error == null)
                return new OkResult();

            // Already-built responses, such as the 401s from CurrentUserId, keep their status and
            // reason and are logged only at debug level.
            if (error is HttpResponseException httpStatusCodeException)
            {
                logger.Debug($"Http Response Exception {httpStatusCodeException.Response.StatusCode}", httpStatusCodeException);
                return new ResponseMessageResult(httpStatusCodeException.Response)
                {
                    StatusCode = (int)httpStatusCodeException.Response.StatusCode
                };
            }

            // Example: DbUpdateConcurrencyException matches its own row (distance 0),
            // DbUpdateException (1) and Exception (2). MinBy picks 404 and Error.
            var errorsMapping = _defaults.Where(item => error.GetType().IsAssignableTo(item.exceptionType)).DefaultIfEmpty(_default)
                .MinBy(item => nestingProximity(item.exceptionType, error.GetType()));

            var statusCode = tryGetHttpStatusCode(error, out var errorStatusCode) ? errorStatusCode : errorsMapping.status;

            if (!tryGetErrorCode(error, out var errorCode))
                errorCode = "ls_UnknownServerError";

            logError(logger, errorsMapping.logLevel, error, cause, errorCode);

            // Business errors also expose their Data, and validation errors list their Failures.
            // Every other type returns only ErrorCode.
            var responseContent = error switch
            {
                BusinessLogicException businessExc => new { ErrorCode = errorCode, businessExc.Data } as object,
                ValidationException validationExc => new { ErrorCode = errorCode, Failures = validationExc.Errors },
                _ => new { ErrorCode = errorCode }
            };

            return new ObjectResult(responseContent)
            {
                StatusCode = (int)statusCode
            };
        }

        /// <summary>
        /// A null or whitespace errorCode falls back to "ls_UnknownServerError".
        /// </summary>
        public static ActionResult StatusCodeResult(HttpStatusCode statusCode, string? errorCode = null, string? message = null)
        {
            return new ObjectResult(new { message = message, ErrorCode = string.IsNullOrWhiteSpace(errorCode) ? "ls_UnknownServerError" : errorCode })
            {
                StatusCode = (int)statusCode
            };
        }

        /// <summary>
        /// Levels in the dictionary go to the matching ILog method, with Critical sent to Fatal.
        /// Any other level is written as a raw LoggingEvent, and the exception is flattened to
        /// "message|stack trace".
        /// </summary>
        private static void logError(ILog logger,
            Level logLevel,
            Exception exception,
            string? cause,
            string? errorCode)
        {
            var logMethods = new Dictionary<Level, Action<string, Exception?>>
            {
                { Level.Critical, logger.Fatal },
                { Level.Error, logger.Error },
                { Level.Warn, logger.Warn },
                { Level.Info, logger.Info },
                { Level.Debug, logger.Debug }
            };

            var errorMessage = cause ?? string.Empty;

            // With no cause and code ls_BadData, the message is " (Error code: ls_BadData)", with
            // a leading space.
            if (errorCode is not null)
                errorMessage += $" (Error code: {errorCode})";

            if (logMethods.TryGetValue(logLevel, out var logMethod))
            {
                logMethod(errorMessage, exception);
                return;
            }

            var eventData = new LoggingEventData
            {
                Message = errorMessage,
                LoggerName = logger.Logger?.Name ?? string.Empty,
                Level = logLevel,
                TimeStampUtc = DateTime.UtcNow,
                ExceptionString = $"{exception.Message}|{exception.StackTrace}",
            };

            logger.Logger?.Log(new LoggingEvent(eventData));
        }

        /// <summary>
        /// Counts base-class steps from target up to source. Example: ArgumentNullException to
        /// ArgumentException is 1. Source must be target or one of its base classes; otherwise
        /// BaseType reaches null and the recursion throws.
        /// </summary>
        private static int nestingProximity(Type source, Type target) =>
            source == target ? 0 : 1 + nestingProximity(source, target.BaseType);

        private static bool tryGetHttpStatusCode(Exception error, out HttpStatusCode statusCode)
        {
            statusCode = HttpStatusCode.InternalServerError;
            if (error is BusinessLogicException businessError)
            {
                statusCode = businessError.StatusCode;
                return true;
            }

            return false;
        }

        private static bool tryGetErrorCode(Exception error, out string? errorCode)
        {
            errorCode = null;
            if (error is BusinessLogicException businessError)
            {
                // Runs of whitespace in the business code collapse to single spaces, and the regex
                // has a 5-second timeout.
                errorCode = Regex.Replace(businessError.Code, @"\s+", " ", RegexOptions.None, TimeSpan.FromSeconds(5));
                return true;
            }

            // Same most-specific match as the status table. The result is "ls_UnknownServerError"
            // when no row applies.
            errorCode = _defaultErrorCode.Where(item => error.GetType().IsAssignableTo(item.exceptionType))
                .DefaultIfEmpty((exceptionType: typeof(object), errorCode: "ls_UnknownServerError"))
                .MinBy(item => nestingProximity(item.exceptionType, error.GetType())).errorCode;
            return errorCode != null;
        }

        #endregion
    }
}
