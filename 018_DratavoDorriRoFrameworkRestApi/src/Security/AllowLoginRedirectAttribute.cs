namespace Dratavo.DorriRo.Framework.RestApi.Security
{
    using System;

    /// <summary>
    /// Marks an action that allows a redirect to the login page.
    /// </summary>
    public sealed class AllowLoginRedirectAttribute : Attribute
    {        
    }
}
