namespace Dratavo.DorriRo.Service.Email.RestApi.Models
{
    /// <summary>
    /// Model representing an email template
    /// </summary>
    public class TemplateModel
    {
        /// <summary>
        /// Name, body and subject of a template; values are not validated.
        /// </summary>
        public string Name { get; set; }
        public string Body { get; set; }
        public string Subject { get; set; }

        public TemplateModel()
        {
        }
    }
}
