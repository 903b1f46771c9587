/*
 * Extends MVC controller discovery so that non-abstract, top-level internal types deriving from
 * ControllerBase count as controllers, in addition to every type the default rules accept.
 */
using System.Reflection;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ApplicationParts;
using Microsoft.AspNetCore.Mvc.Controllers;

namespace Dratavo.DorriRo.LiveSupport.Host.Common;

public class InternalControllerFeatureProvider : ControllerFeatureProvider
{
    protected override bool IsController( TypeInfo typeInfo )
    {
        // This holds only for top-level non-public types; every nested type fails because IsNested
        // must be false.
        static bool IsInternal( TypeInfo t ) =>
            !t.IsVisible &&
             !t.IsPublic &&
             t.IsNotPublic &&
             !t.IsNested &&
             !t.IsNestedPublic &&
             !t.IsNestedFamily &&
             !t.IsNestedPrivate &&
             !t.IsNestedAssembly &&
             !t.IsNestedFamORAssem &&
             !t.IsNestedFamANDAssem;

        return
            (
                !typeInfo.IsAbstract &&
                typeof( ControllerBase ).IsAssignableFrom( typeInfo ) &&
                IsInternal( typeInfo )
            ) ||
            base.IsController( typeInfo );
    }
}
