using System.Collections.Generic;
using MimeKit;

namespace Dratavo.DorriRo.Service.Email.RestApi.Providers
{
    /// <summary>
    /// Gives the headers that keep mail servers from answering sent e-mails automatically.
    /// </summary>
    public interface IAutoResponseEmailProvider
    {
        /// <summary>
        /// Gets the headers to add to each sent message, or null for none.
        /// </summary>
        /// <returns>The headers.</returns>
        IEnumerable<Header> GetAutoResponseSupressHeaders();
    }
}
