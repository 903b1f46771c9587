/*
 * Refers to an encrypted file only through its reference id.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi
{
    public class EncryptedFile
    {
        public string ReferenceId { get; set; }
    }
}
