/*
 * Lets an anonymous caller test a SQL Server connection string. It checks the string's syntax
 * first and only then tries to open a real connection, turning each kind of failure into a
 * readable message.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using Dratavo.DorriRo.Framework.SelfHost;
using Dratavo.DorriRo.LiveSupport.Share.Services;
using Dratavo.DorriRo.LiveSupport.Share.Settings.DataAccess;

#pragma warning disable CA1031

namespace Dratavo.DorriRo.LiveSupport.Host.Common.Controllers
{
    [Authorize]
    [ApiController]
    [Route( "api/v1/config/db/check" )]
    public class DbConnectionCheckController : Controller
    {
        [HttpGet]
        [AllowAnonymous]
        public async Task<IActionResult> CheckDbConnectionString( [FromQuery] string connectionString )
        {
            // A missing query parameter gives a 400 with no body.
            if ( connectionString == null )
            {
                return BadRequest();
            }

            try
            {
                // The builder only parses the keys and values without connecting, so a syntax
                // error gets a 400 and is kept apart from reachability problems.
                _ = new SqlConnectionStringBuilder( connectionString );
            }
            catch ( Exception exception )
            {
                return BadRequest( ErrorSanitizer.Sanitize( exception ) );
            }

            try
            {
                await using var connection = new SqlConnection( connectionString );
                await connection.OpenAsync();
            }
            catch ( SqlException sqlException )
            {
                // Connection failures still return 200, so only a 200 with no body means success;
                // for example error 18456 returns the login-failed text followed by "(18456)".
                return Ok( $"{GetError( sqlException.Number )} ({sqlException.Number})" );
            }
            catch ( Exception exception )
            {
                return Ok( ErrorSanitizer.Sanitize( exception ) );
            }

            return Ok();
        }

        /// <summary>
        /// Maps SQL Server error numbers to resource messages; any number not listed falls back to
        /// the generic connection-failed text.
        /// </summary>
        private string GetError( int sqlErrorCode ) => sqlErrorCode switch
        {
            53 => Share.Properties.Resources.Error_Sql_ServerNotFoundOrNotAccessible,
            4060 => Share.Properties.Resources.Error_Sql_LoginFailed_CannotOpenDatabase,
            18470 => Share.Properties.Resources.Error_Sql_LoginFailed_AccountDisabled,
            18456 or 18458 or 18459 or 18460 or 18461 or 18486 or 18487 or 18488 => Share.Properties.Resources.Error_Sql_LoginFailed,
            _ => Share.Properties.Resources.Error_Sql_ConnectionFailed
        };
    }
}
