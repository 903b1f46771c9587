using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Dratavo.DorriRo.Framework.Security.Helpers
{
    /// <summary>
    /// Decides whether an assembly is trusted. The result is cached per Assembly for the life of
    /// the process.
    /// </summary>
    public static class AssemblyTrustHelper
    {
        private static readonly string[] TrustedTitlePrefixes = new[]
        {
            "Dratavo.DorriRo.", // Used by the MSIs.
            "Dratavo.RemoteControl.", // Used by the Manual installers.
        };

        private static readonly ConcurrentDictionary<Assembly, bool> TrustCache = new ConcurrentDictionary<Assembly, bool>();

        private const string DefaultAssemblyTitle = "NonExistentAssemblyTitle";
        private const string PublicKeyTokenPrefix = "publickeytoken=";

        public static bool IsTrustedAssembly(Assembly assembly)
        {
            if (assembly == null)
            {
                throw new ArgumentNullException(nameof(assembly));
            }

            // EvaluateTrust may run more than once for the same assembly under concurrency, but
            // only one result is kept.
            return TrustCache.GetOrAdd(assembly, EvaluateTrust);
        }

        /// <summary>
        /// Evaluates whether an assembly is trusted.
        /// An assembly is trusted if all the following requirements are met.
        /// Refer to
        ///     - http://msdn.microsoft.com/en-us/library/dd233101.aspx
        /// </summary>
        /// <param name="assembly">Assembly to evaluate.</param>
        /// <returns>True if the assembly is trusted.</returns>
        private static bool EvaluateTrust(Assembly assembly)
        {
            // Every check runs even after one fails, because the non-short-circuit & operator
            // evaluates them all.
            bool isDynamicAssembly = assembly.IsDynamic;       // Code-emitted assembly (i.e., System.Reflection.Emit.AssemblyBuilder) is typically a scratch used only at runtime.
            bool isFullyTrusted = assembly.IsFullyTrusted;     // Under CLR 2, assembly running under the full trust permission set has IsFullyTrusted set to true.
            bool isValidVersion = HasTrustedTitle(assembly);
            bool isInSameFolder = IsInSameFolder(assembly);
            bool hasSameKeyToken = HasSameKeyToken(assembly);

            return !isDynamicAssembly
                & isFullyTrusted
                & hasSameKeyToken
                & isInSameFolder
                & isValidVersion;
        }

        private static bool HasTrustedTitle(Assembly assembly)
        {
            string assemblyTitle = GetAssemblyTitle(assembly);

            // Matching is ordinal and case-sensitive. The fallback title never matches a prefix,
            // so an assembly with no title is untrusted.
            return TrustedTitlePrefixes.Any(prefix => assemblyTitle.StartsWith(prefix));
        }

        private static string GetAssemblyTitle(Assembly assembly)
        {
            string assemblyTitle = DefaultAssemblyTitle;
            var assemblyTitleAttibute = System.Attribute.GetCustomAttribute(assembly, typeof(AssemblyTitleAttribute)) as AssemblyTitleAttribute;

            if (assemblyTitleAttibute != null)
            {
                assemblyTitle = assemblyTitleAttibute.Title;
            }
            else
            {
                // Without a title attribute, the simple name, i.e. the first part of the full
                // name, is used instead.
                string[] items = assembly.FullName.Split(new string[] { ", " }, StringSplitOptions.None);
                if (items.Length > 0)
                {
                    assemblyTitle = items[0];
                }
            }

            return assemblyTitle;
        }

        /// <summary>
        /// An DorriRo assembly is in the same folder as the executing assembly.
        /// </summary>
        /// <param name="assembly">Assembly to check.</param>
        /// <returns>True if the assembly is in the folder of the executing assembly.</returns>
        private static bool IsInSameFolder(Assembly assembly)
        {
            // An assembly loaded from bytes has an empty Location and is rejected by the
            // whitespace checks.
            string exeFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string assemblyFolder = Path.GetDirectoryName(assembly.Location);

            return string.IsNullOrWhiteSpace(exeFolder) == false && string.IsNullOrWhiteSpace(assemblyFolder) == false &&
                               exeFolder.Equals(assemblyFolder, StringComparison.OrdinalIgnoreCase);
        }

        private static bool HasSameKeyToken(Assembly assembly)
        {
            string assemblyKeyToken = GetPublicKeyToken(assembly);
            string executingAssemblyKeyToken = GetPublicKeyToken(Assembly.GetExecutingAssembly());

            // An unsigned assembly gives "NULL", which matches only if the executing assembly is
            // also unsigned.
            return assemblyKeyToken.Equals(
                executingAssemblyKeyToken,
                StringComparison.OrdinalIgnoreCase);
        }

        private static string GetPublicKeyToken(Assembly assembly)
        {
            string keyToken = string.Empty;
            string[] assemblyData = assembly.FullName.Split(new string[] { ", " }, StringSplitOptions.None);

            if (assemblyData.Length > 0)
            {
                foreach (string item in assemblyData)
                {
                    // The value is upper-cased, so the lower-case prefix matches only through the
                    // ignore-case comparison.
                    string data = item.Trim().ToUpperInvariant();

                    if (data.StartsWith(PublicKeyTokenPrefix, StringComparison.OrdinalIgnoreCase))
                    {
                        keyToken = data.Substring(PublicKeyTokenPrefix.Length);
                    }
                }
            }

            return keyToken;
        }
    }
}
