/*
 * Helpers shared by the script compilers: string and hash conversions, compile-error formatting,
 * and the metadata references that Roslyn compilations are built against. The three
 * GetGlobalReferences methods each start from the directory holding the core library's assembly
 * and add a few named files from it. Each then passes its list to AddPlatformReferences, which
 * appends the rest of the runtime's trusted assemblies. ToMD5 and ToNamespace together turn a text
 * into an identifier for file and namespace names. ToString(Diagnostic, int) shifts compiler
 * positions so they count from the start of the user's code.
 */
using Microsoft.CodeAnalysis;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace InvokeCode
{
    public static class ClassSystem
    {
        /// <summary>
        /// A null string counts as true, while any other text that bool.TryParse rejects counts as
        /// false. TryParse ignores case and surrounding whitespace, so " TRUE " gives true and
        /// "yes" gives false.
        /// </summary>
        public static bool ToBoolean(this string value)
        {
            if (value == null)
                return true;
            bool res = false;
            /* If value is not valid return false */
            if (!bool.TryParse(value.ToString(), out res))
                return false;
            return res;
        }

        /// <summary>
        /// Returns 32 uppercase hex digits with the dashes stripped. Because the bytes come from
        /// Encoding.Default, the same text gives the same hash only on platforms with the same
        /// default encoding.
        /// </summary>
        public static string ToMD5(string original)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] originalBytes = Encoding.Default.GetBytes(original);
                return BitConverter.ToString(md5.ComputeHash(originalBytes)).Replace("-", "");
            }
        }

        /// <summary>
        /// Same hex format as the string overload, applied to bytes the caller has already encoded.
        /// </summary>
        public static string ToMD5(byte[] originalBytes)
        {
            using (MD5 md5 = MD5.Create())
            {
                return BitConverter.ToString(md5.ComputeHash(originalBytes)).Replace("-", "");
            }
        }

        /// <summary>
        /// Makes the text usable as part of a namespace or class name: characters other than
        /// letters, digits and '_' become '_'.
        /// </summary>
        public static string ToNamespace(this string value)
        {
            // For example "my-ns.v2" becomes "my_ns_v2". Hex output from ToMD5 passes through
            // unchanged, and any letter char.IsLetterOrDigit accepts, including non-ASCII ones, is
            // kept.
            return new string(value.Select(c => char.IsLetterOrDigit(c) || c == '_' ? c : '_').ToArray());
        }

        /// <summary>
        /// A compile error as "(line,column): error ID: message", with the line counted from the
        /// first line of the user's code, which the generated code places at line offset + 1.
        /// </summary>
        public static string ToString(this Diagnostic diagnostic, int offset)
        {
            var position = diagnostic.Location.GetLineSpan().StartLinePosition;
            return $"({position.Line + 1 - offset},{position.Character + 1}): {diagnostic.Severity.ToString().ToLower()} {diagnostic.Id}: {diagnostic.GetMessage()}";
        }

        #region Referencias globales

        /* Referencias de codigo globales comunes */
        public static List<MetadataReference> GetGlobalReferencesCSharp()
        {
            var references = new List<MetadataReference>();
            // The named files below are looked up next to the assembly that defines object, so
            // they come from the running runtime's own directory.
            string refs = Path.GetDirectoryName(typeof(object).Assembly.Location);

            references.Add(MetadataReference.CreateFromFile(typeof(object).Assembly.Location));
            references.Add(MetadataReference.CreateFromFile(Path.Combine(refs, "mscorlib.dll")));
            references.Add(MetadataReference.CreateFromFile(Path.Combine(refs, "System.dll")));
            references.Add(MetadataReference.CreateFromFile(Path.Combine(refs, "System.Core.dll")));
            references.Add(MetadataReference.CreateFromFile(Path.Combine(refs, "System.Data.dll")));
            references.Add(MetadataReference.CreateFromFile(Path.Combine(refs, "System.Runtime.dll")));

            AddPlatformReferences(references);
            return references;
        }

        /* Referencias de codigo globales comunes */
        public static List<MetadataReference> GetGlobalReferencesVB()
        {
            var references = new List<MetadataReference>();

            string refs = Path.GetDirectoryName(typeof(object).Assembly.Location);

            references.Add(MetadataReference.CreateFromFile(typeof(object).Assembly.Location));
            references.Add(MetadataReference.CreateFromFile(Path.Combine(refs, "mscorlib.dll")));
            references.Add(MetadataReference.CreateFromFile(Path.Combine(refs, "System.dll")));
            references.Add(MetadataReference.CreateFromFile(Path.Combine(refs, "System.Core.dll")));
            references.Add(MetadataReference.CreateFromFile(Path.Combine(refs, "System.Data.dll")));
            references.Add(MetadataReference.CreateFromFile(Path.Combine(refs, "System.Runtime.dll")));
            // The VB list adds the two Visual Basic runtime files so that the language's helper
            // functions resolve.
            references.Add(MetadataReference.CreateFromFile(Path.Combine(refs, "Microsoft.VisualBasic.dll")));
            references.Add(MetadataReference.CreateFromFile(Path.Combine(refs, "Microsoft.VisualBasic.Core.dll")));

            AddPlatformReferences(references);
            return references;
        }

        /* Referencias de codigo globales comunes */
        public static List<MetadataReference> GetGlobalReferencesPython()
        {
            var references = new List<MetadataReference>();

            string refs = Path.GetDirectoryName(typeof(object).Assembly.Location);

            references.Add(MetadataReference.CreateFromFile(typeof(object).Assembly.Location));
            references.Add(MetadataReference.CreateFromFile(Path.Combine(refs, "mscorlib.dll")));
            // Only this list also adds netstandard, taken from wherever the loader finds it
            // instead of from the runtime directory.
            references.Add(MetadataReference.CreateFromFile(Assembly.Load("netstandard").Location));
            references.Add(MetadataReference.CreateFromFile(Path.Combine(refs, "System.dll")));
            references.Add(MetadataReference.CreateFromFile(Path.Combine(refs, "System.Core.dll")));
            references.Add(MetadataReference.CreateFromFile(Path.Combine(refs, "System.Data.dll")));
            references.Add(MetadataReference.CreateFromFile(Path.Combine(refs, "System.Runtime.dll")));

            AddPlatformReferences(references);
            return references;
        }
        /// <summary>
        /// On .NET (Core) the files above are only facades: the types live in the other platform
        /// assemblies (System.Data.Common, System.Collections, System.Drawing.Primitives...), so
        /// every assembly the runtime trusts is referenced too, each file once.
        /// </summary>
        private static void AddPlatformReferences(List<MetadataReference> references)
        {
            string platform = AppContext.GetData("TRUSTED_PLATFORM_ASSEMBLIES") as string;
            // When the host publishes no trusted-assembly list, the references stay as the caller
            // built them.
            if (platform == null) return;
            // Seeding the set with the paths already present keeps the files added above from
            // appearing twice. Paths are compared as exact, case-sensitive strings.
            var added = new HashSet<string>(references.OfType<PortableExecutableReference>().Select(r => r.FilePath));
            foreach (string file in platform.Split(Path.PathSeparator))
            {
                if (File.Exists(file) && added.Add(file)) references.Add(MetadataReference.CreateFromFile(file));
            }
        }
        #endregion
    }
}
