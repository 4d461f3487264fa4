/*
 * Runs a user's Python snippet from C#. A JSON configuration is decoded into input and output
 * variables. A C# wrapper that hosts Python through Python.Runtime is generated, compiled with
 * Roslyn into a library cached under the project's Library folder, then loaded and invoked by
 * reflection. LoadJsonConf must come first, since it fills jsData, jsDataHash and the parameter
 * lists that GenerateCode, CreateCodePython and ExecuteCode all read. ExecuteCode finds the native
 * libpython, compiles only when no library exists yet for this configuration hash, wraps the
 * snippet in a Python class, converts the inputs and copies the out arguments back into OutParams,
 * returning an empty string on success and a message otherwise.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Text;
using Newtonsoft.Json;

namespace InvokeCode
{
    public class ClassPythonObject
    {
		/// <summary>
		/// Result of CheckVersionPython. PythonSo holds the path of the native libpython shared
		/// library or, when the search failed, a message beginning with ERROR. LibPython holds the
		/// path of Python.Runtime.dll, which is loaded at run time and also given to the compiler
		/// as a reference.
		/// </summary>
		public class VersionPython
        {
            public string PythonSo { get; set; } = "";
            public string LibPython { get; set; } = "";
        }

        /// <summary>
        /// Root under which compiled libraries are cached, in its Library folder, and against which
        /// relative reference paths are resolved.
        /// </summary>
        public string PathProject = "";
        /// <summary>
        /// Derived from the decoded JSON text. It names both the cached library file and the
        /// generated namespace, so an identical configuration reuses an already compiled library
        /// and a changed one gets a new file.
        /// </summary>
        public string jsDataHash;
        public JsonPython jsData;
        /// <summary>
        /// Filled by splitting the variables on Direction in LoadJsonConf. The order of each list
        /// fixes the order of the generated Execute parameters and of the reflection argument
        /// array, so neither list may be reordered between compiling and invoking.
        /// </summary>
        public List<PythonVariable> InParams = new List<PythonVariable>();
        public List<PythonVariable> OutParams = new List<PythonVariable>();
        
        /// <summary>
        /// Python names of the inputs, used both as the parameters of start and as the argument
        /// names in the generated call to it.
        /// </summary>
        public List<string> Code_InParams = new List<string>();
        /// <summary>
        /// One generated C# statement per output, reading the Python global of the same name from
        /// the scope after start returns.
        /// </summary>
        public List<string> Code_OutParams = new List<string>();

        /// <summary>
        /// Builds a ready object from configuration text that may arrive HTML-encoded. Returns null
        /// when the JSON deserializes to null or when any step throws, so callers must check for
        /// null before calling ExecuteCode. A Direction of "in", in any letter case, makes an
        /// input; every other value makes an output.
        /// </summary>
        public static ClassPythonObject LoadJsonConf(string valuejson, string pathProject)
        {
            try
            {
                ClassPythonObject objReturn = new ClassPythonObject();
                objReturn.PathProject = pathProject;

                // Decoding happens before both deserialization and hashing, so an encoded copy and
                // a plain copy of the same JSON map to the same library.
                valuejson = System.Web.HttpUtility.HtmlDecode(valuejson);
                objReturn.jsData = JsonConvert.DeserializeObject<JsonPython>(valuejson);
                if (objReturn.jsData == null)
                {
                    return null;
                }
                // Fills what the JSON left out (collections, default namespaces), as Deserialize does.
                objReturn.jsData.Initialize();

                //OBTEM NOME DA DLL
                objReturn.jsDataHash = ClassSystem.ToMD5(valuejson).ToNamespace();

                foreach (var p in objReturn.jsData.Variables)
                {
                    if (p.Direction.ToLower() == "in")
                    {
                        objReturn.InParams.Add(p);
                    }
                    else
                    {
                        objReturn.OutParams.Add(p);
                    }
                }
            
                foreach (var v in objReturn.InParams)
                {
                    objReturn.Code_InParams.Add(v.PythonName);
                }

                foreach(var v in objReturn.OutParams)
                {
                    string code = GetCodeOutParam(v);
                    objReturn.Code_OutParams.Add(code);
                }

                return objReturn;
            }
            catch {}
            return null;
        }

        /// <summary>
        /// Returns the C# line that pulls one output out of the Python scope. Lists are fetched as
        /// arrays and turned into a List with Linq; every other type is cast to v.Type as written.
        /// Example: a variable total of type int yields total =
        /// (int)scope.Get("total").AsManagedObject(typeof(int)); The type match ignores case, but
        /// the original spelling goes into the generated code, so it must be a valid C# type name
        /// there.
        /// </summary>
        private static string GetCodeOutParam(PythonVariable v)
        {
            string paramType = v.Type.ToLower();
            if (paramType == "list<object>")
            {
                return v.PythonName + " = ((object[])scope.Get(\"" + v.PythonName + "\").AsManagedObject(typeof(object[]))).ToList();";
            }
            else if (paramType == "list<string>")
            {
                return v.PythonName + " = ((string[])scope.Get(\"" + v.PythonName + "\").AsManagedObject(typeof(string[]))).ToList();";
            }
            return v.PythonName + " = (" + v.Type + ")scope.Get(\"" + v.PythonName + "\").AsManagedObject(typeof(" + v.Type + "));";
        }

        /// <summary>
        /// Runs the configured snippet and fills the Value of each output. Returns an empty string
        /// on success. Otherwise it returns a message for missing Python, a compile error, a failed
        /// input conversion, the Python exception text, or an exception with its stack trace.
        /// </summary>
        public string ExecuteCode()
        {
            try
            {
                //NOME DA DLL
                string fileDll = Path.Combine(PathProject, "Library", jsDataHash + ".lib");
                // The .lib file is named after the configuration hash and sits in the project's
                // Library folder; its presence marks the configuration as already compiled. Its
                // folder is created before the compile writes to it.
                Directory.CreateDirectory(Path.GetDirectoryName(fileDll));

                //VERIFICA SE TEM PYTHON
                VersionPython version = CheckVersionPython();
                // CheckVersionPython returns null only when it throws. A failed library search
                // comes back instead as PythonSo text starting with ERROR, which is returned to
                // the caller as it is.
                if (version == null)
                {
                    return "Python not found.";
                }
                if (version.PythonSo.StartsWith("ERROR"))
                {
                    return version.PythonSo;
                }

                //CARREGA DLL DO PYTHON
                var library = File.ReadAllBytes(version.LibPython);
                // Python.Runtime is loaded from its bytes into the current domain before the
                // compiled library that references it is loaded.
                AppDomain.CurrentDomain.Load(library);


                //SE NAO EXISTE DLL, COMPILA
                int cont = 3;
                // The loop runs at most three times. It stops early once the .lib file exists, and
                // returns at once with the compiler's message if a compilation fails.
                while (!File.Exists(fileDll))
                {
                    //COMPILA
                    string ret = CompileCodeLocal(fileDll, version);
                    if (ret.Length > 0)
                    {
                        return ret;
                    }

                    //PHOTON - WORKAROUND
                    try
                    {
                        // If the library was written with an extra .dll extension, it is renamed
                        // to the expected name so the File.Exists checks find it. A failed rename
                        // is ignored and the loop tries again.
                        if (File.Exists(fileDll + ".dll"))
                        {
                            File.Move(fileDll + ".dll", fileDll);
                        }
                    }
                    catch { }

                    //VALIDA LEITURA
                    cont--;
                    if (cont == 0)
                    {
                        break;
                    }
                }
                // After three attempts without the file, the call gives up with a fixed message.
                if (!File.Exists(fileDll))
                {
                    return "Error compile library";
                }

                //LE DLL COMPILADA
                var data = File.ReadAllBytes(fileDll);
                // Reading the bytes and loading from memory leaves the .lib file itself unlocked
                // on disk.
                var assembly = AppDomain.CurrentDomain.Load(data);

                List<object> paraminvoke = new List<object>();
                // Argument slot 0 is the Python source, matching the generated Execute's first
                // parameter codeScript; the inputs follow in InParams order. CreateCodePython also
                // sets ClassPython.CodeOffsetLine, which is used below to correct line numbers.
                string codePython = CreateCodePython();
                paraminvoke.Add(codePython);
                // When the marker file checked by IsLorrotixTest exists, the generated Python is
                // also written to the work-data folder.
                if (IsLorrotixTest())
                {
                    File.WriteAllText(Path.Combine(GetPathWorkData(), jsDataHash + "_code.py"), codePython);
                }
                foreach (var p in InParams)
                {
                    // An input whose value can not be converted to its declared type stops the run
                    // before anything is invoked. The message reports its PSName, type and Python
                    // name.
                    if (GetTypedValue(p, out object parama))
                    {
                        paraminvoke.Add(parama);
                    }
                    else
                    {
                        return "ERRORCONST_INVOKEVARTYPEERROR: " + p.PSName + " -> " + "(" + p.Type + ")" + p.PythonName;
                    }
                }

                // The stdout entry is appended only after the library has been generated and the
                // Python built. GenerateCode writes out string __PythonStdout itself, and
                // CreateCodePython must not declare it global. Appending it here gives OutParams
                // one slot for every out parameter of Execute, including the last.
                OutParams.Add(new PythonVariable() { PSName = "__PythonStdout", PythonName = "__PythonStdout", Direction = "Out", Type = "string", Value = "" });

                // start is the index of the first out slot, which is 1 plus the number of inputs.
                // Example: two inputs and one output give slots [code, in1, in2, out1, stdout]
                // with start = 3.
                var start = paraminvoke.Count;

                foreach (var p in OutParams)
                {
                    // Null placeholders stand in for the out arguments. Reflection writes the
                    // values the method assigned back into this same array.
                    paraminvoke.Add(null);
                }

                var arguments = paraminvoke.ToArray();
                // The method is static, so the first Invoke argument is not used as a target. The
                // type name must match the namespace and class written by GenerateCode.
                var retorno1 = assembly
                    .GetType("InvokeCode" + jsDataHash + ".ExecuteCode")
                    .GetMethod("Execute")
                    .Invoke(assembly, arguments);
                
                var retornoStr = $"{retorno1}";
                if (retornoStr.Length > 0)
                {
                    // Python counts lines of the generated class; the user's code starts after
                    // ClassPython.CodeOffsetLine of them.
                    return System.Text.RegularExpressions.Regex.Replace(retornoStr, @"line (\d+)", m => "line " + (int.Parse(m.Groups[1].Value) - ClassPython.CodeOffsetLine));
                }

                // Copies the outputs back by position. In the example above, OutParams[0] gets
                // arguments[3] and the stdout entry gets arguments[4]. The bound check stops the
                // copy if OutParams holds more entries than there are slots.
                for (int i = 0; i < OutParams.Count; i++)
                {
                    if (i + start >= arguments.Length)
                    {
                        break;
                    }
                    OutParams[i].Value = arguments[i + start];
                }

                return "";
            }
            catch (Exception erro)
            {
                // Any exception, including a missing generated type or a reflection failure, is
                // returned as text with its stack trace instead of being thrown.
                return erro.Message + " : " + erro.StackTrace;
            }
        }


		/// <summary>
		/// Generates the C# wrapper, compiles it in memory with Roslyn and writes the assembly to
		/// fileCompiledDll. Returns an empty string on success, otherwise the first compiler error
		/// or an exception message. Nothing is written when compilation fails. A null version is
		/// looked up again.
		/// </summary>
		public string CompileCodeLocal(string fileCompiledDll, VersionPython version)
		{
			try
            {
                if (version == null)
                {
                    version = CheckVersionPython();
                }

                //GENERATE CODE
                var code = GenerateCode(version.PythonSo);
                // With the marker file present, the generated C# is kept in the work-data folder.
                if (IsLorrotixTest())
                {
                    File.WriteAllText(Path.Combine(GetPathWorkData(), jsDataHash + "_code.cs"), code);
                }

                // The only extra reference is Python.Runtime.dll, whose types the generated code
                // uses.
                var assemblyPath = new[]
                {
                    version.LibPython
                };

                var thisAssembly = Assembly.GetEntryAssembly();

                //References    
                var sourceString = Microsoft.CodeAnalysis.Text.SourceText.From(code, null);
                var parseOptions = Microsoft.CodeAnalysis.CSharp.CSharpParseOptions.Default.WithLanguageVersion(Microsoft.CodeAnalysis.CSharp.LanguageVersion.Latest);
                var syntaxTree = Microsoft.CodeAnalysis.CSharp.SyntaxFactory.ParseSyntaxTree(sourceString, parseOptions);

                //ADD GLOBAL AMBIENTE REFERENCES
                var references = new List<Microsoft.CodeAnalysis.MetadataReference>();
                references.AddRange(ClassSystem.GetGlobalReferencesPython());

                if (assemblyPath != null && assemblyPath.Length > 0)
                {
                    foreach (var path in assemblyPath)
                    {
                        try
                        {
                            string pathRef = path;
                            // A path that does not start with a slash or backslash is taken as
                            // relative to PathProject. If no such file exists there, only the bare
                            // file name is kept. A reference that can not be created is skipped.
                            if (!pathRef.StartsWith("/") && !pathRef.StartsWith("\\"))
                            {
                                pathRef = Path.Combine(PathProject, pathRef);
                                if (!File.Exists(pathRef))
                                {
                                    pathRef = Path.GetFileName(pathRef);
                                }
                            }
                            references.Add(Microsoft.CodeAnalysis.MetadataReference.CreateFromFile(pathRef));
                        }
                        catch
                        {

                        }
                    }
                }

                if (thisAssembly == null)
                {
                    // Assembly was probably loaded from memory as byte array, so there is no entry assembly.
                }
                else
                {
                    // Every assembly referenced by the entry assembly is added through its loaded
                    // location. This is skipped when there is no entry assembly.
                    thisAssembly.GetReferencedAssemblies().ToList()
                        .ForEach(a => references.Add(Microsoft.CodeAnalysis.MetadataReference.CreateFromFile(Assembly.Load(a).Location)));
                }

                using (var ms = new MemoryStream())
                {
                    // The assembly is named after the target file and built as a release-optimized
                    // library for any CPU, with nullable annotations off.
                    var cSharpCompilation = Microsoft.CodeAnalysis.CSharp.CSharpCompilation.Create(
                    Path.GetFileName(fileCompiledDll),
                    new[] { syntaxTree },
                    references: references,
                    new Microsoft.CodeAnalysis.CSharp.CSharpCompilationOptions(Microsoft.CodeAnalysis.OutputKind.DynamicallyLinkedLibrary, false, null, null, null, null, Microsoft.CodeAnalysis.OptimizationLevel.Release, false, false, null, null, default, null, Microsoft.CodeAnalysis.Platform.AnyCpu, Microsoft.CodeAnalysis.ReportDiagnostic.Default, 4, null, true, false, null, null, null, Microsoft.CodeAnalysis.DesktopAssemblyIdentityComparer.Default, null, false, Microsoft.CodeAnalysis.MetadataImportOptions.Public, Microsoft.CodeAnalysis.NullableContextOptions.Disable));

                    var compilationResult = cSharpCompilation.Emit(ms);

                    // Warnings promoted to errors count as failures too. Only the first failure is
                    // returned, formatted with ClassCSharp.CodeOffsetLine.
                    var compilationErrors = compilationResult.Diagnostics.Where(diagnostic => diagnostic.IsWarningAsError || diagnostic.Severity == Microsoft.CodeAnalysis.DiagnosticSeverity.Error).ToList();
                    if (compilationErrors.Count() > 0)
                    {
                        foreach (Microsoft.CodeAnalysis.Diagnostic diagnostic in compilationErrors)
                        {
                            return diagnostic.ToString(ClassCSharp.CodeOffsetLine);
                        }
                    }

                    ms.Seek(0, SeekOrigin.Begin);
                    File.WriteAllBytes(fileCompiledDll, ms.ToArray());
                }
                return "";
			}
			catch (Exception erro)
			{
                return erro.Message;
			}
		}

		/// <summary>
		/// Folder for diagnostic dumps under the user's application-data folder, created if
		/// missing. The system temp folder is used if that fails.
		/// </summary>
		private string GetPathWorkData()
        {
            try
            {
                string pathData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "sherpa-rpa-data", "workdata");
                Directory.CreateDirectory(pathData);
                return pathData;
            }
            catch
            {
                return Path.GetTempPath();
            }
        }

		/// <summary>
		/// True only when the marker file lorrotix.test exists in the application-data folder used
		/// by this class; any error counts as false. It gates every diagnostic dump in this class.
		/// </summary>
		private bool IsLorrotixTest()
        {
			try
			{
                return File.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "sherpa-rpa-data", "lorrotix.test"));
			}
            catch
            {
                return false;
            }
        }

		/// <summary>
		/// Builds the C# source that is compiled into the cached library: a static ExecuteCode
		/// class in namespace InvokeCode plus the hash, where Execute runs the snippet and Verify
		/// only loads it. PythonSo is written into the source, so the native library path is fixed
		/// at compile time for that configuration.
		/// </summary>
		private string GenerateCode(string PythonSo)
        {
			StringBuilder sparams = new StringBuilder();
            // The list always starts with codeScript, so the length checks below always add a
            // separator. Example: an input name of type string and an output count of type int
            // give string codeScript, string name, out int count, out string __PythonStdout.
            sparams.Append("string codeScript");
            foreach (var v in InParams)
            {
                if (sparams.Length > 0)
                {
                    sparams.Append(", ");
                }
                sparams.Append($"{v.Type} {v.PythonName}");
            }
            foreach (var v in OutParams)
            {
                if (sparams.Length > 0)
                {
                    sparams.Append(", ");
                }
                sparams.Append($"out {v.Type} {v.PythonName}");
            }
            if (sparams.Length > 0)
            {
                sparams.Append(", ");
            }
            sparams.Append($"out string __PythonStdout");

            var linesCode = new List<string>();
            linesCode.Add("using System;");
            linesCode.Add("using Python.Runtime;");
            linesCode.Add("using System.Collections;");
            linesCode.Add("using System.Collections.Generic;");
            linesCode.Add("using System.Data;");
            linesCode.Add("using System.Linq;");
            linesCode.Add("");
            linesCode.Add("namespace InvokeCode" + jsDataHash + " {");
            linesCode.Add("public static class ExecuteCode {");
            linesCode.Add($"public static string Execute({sparams.ToString()})");
            linesCode.Add("{");

            linesCode.Add("__PythonStdout = \"\";");
            // Every out parameter gets a default first. The generated catch block returns early,
            // and C# requires out parameters to be assigned on every path.
            foreach (var v in OutParams)
            {
                linesCode.Add(v.PythonName + " = default(" + v.Type + ");");
            }

            // The outer try turns any exception into the returned message. The inner try ignores
            // failures while setting up and starting the engine, so a later error in the GIL block
            // is what gets reported.
            linesCode.Add("try{");
            linesCode.Add("try{");
            linesCode.Add("Runtime.PythonDLL = @\"" + PythonSo + "\";");
            string pypath = jsData.PythonPath.Trim();
            string pyProjectPath = jsData.ProjectPath.Trim();
            // Path setup is generated only when a Python path is configured; otherwise no
            // environment variables are set.
            if (pypath.Length > 0)
            {
                linesCode.AddRange(GetInitializePythonPath(pypath, pyProjectPath));
            }

            linesCode.Add("PythonEngine.Initialize();");
            linesCode.Add("PythonEngine.BeginAllowThreads();");
            linesCode.Add("} catch{}");
            // All Python work happens while the GIL is held, in a fresh scope that is disposed at
            // the end.
            linesCode.Add("using (Py.GIL()) { using (var scope = Py.CreateScope()) {");
            linesCode.Add("dynamic sys = Py.Import(\"sys\");");
            // stdout and stderr are replaced by in-memory buffers before the snippet runs. With a
            // project path, the working directory also changes to it, with backslashes doubled for
            // the generated C# string literal.
            if (pyProjectPath.Length > 0)
            {
                linesCode.Add("string codeToRedirectOutput = \"import sys\\nimport os\\nfrom io import StringIO\\nsys.stdout = mystdout = StringIO()\\nsys.stdout.flush()\\nsys.stderr = mystderr = StringIO()\\nsys.stderr.flush()\\nos.chdir('" + pyProjectPath.Replace("\\", "\\\\") + "')\\n\";");
            }
            else
            {
                linesCode.Add("string codeToRedirectOutput = \"import sys\\nfrom io import StringIO\\nsys.stdout = mystdout = StringIO()\\nsys.stdout.flush()\\nsys.stderr = mystderr = StringIO()\\nsys.stderr.flush()\\n\";");
            }

            linesCode.Add("PythonEngine.Exec(codeToRedirectOutput);");
            // Running codeScript defines SherpaRPAClass in the scope. An instance is made and
            // start is called with the C# input parameters, passed under their Python names. The
            // Code_OutParams lines then read back the globals that start assigned.
            linesCode.Add("scope.Exec(codeScript);");
            linesCode.Add("var thisClass = (scope as dynamic).SherpaRPAClass();");

            linesCode.Add("PyObject pyResult = thisClass.start(" + string.Join(",", Code_InParams) + ");");

            linesCode.Add(string.Join(Environment.NewLine, Code_OutParams));
            // Only stdout is returned, with its newlines turned into CRLF; whatever went to stderr
            // stays in its buffer.
            linesCode.Add("__PythonStdout = sys.stdout.getvalue();");
            linesCode.Add("__PythonStdout = __PythonStdout.Replace(\"\\n\", \"\\r\\n\");");
            linesCode.Add("}}");
            linesCode.Add("}catch(Exception _ex){ return $\"{_ex.Message}\"; } finally{  } return \"\";}");
 
            // Verify sets up the engine the same way but only executes the script and creates the
            // class. It returns an error message or an empty string and reads no outputs.
            linesCode.Add("public static string Verify(string codeScript)");
            linesCode.Add("{");

            linesCode.Add("try{");
            linesCode.Add("try{");
            linesCode.Add("Runtime.PythonDLL = @\"" + PythonSo + "\";");
            if (pypath.Length > 0)
            {
                linesCode.AddRange(GetInitializePythonPath(pypath, pyProjectPath));
            }
            linesCode.Add("PythonEngine.Initialize();");
            linesCode.Add("PythonEngine.BeginAllowThreads();");
            linesCode.Add("} catch{}");
            linesCode.Add("using (Py.GIL()) { using (var scope = Py.CreateScope()) {");
            linesCode.Add("scope.Exec(codeScript);");
            linesCode.Add("var thisClass = (scope as dynamic).SherpaRPAClass();");
            linesCode.Add("}}");
            linesCode.Add("}catch(Exception _ex){ return $\"{_ex.Message}\"; } finally{  } return \"\";}");

            linesCode.Add("}}");

            string code = string.Join(Environment.NewLine, linesCode);

        return code;
        }

        /// <summary>
        /// Returns C# lines that, in the generated method, set PATH, PYTHONHOME and PYTHONPATH for
        /// the process and set the engine's PythonHome and PythonPath. Entries are joined with
        /// colons. Here pathToPython holds the project folder, the configured one or the default
        /// from GetProjectPath. In the generated code, pathToPython is the Python path and
        /// pathToProject is that folder.
        /// </summary>
        private string[] GetInitializePythonPath(string pythonPath, string projectPath)
        {
            string pathToPython = projectPath;
            if (pathToPython.Length == 0)
            {
                pathToPython = GetProjectPath();
            }

            List<string> codelines = new List<string>();
            codelines.Add("string pathToPython = @\"" + pythonPath + "\";");
            codelines.Add("string pathToProject = @\"" + pathToPython + "\";");
            codelines.Add("string path = pathToPython + \":\" + Environment.GetEnvironmentVariable(\"PATH\", EnvironmentVariableTarget.Machine);");
            codelines.Add("Environment.SetEnvironmentVariable(\"PATH\", path, EnvironmentVariableTarget.Process);");
            codelines.Add("Environment.SetEnvironmentVariable(\"PYTHONHOME\", pathToPython + \":\" + pathToProject, EnvironmentVariableTarget.Process);");
            // PYTHONPATH lists, in this order, the Python folder, the project folder, and the
            // Python folder's lib-dynload and site-packages subfolders.
            codelines.Add("var lib = new[] { pathToPython, pathToProject, System.IO.Path.Combine(pathToPython, \"lib-dynload\"), System.IO.Path.Combine(pathToPython, \"site-packages\") };");
            codelines.Add("string paths = string.Join(\":\", lib);");
            codelines.Add("Environment.SetEnvironmentVariable(\"PYTHONPATH\", paths, EnvironmentVariableTarget.Process);");

            codelines.Add("PythonEngine.PythonHome = pathToPython + \":\" + pathToProject;");
            codelines.Add("PythonEngine.PythonPath = paths;");

            return codelines.ToArray();
        }

        /// <summary>
        /// Default project folder, a python subfolder of the same application-data tree, created if
        /// missing. The temp folder is used if that fails.
        /// </summary>
        private string GetProjectPath()
        {
            try
            {
                string pathData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "sherpa-rpa-data", "python");
                Directory.CreateDirectory(pathData);
                return pathData;
            }
            catch
            {
                return Path.GetTempPath(); 
            }
        }

		/// <summary>
		/// Wraps the user's code as the body of SherpaRPAClass.start, which takes self and then the
		/// inputs by their Python names. Each output name is declared global, so assignments inside
		/// start land in the scope that the Code_OutParams lines read. If anything throws, the text
		/// built so far is returned.
		/// </summary>
		private string CreateCodePython()
        {
            StringBuilder code = new StringBuilder();
			try
            {
                var parameters = Code_InParams.ToList();
                parameters.Insert(0, "self");
                string pycode = jsData.Code;
                // Blank code becomes a bare return, so start still has a body.
                if (pycode.Trim().Length == 0)
                {
                    pycode = "return";
                }

                //CONFIGURA O HEADER QUE CONTROLARA A SAIDA DO CODIGO PYTHON
                code.AppendLine($"class SherpaRPAClass:");
                code.AppendLine($"   def start({string.Join(",", parameters)}):");
                
                //PARAMETROS DE SAIDA
                // The global lines take the indentation that the user's first line gets below
                // (the editor gives one tab), so that they and the code form one block.
                string firstLine = pycode.TrimStart('\r', '\n').Replace("\t", "   ");
                // Example: a first line indented by one tab becomes three spaces, so bodyIndent is
                // six plus three spaces, the same nine spaces the loop below gives that line. With
                // blank code the first line is return, with no indent, and bodyIndent is six
                // spaces.
                string bodyIndent = "      " + firstLine.Substring(0, firstLine.Length - firstLine.TrimStart(' ').Length);
                foreach (var p in this.OutParams)
                {
                    code.AppendLine($"{bodyIndent}global {p.PythonName}");
                }
                
                // The class line, the def line and the global lines come before the user code.
                ClassPython.CodeOffsetLine = 2 + this.OutParams.Count;

                //COLOCA O CODIGO NO IDENT 3 ESPAÇOS (O CODIGO VEM DO EDITOR COM IDENT DE 1 TAB)
                var lines = pycode.Split(System.Environment.NewLine.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                // Splitting on both CR and LF with empty entries removed drops blank lines, so a
                // CRLF pair does not yield an extra empty line. Each kept line has its tabs turned
                // into three spaces and six more spaces put in front, placing it inside start.
                foreach (var l in lines)
                {
                    string linesource = l;
                    linesource = linesource.Replace("\t", "   ");
                    linesource = "      " + linesource;
                    code.AppendLine(linesource);
                }
            }
            catch { }
            
            //RETORNA O CODIGO
            return code.ToString();
        }

		/// <summary>
		/// Converts an input's Value through ConverterTypedValue to the type named in v.Type,
		/// matched without regard to case. Returns false when a converter fails or throws, and
		/// ExecuteCode then stops. Any type not listed passes the raw Value through unchanged and
		/// succeeds.
		/// </summary>
		private bool GetTypedValue(PythonVariable v, out object outobj)
        {
            // The raw value is preset so the out parameter is assigned on every path, including
            // failures and unlisted types.
            outobj = v.Value;
			try
            {
                string typeName = v.Type.ToLower();
                if (typeName == "string") { if (ConverterTypedValue.ToString(v, out string _s)) { outobj = _s; return true; } else { return false; } }
                else if (typeName == "int") { if (ConverterTypedValue.ToInt32(v, out int _int32)) { outobj = _int32; return true; } else { return false; } }
                else if (typeName == "bool") { if (ConverterTypedValue.ToBoolean(v, out bool _bool)) { outobj = _bool; return true; } else { return false; } }
                else if (typeName == "float") { if (ConverterTypedValue.ToFloat(v, out float _float)) { outobj = _float; return true; } else { return false; } }
                else if (typeName == "decimal") { if (ConverterTypedValue.ToDecimal(v, out decimal _decimal)) { outobj = _decimal; return true; } else { return false; } }
                else if (typeName == "datatable") { if (ConverterTypedValue.ToDataTable(v, out System.Data.DataTable _dt)) { outobj = _dt; return true; } else { return false; } }
                else if (typeName == "hashtable") { if (ConverterTypedValue.ToHashtable(v, out Hashtable _ht)) { outobj = _ht; return true; } else { return false; } }
                else if (typeName == "list<object>") { if (ConverterTypedValue.ToListObject(v, out List<object> _objarray)) { outobj = _objarray; return true; } else { return false; } }
                else if (typeName == "list<string>") { if (ConverterTypedValue.ToListString(v, out List<string> _strarray)) { outobj = _strarray; return true; } else { return false; } }
                else
                {
                    return true;
                }
			}
			catch
			{
                return false;
			}
        }

		/// <summary>
		/// Pairs the Python.Runtime.dll found beside the executing assembly with the native library
		/// chosen by GetPythonSo. Returns null only if something throws.
		/// </summary>
		private VersionPython CheckVersionPython()
        {
			try
			{
                VersionPython ret = new VersionPython();
                string AssemblyPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                ret.LibPython = Path.Combine(AssemblyPath, "Python.Runtime.dll");

                ret.PythonSo = GetPythonSo(jsData.PythonPath.Trim(), jsData.PythonSoPath.Trim());
                return ret;
            }
            catch
			{
                return null;
			}
        }

        /// <summary>
        /// Cache of the chosen native library path for this instance. Only a found path is stored,
        /// so a failed search is repeated on the next call.
        /// </summary>
        private string CurrentGetPythonSo;
        /// <summary>
        /// Picks the native libpython. An existing PythonSoPath wins; otherwise the candidate
        /// folders are searched and the file with the highest version number is taken. A
        /// PythonSoPath that does not exist falls through to the search. Failures come back as text
        /// starting with ERROR rather than as exceptions.
        /// </summary>
        private string GetPythonSo(string pythonPath, string pythonSoPath)
        {
            try
            {
                if (!string.IsNullOrEmpty(CurrentGetPythonSo))
                {
                    return CurrentGetPythonSo;
                }

                if (pythonSoPath.Length > 0)
                {
                    if (File.Exists(pythonSoPath))
                    {
                        CurrentGetPythonSo = pythonSoPath;
                        return CurrentGetPythonSo;
                    }
                }

                List<string> searchPyPaths = new List<string>();
                // With no Python path configured, /usr/lib, /usr/lib64 and the multiarch folders
                // are searched, along with the python* subfolders.
                if ((pythonPath ?? "").Trim().Length == 0)
                {
                    var pythonFolders = Directory.GetDirectories("/usr/lib", "python*", SearchOption.TopDirectoryOnly);
                    searchPyPaths.AddRange(pythonFolders);

                    // /usr/lib64 may not exist, and Debian keeps libpython in the multiarch folder
                    // (/usr/lib/x86_64-linux-gnu, /usr/lib/aarch64-linux-gnu).
                    if (Directory.Exists("/usr/lib64"))
                    {
                        searchPyPaths.AddRange(Directory.GetDirectories("/usr/lib64", "python*", SearchOption.TopDirectoryOnly));
                        searchPyPaths.Add("/usr/lib64");
                    }
                    searchPyPaths.AddRange(Directory.GetDirectories("/usr/lib", "*-linux-gnu", SearchOption.TopDirectoryOnly));

                    searchPyPaths.Add("/usr/lib");
                }
                else
                {
                    // A configured Python path is searched on its own, without its subfolders.
                    searchPyPaths.Add(pythonPath);
                }

                //lorrotix
                if (IsLorrotixTest())
                {
                    File.WriteAllText(Path.Combine(GetPathWorkData(), jsDataHash + "_path.txt"), string.Join(";", searchPyPaths));
                }

                if (searchPyPaths.Count == 0)
                {
                    return "ERROR: Python path not found id '/usr/lib' or '/usr/lib64'";
                }

                

                SortedDictionary<int, string> libFiles = new SortedDictionary<int, string>();
                int listIndex = 0;
                // Files are keyed by the number GetOnlyInt32 reads from the name, so a later
                // folder or file overwrites an earlier one with the same number, and Last on the
                // sorted keys gives the highest. Example: libpython3.8.so gives 38 and
                // libpython3.10.so.1.0 gives 310, so 3.10 is chosen. Names that yield 0 are
                // skipped, and a folder that can not be read is passed over.
                foreach (string folder in searchPyPaths)
                {
                    try
                    {
                        // Only shared libraries: a static libpython*.a beside them can not be loaded.
                        string[] files = Directory.GetFiles(folder, "libpython*.so*", SearchOption.TopDirectoryOnly);

                        if (IsLorrotixTest())
                        {
                            // With the marker present, each folder's file list is dumped to its
                            // own numbered file.
                            File.WriteAllText(Path.Combine(GetPathWorkData(), jsDataHash + $"_list{listIndex++}.txt"), string.Join(";", files));
                        }

                        foreach (var f in files)
                        {
                            try
                            {
                                int versionSo = GetOnlyInt32(Path.GetFileNameWithoutExtension(f));
                                if (versionSo > 0)
                                {
                                    libFiles[versionSo] = f;
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                    catch
                    {
                    }
                }

                if (libFiles.Count > 0)
                {
                    CurrentGetPythonSo = libFiles.Last().Value;
                    return CurrentGetPythonSo;
                }

                // The message shows pythonPath, which is empty when the default folders were
                // searched.
                return "ERROR: Python library not found in \"" + pythonPath + "\"";
            }
            catch (Exception ex)
            {
                return "ERROR: libpython*.so: " + ex.Message + " : " + ex.StackTrace;
            }
        }

        /// <summary>
        /// Collects the digits of str up to the first lowercase s and parses them. In a libpython
        /// name this stops at the so part, so "libpython3.11.so.1" gives 311. Returns 0 when there
        /// are no digits or the number is too large for an int, since the parse then throws.
        /// </summary>
        private int GetOnlyInt32(string str)
        {
            try
            {
                string digitText = "";
                foreach (var v in str)
                {
                    if (v == 's')
                    {
                        break;
                    }
                    else if (char.IsDigit(v)) { digitText += v; }
                }
                return Convert.ToInt32(digitText);
            }
            catch
            {
                return 0;
            }
        }
    }
}
