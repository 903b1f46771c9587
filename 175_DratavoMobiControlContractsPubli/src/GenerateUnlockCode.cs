/*
 * Carries a generated unlock code as a single string.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi
{
    public class GenerateUnlockCode
    {
        public string UnlockCode { get; set; }
    }
}
