/*
 * Turns a JSON description of a Visual Basic snippet into a compiled library, runs it, and moves
 * variable values in and out through static fields. LoadJsonConf builds the object. It
 * deserializes the settings, names them by a hash of the JSON, and splits the variables by
 * direction. ExecuteCode loads the listed DLLs and, when no cached library exists yet, calls
 * CompileCodeLocal. That method removes excluded libraries, generates the wrapper source, compiles
 * it and writes the file. Every step reports failure as a returned message, and an empty string
 * means success. GenerateCode stores the count of wrapper lines in the shared
 * ClassVB.CodeOffsetLine, and compile errors are then reported against that offset.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;
using Microsoft.CodeAnalysis.VisualBasic;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web;

namespace InvokeCode
{
    public class ClassVBObject
    {
        /// <summary>
        /// Base for relative DLL paths and for the Library folder that holds compiled files.
        /// </summary>
        public string PathProject = "";

        /// <summary>
        /// The hash names both the cache file and the generated namespace. Identical JSON reuses
        /// one compiled library, and any change to the text, even whitespace, produces a new one.
        /// </summary>
        public string jsDataHash;

        public List<VBVariable> InParams = new List<VBVariable>();
        public List<VBVariable> OutParams = new List<VBVariable>();

        public JsonVB jsData;

        /// <summary>
        /// Matched as case-insensitive substrings against every DLL path and namespace before
        /// compiling.
        /// </summary>
        string[] ExcludeLibraries = new string[] { "System.Windows.Forms" };

        /// <summary>
        /// Returns null when the JSON deserializes to null or when any step throws, including a
        /// variable whose Direction is null.
        /// </summary>
        public static ClassVBObject LoadJsonConf(string valuejson, string pathProject)
        {
            try
            {
                ClassVBObject classCSharp = new ClassVBObject();
                classCSharp.PathProject = pathProject;

                // Entities are decoded first, so the hash below is taken over the decoded JSON.
                valuejson = HttpUtility.HtmlDecode(valuejson);
                classCSharp.jsData = Newtonsoft.Json.JsonConvert.DeserializeObject<JsonVB>(valuejson);
                if (classCSharp.jsData == null)
                   return null;
                // Fills what the JSON left out (collections, default namespaces), as Deserialize does.
                classCSharp.jsData.Initialize();

                classCSharp.jsDataHash = ClassSystem.ToMD5(valuejson).ToNamespace();

                foreach (var v in classCSharp.jsData.Variables)
                {
                    // Directions are compared case-insensitively. A variable that is neither "in"
                    // nor "out" is kept in neither list and never touches the generated fields.
                    var Dir = v.Direction.ToLower();
                    if (Dir == "in")
                        classCSharp.InParams.Add(v);
                    else if (Dir == "out")
                        classCSharp.OutParams.Add(v);
                }

                /* Retornar el parametro */
                return classCSharp;
            }
            catch
            {
                return null;
            }
        }

        public string ExecuteCode()
        {
            try
            {
                /* Nombre del archivo compilado */
                var fileCompiledDll = Path.Combine(PathProject, "Library", jsDataHash + ".lib");
                // The compiled library is cached as <PathProject>/Library/<hash>.lib.
                Directory.CreateDirectory(Path.GetDirectoryName(fileCompiledDll));

                /* Cargar librerias a la cache */
                foreach (var item in jsData.Dlls)
                {
                    var pathDll = item;
                    // Paths starting with a slash or backslash are kept as given and all others
                    // are joined to PathProject. A rooted path such as "C:\x.dll" also survives,
                    // because Path.Combine returns a rooted second argument unchanged.
                    if (!pathDll.StartsWith("/") && !pathDll.StartsWith("\\"))
                        pathDll = Path.Combine(PathProject, pathDll);

                    if (File.Exists(pathDll))
                    {
                        var byteDll = File.ReadAllBytes(pathDll);
                        // Loading from the file's bytes puts the assembly in the current domain
                        // without opening it by path. Listed files that do not exist are skipped
                        // silently.
                        var libAssembly = AppDomain.CurrentDomain.Load(byteDll);
                    }
                }

                // At most three passes. CompileCodeLocal writes the target file itself, so a
                // successful build usually ends the loop after the first pass, and a compile error
                // returns its message at once.
                int intento = 3;
                while (!File.Exists(fileCompiledDll))
                {
                    var messageCompiled = CompileCodeLocal(fileCompiledDll);
                    if (messageCompiled.Length > 0)
                        return messageCompiled;

                    /* En algunos casos el sistema bloquea temporalmente el archivo y se reintenta mover el archivo */
                    try
                    {
                        // A finished library left at "<target>.dll" is moved into place. If the
                        // move fails, the exception is swallowed and the pass simply counts
                        // against the three.
                        if (File.Exists(fileCompiledDll + ".dll"))
                            File.Move(fileCompiledDll + ".dll", fileCompiledDll);
                    }
                    catch { }
                    intento--;
                    if (intento == 0)
                        break;
                }

                if (!File.Exists(fileCompiledDll))
                    return "Error compile library";

                var assemblyBytes = File.ReadAllBytes(fileCompiledDll);
                // The name must match the Namespace and Class lines written by GenerateCode. If
                // the type is missing, GetType returns null and the next member access throws,
                // which the outer catch returns as a message.
                var sampleFunction = AppDomain.CurrentDomain.Load(assemblyBytes).GetType("InvokeCode" + jsDataHash + ".ExecuteCode");

                foreach (var v in InParams)
                {
                    // Only public static fields named by VBName are set, and a variable with no
                    // such field is skipped. A conversion failure stops the run before Execute and
                    // names the variable.
                    var f = sampleFunction.GetField(v.VBName, BindingFlags.Public | BindingFlags.Static);

                    if (f != null)
                      if (GetTypedValue(v, out object ov))
                          f.SetValue(null, ov);
                      else
                          return $"ERRORCONST_INVOKEVARTYPEERROR: {v.PSName} -> ({v.Type}){v.VBName}";
                }

                var response = sampleFunction.GetMethod("Execute").Invoke(null, null);

                // Formatting the result turns a null into an empty string. Any non-empty text,
                // whether a caught exception message or a value the user code returned, is treated
                // as an error, and out values are then not read.
                var msg = $"{response}";
                if (msg.Length > 0)
                    return msg;

                // Out values are copied straight from the fields with no conversion, and a
                // variable without a matching field keeps its previous Value.
                for (int i = 0; i < OutParams.Count; i++)
                {
                    var f = sampleFunction.GetField(OutParams[i].VBName, BindingFlags.Public | BindingFlags.Static);

                    if (f != null)
                      OutParams[i].Value = f.GetValue(null);
                }

                return "";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Returns "" after writing the library to fileCompiledDll, or else the first error
        /// message.
        /// </summary>
        public string CompileCodeLocal(string fileCompiledDll)
        {
            try
            {
                /* Agregar ensamblados dependientes */
                CorrectLibraries();

                // CorrectLibraries has already pruned jsData, so the Imports generated here and
                // the DLL list copied below both leave excluded entries out. GenerateCode must
                // also run before any diagnostic is formatted, because it sets the line offset.
                var codeGeneral = GenerateCode();

                /* Agregar las librerias proveenientes del scripting */
                var resources = jsData.Dlls.ToArray();

                /* Generar arbol de codigo */
                var sourceText = SourceText.From(codeGeneral);
                VisualBasicParseOptions options = VisualBasicParseOptions.Default.WithLanguageVersion(LanguageVersion.Latest);

                var tree = VisualBasicSyntaxTree.ParseText(sourceText, options);

                /* Ensabladors de referencia global */
                var references = new List<MetadataReference>();
                references.AddRange(ClassSystem.GetGlobalReferencesVB());

                /* Ensacladores del scripting */
                if (resources != null)
                    if (resources.Length > 0)
                    {
                        foreach (var resource in resources)
                        {
                            try
                            {
                                var pathDll = resource;
                                if (!pathDll.StartsWith("/") && !pathDll.StartsWith("\\"))
                                {
                                    // A relative path not found under PathProject falls back to
                                    // the bare file name, and any entry that still cannot be read
                                    // is dropped by the catch.
                                    pathDll = Path.Combine(PathProject, pathDll);

                                    if (!File.Exists(pathDll))
                                        pathDll = Path.GetFileName(pathDll);
                                }

                                references.Add(MetadataReference.CreateFromFile(pathDll));
                            }
                            catch { }
                        }
                    }

                /* Buscar ensamblados del principal */
                var assemblyCaller = Assembly.GetEntryAssembly();
                // The host program's own references are added so that the script can use its
                // types. GetEntryAssembly can be null in some hosts, in which case this step is
                // skipped.
                if (assemblyCaller != null)
                {
                    var entryDependicies = assemblyCaller.GetReferencedAssemblies().ToList();

                    foreach (var a in entryDependicies)
                        references.Add(MetadataReference.CreateFromFile(Assembly.Load(a).Location));
                }

                using (var ms = new MemoryStream())
                {
                    var names = Path.GetFileName(fileCompiledDll);
                    // With checkOverflow on, integer overflow in the script throws at run time,
                    // and the wrapper's Try returns that message.
                    var compilation = VisualBasicCompilation.Create(names, new[] { tree }, references, 
                        new VisualBasicCompilationOptions(
                        OutputKind.DynamicallyLinkedLibrary, 
                        optimizationLevel: OptimizationLevel.Release, 
                        checkOverflow: true));
                    var result = compilation.Emit(ms);

                    /* Advertencias y errores */
                    var failures = result.Diagnostics.Where(diagnostic => diagnostic.IsWarningAsError || diagnostic.Severity == DiagnosticSeverity.Error);
                    // Only the first error or warning-as-error is returned. It is shifted by
                    // CodeOffsetLine so that its line counts from the user's code.
                    if (failures.Count() > 0)
                    {
                        foreach (var diagnostic in failures)
                        { 
                          return diagnostic.ToString(ClassVB.CodeOffsetLine);
                        }
                    }

                    ms.Seek(0, SeekOrigin.Begin);
                    // The file is written only after a clean emit, so its existence is what tells
                    // ExecuteCode that a usable build is cached.
                    File.WriteAllBytes(fileCompiledDll, ms.ToArray());
                    return "";
                }
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }
      
        /// <summary>
        /// Removes entries from jsData in place. Stepping i back after RemoveAt rechecks the
        /// element that shifted into slot i. For example, ["a/System.Windows.Forms.dll",
        /// "System.Windows.Forms.Design.dll", "x.dll"] keeps only "x.dll".
        /// </summary>
        void CorrectLibraries()
        {
            foreach (var item in ExcludeLibraries)
            {
                var itemLower = item.ToLower();
                for (int i = 0; i < jsData.Dlls.Count; i++)
                {
                    if (jsData.Dlls[i].ToLower().Contains(itemLower))
                    {
                        jsData.Dlls.RemoveAt(i); i--;
                    }
                }
                for (int i = 0; i < jsData.Namespaces.Count; i++)
                {
                    if (jsData.Namespaces[i].ToLower().Contains(itemLower))
                    {
                        jsData.Namespaces.RemoveAt(i); i--;
                    }
                }
            }
        }

        string GenerateCode()
        {
            var codeList = new List<string>();
            /* Agregar los namesapace */
            foreach (var item in jsData.Namespaces)
            { 
                codeList.Add("Imports " + item);
            }

            codeList.Add("");

            // Global places the namespace at the top level, so the runtime type name is exactly
            // InvokeCode<hash>.ExecuteCode.
            codeList.Add("Namespace Global.InvokeCode" + jsDataHash);
            codeList.Add("Friend NotInheritable Class ExecuteCode");

            /* Variables globales */
            codeList.Add("'In parameters");

            foreach (VBVariable postFix in InParams)
            {
                // Type is inserted verbatim as VB source, so its spelling must be valid VB.
                codeList.Add($"Public Shared {postFix.VBName} As {postFix.Type} = Nothing");
            }

            codeList.Add("'Out parameters");

            foreach (VBVariable postFix in OutParams)
            {
                codeList.Add($"Public Shared {postFix.VBName} As {postFix.Type} = Nothing");
            }

            /* Crear la funcion */
            codeList.Add("");
            codeList.Add("Public Shared Function Execute() As String");
            // Exceptions thrown by the user code come back as text through the Catch below. Only
            // falling through to Return "" counts as success.
            codeList.Add("Try");

            ClassVB.CodeOffsetLine = codeList.Count;

            /* Agregar codigo */
            codeList.Add(jsData.Code);

            /* Cerrar funcion y clase */
            codeList.Add("Catch ex As Exception");
            codeList.Add("Return ex.Message");
            codeList.Add("End Try");
            codeList.Add("Return \"\"");
            codeList.Add("End Function");
            codeList.Add("End Class");
            codeList.Add("End Namespace");

            // The user code is added as one entry and may span several lines; only its starting
            // line matters for the offset.
            return string.Join(Environment.NewLine, codeList);
        }

        /// <summary>
        /// Both the C# and the VB type names are matched. Any type not matched here keeps its raw
        /// Value and is reported as success.
        /// </summary>
        bool GetTypedValue(VBVariable v, out object outobj)
        {
            // The raw value is the starting result, so any type not matched below returns it
            // unchanged.
            outobj = v.Value;
            try
            {
                // A null Type throws here, and the catch turns that into a conversion failure.
                string vtLower = v.Type.ToLower();

                if (vtLower == "string")
                {
                    if (ConverterTypedValue.ToString(v, out var objstring))
                    {
                        outobj = objstring;
                        return true;
                    }
                    else
                        return false;
                }
                else if (vtLower == "int" || vtLower == "integer")
                {
                    if (ConverterTypedValue.ToInt32(v, out var objstring))
                    {
                        outobj = objstring;
                        return true;
                    }
                    else
                        return false;
                }
                else if (vtLower == "bool" || vtLower == "boolean")
                {
                    if (ConverterTypedValue.ToBoolean(v, out var objstring))
                    {
                        outobj = objstring;
                        return true;
                    }
                    else
                        return false;
                }
                else if (vtLower == "float" || vtLower == "single")
                {
                    if (ConverterTypedValue.ToFloat(v, out var objstring))
                    {
                        outobj = objstring;
                        return true;
                    }
                    else
                        return false;
                }
                else if (vtLower == "decimal")
                {
                    if (ConverterTypedValue.ToDecimal(v, out var objstring))
                    {
                        outobj = objstring;
                        return true;
                    }
                    else
                        return false;
                }
                else if (vtLower == "datatable")
                {
                    if (ConverterTypedValue.ToDataTable(v, out var objstring))
                    {
                        outobj = objstring;
                        return true;
                    }
                    else
                        return false;
                }
                else if (vtLower == "hashtable")
                {
                    if (ConverterTypedValue.ToHashtable(v, out var objstring))
                    {
                        outobj = objstring;
                        return true;
                    }
                    else
                        return false;
                }
                else if (vtLower == "list<object>" || vtLower == "list(of object)")
                {
                    if (ConverterTypedValue.ToListObject(v, out var objstring))
                    {
                        outobj = objstring;
                        return true;
                    }
                    else
                        return false;
                }
                else if (vtLower == "list<string>" || vtLower == "list(of string)")
                {
                    if (ConverterTypedValue.ToListString(v, out var objstring))
                    {
                        outobj = objstring;
                        return true;
                    }
                    else
                        return false;
                }

                // Types outside the branches above, such as Double or Object, reach this point and
                // succeed with the raw value.
                return true;
            }
            catch { return false; }
        }
    }
}
