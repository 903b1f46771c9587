using HtmlAgilityPack;

namespace Dratavo.DorriRo.Service.Email.RestApi.Models
{
    /// <summary>
    /// Reads HTML text into a node tree.
    /// </summary>
    public static class HtmlNodeExtensions
    {
        /// <summary>
        /// Parses the HTML and gives its top node, whose OuterHtml is the HTML again.
        /// </summary>
        /// <param name="html">The HTML.</param>
        /// <returns>The document node.</returns>
        public static HtmlNode GetMainNode(this string html)
        {
            var document = new HtmlDocument();
            document.LoadHtml(html);
            return document.DocumentNode;
        }
    }
}
