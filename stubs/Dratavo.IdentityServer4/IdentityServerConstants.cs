// Stand-in for Dratavo.IdentityServer4's IdentityServerConstants (the maker's IdentityServer4 fork, which no registry serves).
namespace Dratavo.IdentityServer4
{
    public static class IdentityServerConstants
    {
        public static class ParsedSecretTypes
        {
            public const string NoSecret = "NoSecret";
            public const string SharedSecret = "SharedSecret";
        }

        public static class SecretTypes
        {
            public const string SharedSecret = "SharedSecret";
        }
    }
}
