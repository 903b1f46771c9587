/*
 * Extends MVC controller discovery so that non-abstract, top-level internal classes derived from
 * ControllerBase count as controllers. Every other type falls back to the default
 * ControllerFeatureProvider rules.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ApplicationParts;
using Microsoft.AspNetCore.Mvc.Controllers;
using System.Reflection;

namespace Dratavo.Mellerex.Mellerex.Host.Common;

public class InternalControllerFeatureProvider : ControllerFeatureProvider
{
    protected override bool IsController(TypeInfo typeInfo)
    {
        bool IsInternal(TypeInfo t)
        {
            // True only for a non-public type that is not nested; the !IsNested check already
            // rules out every nested accessibility tested after it.
            return !t.IsVisible && !t.IsPublic && t.IsNotPublic && !t.IsNested && !t.IsNestedPublic
            && !t.IsNestedFamily && !t.IsNestedPrivate && !t.IsNestedAssembly && !t.IsNestedFamORAssem && !t.IsNestedFamANDAssem;
        }

        // If the internal check does not apply, the base rules decide, which covers public
        // controllers.
        return (!typeInfo.IsAbstract && typeof(ControllerBase).IsAssignableFrom(typeInfo))
            && IsInternal(typeInfo)
                ? true
                : base.IsController(typeInfo);
    }
}
