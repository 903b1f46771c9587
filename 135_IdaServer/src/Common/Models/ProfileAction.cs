/*
 * String codes for adding or removing a profile.
 */
namespace Ida.Server.Common.Models
{
    static class ProfileAction
    {
        public const string Add = "add";
        public const string Remove = "rm";
    }
}
