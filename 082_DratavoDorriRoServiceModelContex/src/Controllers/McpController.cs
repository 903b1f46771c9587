/*
 * Serves a Model Context Protocol (MCP) style HTTP surface: GET routes for a health probe and a
 * tool manifest, and a POST route that handles JSON-RPC requests. The constructor indexes the
 * injected tools by name, and every route reads that one dictionary. The POST route answers
 * "initialize" with server info and the tool list. Any other method name is looked up as a tool,
 * which runs with the request params and the caller's identity. Log lines name the caller through
 * its "client_id" claim.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.Core.Attributes;
using Dratavo.DorriRo.Framework.RestApi.Controllers;
using Dratavo.DorriRo.Framework.RestApi.Security;
using Dratavo.DorriRo.Framework.Security;
using Dratavo.DorriRo.ModelContextProtocol;
using Dratavo.DorriRo.ModelContextProtocol.Models;

namespace Dratavo.DorriRo.Service.ModelContextProtocol.RestApi.Controllers;


[Route("")]
[ApiController]
[Authorize(Policy = "McpPolicy")]
[LicenseAuthorize(LicenseStatus.Active)]
[FeatureToggle("EnableModelContextProtocol")]

public class McpController : BasicController
{
    private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(McpController));

    /// <summary>
    /// Keyed by tool name, ignoring case, so a method of "Search" or "search" reaches the same
    /// tool.
    /// </summary>
    private readonly IReadOnlyDictionary<string, IMcpTool> _tools;
    /// <summary>
    /// Reported both as the manifest version and as serverInfo.version in the initialize reply.
    /// </summary>
    private const string Version = "1.0.0";

    public McpController(IEnumerable<IMcpTool> tools)
    {
        // ToDictionary throws ArgumentException when two tools share a name ignoring case, so
        // controller construction fails in that case.
        _tools = tools.ToDictionary(t => t.Name, StringComparer.OrdinalIgnoreCase);
    }


    // --- Basic MCP Discovery Endpoints ---

    /// <summary>
    /// Health probe for MCP server
    /// Usually used by AI to check the server is running
    /// </summary>
    [HttpGet]
    [Route("")]
    public IActionResult GetHealth()
    {
        Logger.InfoFormat("Health check requested by client {0}", GetClientId());
        return Ok(new { status = "MCP server running" });
    }

    /// <summary>
    /// Manifest listing all tools with name, description, schema info
    /// </summary>
    [HttpGet]
    [Route("manifest")]
    public IActionResult Manifest()
    {
        Logger.InfoFormat("Client {0} requested MCP manifest", GetClientId());
        Logger.DebugFormat("Returning manifest with {0} tools", _tools.Count);
        // Projects the same tool fields as the initialize reply, but leaves the projection lazy,
        // so it is enumerated when the response is serialized.
        return Ok(new 
        {   
            name = "MCP server manifest",
            version = Version,
            tools = _tools.Values.Select(t => new {
                name = t.Name,
                description = t.Description,
                inputSchema = t.InputSchema,
                outputSchema = t.OutputSchema,
                nestedSchemas = t.NestedSchemas
            })
        });
    }

    // --- Main MCP RPC handler ---
    [HttpPost]
    [Route("")]
    public async Task<IActionResult> Rpc([FromBody] McpRpcRequest request)
    {
        Logger.TraceBegin();
        Logger.InfoFormat("Client {0} RPC request received: Method={1}, Id={2}", GetClientId(), request.Method, request.Id);
        Logger.DebugFormat("RPC Params: [{0}]", request.Params);

        // --- INITIALIZE method (standard MCP handshake) ---
        if (string.Equals(request.Method, "initialize", StringComparison.OrdinalIgnoreCase))
        {
            // "initialize" is tested before the tool lookup, ignoring case, so it takes precedence
            // over any tool with that name.
            Logger.DebugFormat("Initialize RPC called by client {0}", GetClientId());
            return Ok(new
            {
                jsonrpc = "2.0",
                id = request.Id,
                result = new 
                {   
                    serverInfo = new {
                        name = "DorriRo MCP Server",
                        version = Version
                    },
                    tools = _tools.Values.Select(t => new {
                        name = t.Name,
                        description = t.Description,
                        inputSchema = t.InputSchema,
                        outputSchema = t.OutputSchema,
                        nestedSchemas = t.NestedSchemas
                    }).ToArray()
                }
            });
        }

        // An unknown method name yields a bare 400 with no JSON-RPC error body.
        if (!_tools.TryGetValue(request.Method!, out var tool))
        {
            Logger.WarnFormat("RPC method not found: {0}", request.Method);
            return BadRequest();
        }

        // Build context
        var context = new McpToolContext(request.Params ?? [])
        {
            { "baseUrl", $"{Request.RequestUri!.Scheme}://{Request.RequestUri!.Host}" }
        }; 

        // The context holds the request params, or an empty set when Params is null, plus a
        // "baseUrl" entry made of scheme and host only, so a port is not included.
        Logger.DebugFormat("Executing RPC tool {0} for client {1}", request.Method, GetClientId());    
        // The tool gets that context and the caller's ClaimsIdentity, and its result is returned
        // unchanged.
        var result = await tool.ExecuteAsync(context, (ClaimsIdentity) User.Identity!);
        Logger.DebugFormat("RPC tool executed successfully: {0}", request.Method);

        Logger.TraceEnd();
        // Echoes the request id, so a client can pair each reply with its call.
        return Ok(new { jsonrpc = "2.0", id = request.Id, result });
    }
    /// <summary>
    /// Expects the identity to carry a "client_id" claim. First throws InvalidOperationException
    /// when it has none, which fails every route that logs it.
    /// </summary>
    private string GetClientId() => ((ClaimsIdentity)User.Identity!).Claims.First(claim => claim.Type == "client_id").Value;

    // --- MCP Request Model ---
    public class McpRpcRequest
    {
        public string Jsonrpc { get; set; } = "2.0";
        /// <summary>
        /// When a request omits the id, a new GUID fills it, so every reply carries some id.
        /// </summary>
        public string Id { get; set; } = Guid.NewGuid().ToString();
        public string Method { get; set; } = string.Empty;
        /// <summary>
        /// Defaults to empty, so a request that omits params still builds a tool context.
        /// </summary>
        public Dictionary<string, object> Params { get; set; } = [];
    }
}
