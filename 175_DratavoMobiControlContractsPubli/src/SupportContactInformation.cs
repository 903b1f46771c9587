/*
 * Support contact details held as plain strings: email, phone, company name, address and the
 * services managed; no format checks apply.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi
{
    public class SupportContactInformation 
    {
        public string Email { get; set; }

        public string Phone { get; set; }

        public string CompanyName { get; set; }

        public string Address { get; set; }

        public string ServicesManaged { get; set; }
    }
}
