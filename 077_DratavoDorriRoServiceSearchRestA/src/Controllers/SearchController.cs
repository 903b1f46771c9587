/*
 * Serves a license-gated, authenticated GET endpoint that lists the tickets linked to one device.
 * The action takes an optional title search term from the bound filter and asks the ticket service
 * for one page of matches. The query is scoped to the caller's user id and to whether the caller
 * is a workflow service. Each hit is wrapped in a legacy model, and the total count is returned
 * with the page.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Web.Http;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Dratavo.DorriRo.Framework.Client.Models;
using Dratavo.DorriRo.Framework.RestApi.Controllers;
using Dratavo.DorriRo.Framework.RestApi.ModelBinders;
using Dratavo.DorriRo.Framework.RestApi.Security;
using Dratavo.DorriRo.Framework.Security;
using Dratavo.DorriRo.Framework.Security.Extensions;
using Dratavo.DorriRo.Service.Contracts.Search;
using Dratavo.DorriRo.Service.Contracts.Ticket;
using Dratavo.DorriRo.Service.Ticket;

namespace Dratavo.DorriRo.Service.Search.RestApi.Controllers
{
    [Route("")]
    [LicenseAuthorize(LicenseStatus.Full | LicenseStatus.GracePeriod)]
    [Authorize]
    [ExcludeFromCodeCoverage]
    public class SearchController : BasicController
    {
        private readonly IXSightTicketService _ticketService;

        public SearchController(IXSightTicketService ticketService)
        {
            _ticketService = ticketService;
        }

        [HttpGet]
        [Route("devices/{deviceId}/tickets")]
        public Task<SearchResult<LegacyTicketModel>> GetTicketWithAssociatedDevicesAsync(
            [FromRoute] string deviceId,
            [ModelBinder(typeof(FilterModelBinder<ExtendedTicketModel>))]
            FilterCollection<ExtendedTicketModel> filter = null,
            [FromQuery] string order = null,
            int? take = 0,
            int? skip = 0,
            [ModelBinder(typeof(CsvModelBinder))]
            IEnumerable<string> fields = null)
        {
            SearchResult<LegacyTicketModel> searchResult = new SearchResult<LegacyTicketModel>();
            Guid userId = GetCurrentUserId();
            // Only a string expression on Title, matched case-insensitively, is used. Other filter
            // expressions are ignored, and only the first of its values becomes the search text.
            var stringParameter = filter?.FirstOrDefault(e => e is StringPropertyExpression expression && expression.PropertyName.Equals(nameof(ExtendedTicketModel.Title), StringComparison.CurrentCultureIgnoreCase)) as StringPropertyExpression;
            string searchText = stringParameter?.Values.First();
            // A null skip or take is passed as 0.
            var searchTicketsForDevice = _ticketService.SearchTicketsForDevice(deviceId, searchText, User.Identity.IsWorkflowService(), userId, order, skip ?? 0, take ?? 0);
            if (searchTicketsForDevice == null)
            {
                // A null result from the service is reported to the client as 404 Not Found.
                throw new HttpResponseException(HttpStatusCode.NotFound);
            }

            // Select is deferred, so each ticket is converted to a LegacyTicketModel only when
            // Results is enumerated.
            searchResult.Results = searchTicketsForDevice.Results.Select(t => new LegacyTicketModel(t));
            searchResult.Total = searchTicketsForDevice.Total;
            // The work runs synchronously and is returned as an already completed task.
            return Task.FromResult(searchResult);
        }

        private Guid GetCurrentUserId()
        {
            // Reads the first "UserId" claim. Guid.Parse throws FormatException if its text is not
            // a GUID.
            string userIdValue = (User.Identity as System.Security.Claims.ClaimsIdentity).Claims
                .Where(claim => claim.Type == "UserId")
                .FirstOrDefault().Value;
            return Guid.Parse(userIdValue);
        }
    }
}
