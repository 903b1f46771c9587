/*
 * Holds a layout template's name and its body text.
 */
namespace Dratavo.DorriRo.Service.Email.RestApi.Models
{
    public class LayoutTemplateModel
    {
        public string Name { get; set; }
        public string Body { get; set; }
    }
}
