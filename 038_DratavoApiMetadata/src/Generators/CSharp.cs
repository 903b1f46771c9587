/*
 * Produces C# source text from runtime values and types: string literals, type names,
 * default-value expressions and doc comments taken from an XML documentation file.
 * ConvertToDefaultValueCode builds on the literal and type-name helpers, and ConvertToTypeName
 * uses the single CodeDOM C# provider held in the static field.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace Dratavo.Api.Metadata.Generators
{
    internal static class CSharp
    {
        /// <summary>
        /// Backslashes are escaped before quotes so the backslashes added for quotes are not
        /// doubled again: a"b\ becomes "a\"b\\". No other characters are escaped.
        /// </summary>
        public static string ConvertToStringLiteral(string value)
        {
            return "\"" + value.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }

        public static string ConvertToTypeName(Type type)
        {
            // The provider writes a full declaration such as "T obj;" plus a newline, and the
            // suffix is cut off to leave just the type name.
            var codeMember = new System.CodeDom.CodeVariableDeclarationStatement(type, "obj");
            var codeScriptBuilder = new StringBuilder();
            using(var codeWriter = new StringWriter(codeScriptBuilder))
            {
                _codeDomProvider.GenerateCodeFromStatement(codeMember, codeWriter, new System.CodeDom.Compiler.CodeGeneratorOptions());
            }
            // The suffix is " obj;" (5 characters) plus Environment.NewLine, so 7 characters on
            // Windows and 6 elsewhere.
            var objSuffixLengthWithNewLine = (" obj;" + Environment.NewLine).Length;
            codeScriptBuilder.Remove(codeScriptBuilder.Length - objSuffixLengthWithNewLine, objSuffixLengthWithNewLine);
            return codeScriptBuilder.ToString();
        }

        public static string ConvertToDefaultValueCode(object defaultValue)
        {
            // Bool is handled before the primitive fallback, which would give "True"; other
            // primitives are written without suffixes, so 10L becomes "10", and non-primitive
            // types such as decimal throw.
            switch(defaultValue)
            {
                case null:
                    return "null";
                case string stringValue:
                    return Dratavo.Api.Metadata.Generators.CSharp.ConvertToStringLiteral(stringValue);
                case bool boolValue:
                    return boolValue ? "true" : "false";
                case Enum enumValue:
                    var type = enumValue.GetType();
                    var typeName = ConvertToTypeName(type);
                    // A combined flags value gives a name like "A, B", which IsDefined rejects, so
                    // it takes the cast form.
                    var name = enumValue.ToString();
                    // A defined member is written qualified, such as MyEnum.Value. Any other value is
                    // written as a cast of its underlying number: for example, 5 becomes (MyEnum)(5).
                    return Enum.IsDefined(type, name) ? (typeName + "." + name) : ("(" + typeName + ")(" + string.Format(CultureInfo.InvariantCulture, "{0}", Convert.ChangeType(enumValue, Enum.GetUnderlyingType(type), CultureInfo.InvariantCulture)) + ")");
                case char charValue:
                    return "'\\u" + ((int)charValue).ToString("x4", CultureInfo.InvariantCulture) + "'";
                case float floatValue:
                    return floatValue.ToString("R", CultureInfo.InvariantCulture) + "F";
                default:
                    if(defaultValue.GetType().IsPrimitive)
                    {
                        return string.Format(CultureInfo.InvariantCulture, "{0}", defaultValue);
                    }
                    throw new Exception("DefaultValue for type \"" + defaultValue.GetType().FullName + "\" is not supported");
            }
        }

        public static string GetDocComments(this XmlDocument xmlDocument, string xpath, string indent)
        {
            var node = xmlDocument.SelectSingleNode(xpath);
            if(node == null)
            {
                return string.Empty;
            }
            // Strips leading indentation, normalizes line ends to \n, joins wrapped text lines
            // with spaces, drops line breaks next to tags, then puts each element on its own ///
            // line. Example: "<summary>\n Gets x\n value.\n</summary>" becomes indent + "///
            // <summary>Gets x value.</summary>".
            return
                Regex.Replace(
                    Regex.Replace(
                        Regex.Replace(
                            Regex.Replace(
                                Regex.Replace(
                                    Regex.Replace(
                                        node.InnerXml,
                                        "^\\s+",
                                        string.Empty,
                                        RegexOptions.Multiline
                                    ),
                                    "\r\n",
                                    "\n",
                                    RegexOptions.Singleline
                                ),
                                "\r",
                                "\n",
                                RegexOptions.Singleline
                            ),
                            "(?<!>)\n(?!<)",
                            " ",
                            RegexOptions.Singleline
                        ),
                        "\n",
                        string.Empty,
                        RegexOptions.Singleline
                    ),
                    "(<([a-z]+)(?:\\ .*?|>).*?</\\2>)",
                    indent + "/// $1" + Environment.NewLine,
                    RegexOptions.IgnoreCase
                );
        }

        /// <summary>
        /// Created once when the type is first used and shared by every ConvertToTypeName call.
        /// </summary>
        static System.CodeDom.Compiler.CodeDomProvider _codeDomProvider = System.CodeDom.Compiler.CodeDomProvider.CreateProvider("C#");
    }
}
