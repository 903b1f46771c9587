/*
 * Checks a SQL Server connection string passed in the query string, first by parsing it and then
 * by opening a real connection with it. A missing or unparseable string returns 400. A failed
 * connection still returns 200 with a message, so callers must read the body to tell success from
 * failure. The action is open to anonymous calls despite the class-level Authorize.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Data.SqlClient;
using Dratavo.HelpDesk.Framework.SelfHost;
using Dratavo.Mellerex.Share.Properties;

namespace Dratavo.Mellerex.Mellerex.Host.Common.Controllers;

/// <summary>
/// A controller for verifying the DB connection string
/// </summary>
[ApiController]
[Authorize]
[Route("api/v1/config/db/check")]
public class DbConnectionCheckController : Controller
{
    /// <summary>
    /// AllowAnonymous on the action overrides the controller's Authorize attribute for this
    /// endpoint only.
    /// </summary>
    [HttpGet]
    [AllowAnonymous]
    public async Task<IActionResult> CheckDbConnectionString([FromQuery] string? connectionString)
    {
        if (connectionString == null)
        {
            return BadRequest();
        }

        try
        {
            // Constructing the builder only checks the string's syntax, so a bad key or value is
            // rejected here as 400 without any network attempt.
            _ = new SqlConnectionStringBuilder(connectionString);
        }
        catch (Exception ex)
        {
            return BadRequest(ex.Sanitize());
        }

        try
        {
            // await using disposes the connection when the block ends, whether OpenAsync succeeds
            // or throws.
            await using var connection = new SqlConnection(connectionString);
            await connection.OpenAsync();
        }
        catch (SqlException sqlException)
        {
            // For example, a SqlException with Number 18456 yields the login-failed resource text
            // followed by " (18456)".
            return Ok($"{GetErrorMessage(sqlException.Number)} ({sqlException.Number})");
        }
        catch (Exception ex)
        {
            return Ok(ex.Sanitize());
        }

        // An empty 200 response means the connection opened.
        return Ok();
    }

    private string GetErrorMessage(int errorCode)
    {
        // Several login error numbers share the login-failed text, and any number not listed gets
        // the generic connection-failed message.
        return errorCode switch
        {
            // Server not found or not accessible
            53 => Resources.Error_Sql_ServerNotFoundOrNotAccessible,
            // Login failed, cannot open database requested
            4060 => Resources.Error_Sql_LoginFailed_CannotOpenDatabase,
            // Login failed
            18456 => Resources.Error_Sql_LoginFailed,
            // Login failed, account disabled
            18470 => Resources.Error_Sql_LoginFailed_AccountDisabled,
            18458 => Resources.Error_Sql_LoginFailed,
            18459 => Resources.Error_Sql_LoginFailed,
            18460 => Resources.Error_Sql_LoginFailed,
            18461 => Resources.Error_Sql_LoginFailed,
            18486 => Resources.Error_Sql_LoginFailed,
            18487 => Resources.Error_Sql_LoginFailed,
            18488 => Resources.Error_Sql_LoginFailed,
            // Other errors
            _ => Resources.Error_Sql_ConnectionFailed
        };
    }
}
