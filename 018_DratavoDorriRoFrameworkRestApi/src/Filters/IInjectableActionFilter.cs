namespace Dratavo.DorriRo.Framework.RestApi.Filters
{
    using Microsoft.AspNetCore.Mvc.Filters;

    /// <summary>
    /// An action filter registered in the container; every service adds all of them to its global filters.
    /// </summary>
    public interface IInjectableActionFilter : IActionFilter
    {
    }
}
