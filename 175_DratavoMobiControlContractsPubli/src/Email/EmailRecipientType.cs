/*
 * Email recipient roles by position: Recipient 0, CC 1, Bcc 2.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi.Email
{
    public enum EmailRecipientType
    {
        Recipient,
        CC,
        Bcc
    }
}
