using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Primitives;

namespace Dratavo.DorriRo.Framework.SelfHost.Utils
{
    public static class HeaderDictionaryExtensions
    {
        /// <summary>
        /// Sets the header to the one value, replacing any value it had.
        /// </summary>
        public static void AddUnique(this IHeaderDictionary headers, string key, StringValues value)
        {
            headers[key] = value;
        }
    }
}
