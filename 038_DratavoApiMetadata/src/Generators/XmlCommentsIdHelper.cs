using System;
using System.Reflection;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace Dratavo.Api.Metadata.Generators
{
    /// <summary>
    /// Gives the member ids ("T:...", "M:...") under which the compiler's XML documentation file
    /// holds the comments of a type or method.
    /// </summary>
    internal static class XmlCommentsIdHelper
    {
        public static string GetCommentId(Type type)
        {
            return XmlCommentsNodeNameHelper.GetMemberNameForType(type);
        }

        public static string GetCommentId(MethodInfo method)
        {
            return XmlCommentsNodeNameHelper.GetMemberNameForMethod(method);
        }
    }
}
