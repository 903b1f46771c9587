/*
 * Decides which controller actions API Explorer shows, and so which actions Swagger documents.
 */
using Microsoft.AspNetCore.Mvc.ApplicationModels;

namespace Dratavo.DorriRo.Service.LocationManager.Api
{
    public class WhitelistControllersConvention : IActionModelConvention
    {
        public void Apply(ActionModel action)
        {
            var target = action.DisplayName;
            // The checks are case-sensitive substring tests, so an action in
            // LocationManagerController named HealthCheck stays hidden even though it contains
            // "LocationManager".
            action.ApiExplorer.IsVisible = (!target.Contains("HealthCheck") &&
                                           !target.Contains("ReplaceUser") &&
                                           !target.Contains("PurgeTicket") &&
                                           target.Contains("LocationManager"));
        }
    }
}
