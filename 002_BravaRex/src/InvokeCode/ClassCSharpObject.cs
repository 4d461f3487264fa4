/*
 * Turns a JSON description of C# code, its namespaces, DLLs and typed variables into a static
 * Execute method. It compiles that method with Roslyn into a cached .lib file under the project's
 * Library folder, loads the file from bytes and invokes the method by reflection. LoadJsonConf
 * must run first, since it fills jsData, jsDataHash and the in and out lists that GenerateCode,
 * CompileCodeLocal and ExecuteCode all read. ExecuteCode compiles only when the cache file is
 * missing, converts inputs through GetTypedValue and copies outputs back into the variables.
 * CompileLibrary and RemoveLastLibrary find the same cache file by deriving its name from the JSON
 * the same way.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Text;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.Text;
using Newtonsoft.Json;
using Encoding = System.Text.Encoding;

namespace InvokeCode
{
    public class ClassCSharpObject
    {
        public string PathProject = "";
        /// <summary>
        /// Derived by LoadJsonConf from the decoded JSON text through
        /// ClassSystem.ToMD5(...).ToNamespace(). It is used both as the suffix of the generated
        /// namespace and as the cache file name, which CompileLibrary and RemoveLastLibrary compute
        /// the same way.
        /// </summary>
        public string jsDataHash;
        public JsonCSharp jsData;

        /// <summary>
        /// Filled in the order of jsData.Variables. That order fixes the parameter order of the
        /// generated Execute method and the slots of the argument array in ExecuteCode.
        /// </summary>
        public List<CSVariable> InParams = new List<CSVariable>();
        public List<CSVariable> OutParams = new List<CSVariable>();

        /// <summary>
        /// Decodes HTML entities, deserializes the text, then derives jsDataHash from the decoded
        /// text. Variables are sorted by a case-insensitive Direction, so "In" and "OUT" both
        /// match, while any other direction is left out of both lists. Any exception, such as a
        /// variable with a null Direction, makes the method return null.
        /// </summary>
        public static ClassCSharpObject LoadJsonConf(string valuejson, string pathProject)
        {
            try
            {
                ClassCSharpObject ret = new ClassCSharpObject();

                ret.PathProject = pathProject;

                valuejson = System.Web.HttpUtility.HtmlDecode(valuejson);
                ret.jsData = Newtonsoft.Json.JsonConvert.DeserializeObject<JsonCSharp>(valuejson);
                if (ret.jsData == null)
                    return null;
                // Fills what the JSON left out (collections, default namespaces), as Deserialize does.
                ret.jsData.Initialize();
                ret.jsDataHash = ClassSystem.ToMD5(valuejson).ToNamespace();
                foreach (CSVariable v in ret.jsData.Variables)
                {
                    string d = v.Direction.ToLower();
                    if (d == "in")
                        ret.InParams.Add(v);
                    else if (d == "out")
                        ret.OutParams.Add(v);
                }
                return ret;
            }
            catch { }
            return null;
        }

        /// <summary>
        /// CorrectLibraries drops every DLL and namespace entry whose text contains one of these
        /// names, compared case-insensitively, before compiling.
        /// </summary>
        string[] ExcludeLibraries = new string[]
        {
            "System.Windows.Forms"
        };

        /// <summary>
        /// Returns an empty string on success. Otherwise it returns a message: a compile
        /// diagnostic, a conversion error, the text the generated Execute returned, or an exception
        /// message. Out values are written back only when Execute returned an empty string.
        /// </summary>
        public string ExecuteCode()
        {
            try
            {
                // The cache file is named after jsDataHash, so a configuration whose derived name
                // matches reuses the library compiled by an earlier call.
                string fileCompiledDll = System.IO.Path.Combine(PathProject, "Library", jsDataHash + ".lib");
                System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(fileCompiledDll));

                // Each configured DLL is read as bytes and loaded into the current AppDomain.
                // Paths not starting with a slash or backslash are resolved against PathProject.
                // Missing or unloadable files are skipped silently.
                foreach (string dll in jsData.Dlls)
                {
                    try
                    {
                        string fileDll = dll;
                        if (!fileDll.StartsWith("/") && !fileDll.StartsWith("\\"))
                            fileDll = System.IO.Path.Combine(PathProject, fileDll);
                        if (System.IO.File.Exists(fileDll))
                        {
                            byte[] arr = System.IO.File.ReadAllBytes(fileDll);
                            AppDomain.CurrentDomain.Load(arr);
                        }
                    }
                    catch { }
                }

                // Compiles at most three times while the cache file is still missing. A non-empty
                // message from CompileCodeLocal ends the call at once with that message.
                int attempts = 3;
                while (!System.IO.File.Exists(fileCompiledDll))
                {
                    string messageCompiled = CompileCodeLocal(fileCompiledDll);
                    if (messageCompiled.Length > 0)
                        return messageCompiled;

                    // In some cases, CSharpCompilation generates an extra unnecessary extension DLL, which should be ignored
                    try
                    {
                        if (System.IO.File.Exists(fileCompiledDll + ".dll"))
                            System.IO.File.Move(fileCompiledDll + ".dll", fileCompiledDll);
                    }
                    catch { }

                    attempts--;
                    if (attempts == 0) break;
                }
                if (!System.IO.File.Exists(fileCompiledDll))
                    return "Error compile library";

                // Loading from a byte array keeps no handle on the file, so CompileLibrary or
                // RemoveLastLibrary can later delete it.
                byte[] arrCode = System.IO.File.ReadAllBytes(fileCompiledDll);
                Assembly PlatformAssembly = AppDomain.CurrentDomain.Load(arrCode);

                List<Object> mParams = new List<Object>();
                // A value that GetTypedValue cannot convert stops the call with an error naming
                // the variable, its declared type and its C# name.
                foreach (CSVariable v in InParams)
                {
                    if (GetTypedValue(v, out object s))
                    {
                        mParams.Add(s);
                    }
                    else
                        return "ERRORCONST_INVOKEVARTYPEERROR: " + v.PSName + " -> (" + v.Type + ")" + v.CSName;
                }

                int countinparams = mParams.Count;
                // Out slots start as null. MethodBase.Invoke writes the values assigned to out
                // parameters back into arrParam, after the countinparams input slots. Example: two
                // inputs and one output give an array of length 3, with the output read from index
                // 2.
                foreach (CSVariable v in OutParams)
                {
                    mParams.Add(null);
                }
                object[] arrParam = mParams.ToArray();

                // The type name matches the namespace and class that GenerateCode emits. Execute
                // is static, so the invoke target is null.
                object ret = PlatformAssembly.GetType($"InvokeCode{jsDataHash}.ExecuteCode").GetMethod("Execute").Invoke(null, arrParam);
                // Interpolating a null result also yields an empty string, and only an empty
                // string counts as success here.
                string invokeresult = $"{ret}";
                if (invokeresult.Length > 0)
                    return invokeresult;

                for (int i = 0; i < OutParams.Count; i++)
                {
                    if (i + countinparams >= arrParam.Length) break;
                    OutParams[i].Value = arrParam[i + countinparams];
                }

                return "";
            }
            catch (Exception ex)
            {
                return ex.Message;

            }
        }

        /// <summary>
        /// Generates the source and compiles it in memory with the latest language version. The
        /// assembly is written to fileCompiledDll only when no error or warning-as-error is
        /// reported. Returns the first such diagnostic, formatted with the line offset GenerateCode
        /// stored, or an exception message, or an empty string on success.
        /// </summary>
        public string CompileCodeLocal(string fileCompiledDll)
        {
            try
            {
                // Must run before GenerateCode and before codedll is taken, because it removes
                // excluded entries from the lists both of them read.
                CorrectLibraries();

                string code = GenerateCode();

                string[] codedll = jsData.Dlls.ToArray();

                var sourceCodeText = SourceText.From(code);
                // Save 'CSharpParseOptions' object to be used by the Syntax Tree
                CSharpParseOptions options = CSharpParseOptions.Default.WithLanguageVersion(LanguageVersion.Latest);
                // Create Syntax Tree
                SyntaxTree syntaxTree = SyntaxFactory.ParseSyntaxTree(sourceCodeText, options);

                // Create the reference
                List<MetadataReference> references = new List<MetadataReference>();
                references.AddRange(ClassSystem.GetGlobalReferencesCSharp());

                // Relative DLL paths are tried under PathProject first. When no file exists there,
                // the bare file name is used instead. A reference that cannot be created is
                // skipped.
                if (codedll != null && codedll.Length > 0)
                {
                    foreach (string dll in codedll)
                    {
                        try
                        {
                            string fileDll = dll;
                            if (!fileDll.StartsWith("/") && !fileDll.StartsWith("\\"))
                            {
                                fileDll = System.IO.Path.Combine(PathProject, fileDll);
                                if (!System.IO.File.Exists(fileDll))
                                    fileDll = System.IO.Path.GetFileName(fileDll);
                            }
                            references.Add(MetadataReference.CreateFromFile(fileDll));
                        }
                        catch { }
                    }
                }

                // Each assembly referenced by the entry assembly is also added as a reference.
                // This step is skipped when there is no entry assembly.
                var entryAssembly = Assembly.GetEntryAssembly();
                if (entryAssembly != null)
                    entryAssembly.GetReferencedAssemblies().ToList().ForEach(a => references.Add(MetadataReference.CreateFromFile(Assembly.Load(a).Location)));

                // Create the compilation
                using (var ms = new MemoryStream())
                {
                    // Compilation creation
                    var result = CSharpCompilation.Create(
                        System.IO.Path.GetFileName(fileCompiledDll),
                        new[] { syntaxTree },
                        references,
                        new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary,
                            optimizationLevel: OptimizationLevel.Release, assemblyIdentityComparer: DesktopAssemblyIdentityComparer.Default)).Emit(ms);

                    // Warnings promoted to errors count as failures too. The loop returns on its
                    // first pass, so only the first failure is reported.
                    IEnumerable<Diagnostic> failures = result.Diagnostics.Where(diagnostic => diagnostic.IsWarningAsError || diagnostic.Severity == DiagnosticSeverity.Error);
                    if (failures.Count() > 0)
                    {
                        foreach (var diagnostic in failures)
                            return diagnostic.ToString(ClassCSharp.CodeOffsetLine);
                    }

                    ms.Seek(0, SeekOrigin.Begin);
                    System.IO.File.WriteAllBytes(fileCompiledDll, ms.ToArray());

                    return "";
                }
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Removes, in place, every DLL and namespace entry whose lower-cased text contains an
        /// excluded name. After RemoveAt the index steps back, so the entry that moved into slot i
        /// is checked too. With Dlls ["System.Windows.Forms.dll", "a.dll"], the first is removed, i
        /// goes to -1 and then 0, and "a.dll" is examined and kept.
        /// </summary>
        private void CorrectLibraries()
        {
            foreach (string s in ExcludeLibraries)
            {
                string excluded = s.ToLower();
                for (int i = 0; i < jsData.Dlls.Count; i++)
                {
                    if (jsData.Dlls[i].ToLower().Contains(excluded))
                    {
                        jsData.Dlls.RemoveAt(i);
                        i--;
                    }
                }
                for (int i = 0; i < jsData.Namespaces.Count; i++)
                {
                    if (jsData.Namespaces[i].ToLower().Contains(excluded))
                    {
                        jsData.Namespaces.RemoveAt(i);
                        i--;
                    }
                }
            }
        }

        /// <summary>
        /// Wraps the configured code in a static Execute method that returns string. In parameters
        /// come first, then out parameters, each written as declared type and C# name. Example:
        /// inputs int a and string b with output DataTable t give Execute(int a, string b, out
        /// DataTable t).
        /// </summary>
        private string GenerateCode()
        {
            StringBuilder sparams = new StringBuilder();
            foreach (CSVariable v in InParams)
            {
                if (sparams.Length > 0) sparams.Append(", ");
                sparams.Append($"{v.Type} {v.CSName}");
            }
            foreach (CSVariable v in OutParams)
            {
                if (sparams.Length > 0) sparams.Append(", ");
                sparams.Append($"out {v.Type} {v.CSName}");
            }

            List<string> lines = new List<string>();
            foreach (string ns in jsData.Namespaces)
                lines.Add("using " + ns + ";");
            lines.Add("");
            lines.Add("namespace " + $"InvokeCode{jsDataHash} {{");
            lines.Add("public static class ExecuteCode {");
            lines.Add($"public static string Execute({sparams})");
            lines.Add("{");

            // Each out parameter is assigned a default first, because C# requires out parameters
            // to be assigned on every return path, including the catch that returns the exception
            // message.
            foreach (CSVariable v in OutParams)
                lines.Add(v.CSName + " = default(" + v.Type + ");");

            // The user code runs inside try. An exception becomes the returned message, and
            // falling through returns an empty string, which ExecuteCode treats as success.
            lines.Add("try{");
            // Records how many lines precede the user code, for formatting diagnostics. Example:
            // two usings, the blank line, four header lines, one out default and the try line make
            // 9.
            ClassCSharp.CodeOffsetLine = lines.Count;
            lines.Add(jsData.Code);
            lines.Add("}catch(Exception _ex){ return _ex.Message; } return \"\";}}}");

            return String.Join(Environment.NewLine, lines);
        }

        /// <summary>
        /// Converts the raw Value to the type named by Type, compared case-insensitively, through
        /// ConverterTypedValue. Returns false when a converter fails or throws. A type name not
        /// listed here, such as double, passes the raw Value through unchanged and counts as
        /// success.
        /// </summary>
        private bool GetTypedValue(CSVariable v, out object outobj)
        {
            outobj = v.Value;
            try
            {
                string typeName = v.Type.ToLower();
                if (typeName == "string")
                {
                    if (ConverterTypedValue.ToString(v, out string s))
                    {
                        outobj = s;
                        return true;
                    }
                    else return false;
                }

                if (typeName == "int")
                {
                    if (ConverterTypedValue.ToInt32(v, out int i))
                    {
                        outobj = i;
                        return true;
                    }
                    else return false;
                }

                if (typeName == "bool")
                {
                    if (ConverterTypedValue.ToBoolean(v, out bool b))
                    {
                        outobj = b;
                        return true;
                    }
                    else return false;
                }

                if (typeName == "float")
                {
                    if (ConverterTypedValue.ToFloat(v, out float f))
                    {
                        outobj = f;
                        return true;
                    }
                    else return false;
                }

                if (typeName == "decimal")
                {
                    if (ConverterTypedValue.ToDecimal(v, out decimal d))
                    {
                        outobj = d;
                        return true;
                    }
                    else return false;
                }

                if (typeName == "datatable")
                {
                    if (ConverterTypedValue.ToDataTable(v, out DataTable dt))
                    {
                        outobj = dt;
                        return true;
                    }
                    else return false;
                }

                if (typeName == "hashtable")
                {
                    if (ConverterTypedValue.ToHashtable(v, out Hashtable ht))
                    {
                        outobj = ht;
                        return true;
                    }
                    else return false;
                }

                if (typeName == "list<object>")
                {
                    if (ConverterTypedValue.ToListObject(v, out List<object> lo))
                    {
                        outobj = lo;
                        return true;
                    }
                    else return false;
                }

                if (typeName == "list<string>")
                {
                    if (ConverterTypedValue.ToListString(v, out List<string> ls))
                    {
                        outobj = ls;
                        return true;
                    }
                    else return false;
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Forces a rebuild by deleting the cache file for this configuration and compiling it
        /// again. Compile messages are discarded. A configuration LoadJsonConf cannot read ends in
        /// a caught exception, and nothing is compiled.
        /// </summary>
        public static void CompileLibrary(string jsonConf, string pathProject)
        {
            try
            {
                // LoadJsonConf decodes the text itself, so it gets the text as given.
                string hash = ClassSystem.ToMD5(System.Web.HttpUtility.HtmlDecode(jsonConf)).ToNamespace();

                string fileCompiledDll = System.IO.Path.Combine(pathProject, "Library", hash + ".lib");

                System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(fileCompiledDll));
                if (System.IO.File.Exists(fileCompiledDll)) System.IO.File.Delete(fileCompiledDll);

                ClassCSharpObject.LoadJsonConf(jsonConf, pathProject).CompileCodeLocal(fileCompiledDll);
            }
            catch { }
        }

        /// <summary>
        /// Deletes the cached library, whose name is derived as in LoadJsonConf, so the next
        /// ExecuteCode compiles afresh. A missing file is not an error.
        /// </summary>
        public static void RemoveLastLibrary(string jsonConf, string pathProject)
        {
            try
            {
                jsonConf = System.Web.HttpUtility.HtmlDecode(jsonConf);
                string hash = ClassSystem.ToMD5(jsonConf).ToNamespace();

                string fileCompiledDll = System.IO.Path.Combine(pathProject, "Library", hash + ".lib");

                if (System.IO.File.Exists(fileCompiledDll)) System.IO.File.Delete(fileCompiledDll);
            }
            catch { }
        }
    }
}
