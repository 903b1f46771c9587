using System;
using System.Collections.Generic;

namespace Dratavo.DorriRo.Framework.MobiControl.Implementation
{
    internal static class ExceptionExtensions
    {
        /// <summary>
        /// The messages of the exception and of its inner exceptions, outermost first, separated by
        /// a space.
        /// </summary>
        public static string CombineMessages(this Exception exception)
        {
            var messages = new List<string>();
            for (var current = exception; current != null; current = current.InnerException)
            {
                messages.Add(current.Message);
            }

            return string.Join(" ", messages);
        }
    }
}
