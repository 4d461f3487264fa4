using System.Collections;
using System.Data;
using System.Diagnostics;
using InvokeCode;
using Newtonsoft.Json;
using Xunit;

namespace BravaRex.Tests
{
    /// <summary>
    /// Each runner as a caller runs it: the snippet editor's JSON → LoadJsonConf → InParams values
    /// → ExecuteCode → OutParams.
    /// </summary>
    [Collection("InvokeCode")]
    public class InvokeCodeTests
    {
        private static readonly string Project = Directory.CreateTempSubdirectory("invoke").FullName;

        private static string Conf(string code, string nameKey, params (string name, string type, string dir)[] variables) =>
            JsonConvert.SerializeObject(new Dictionary<string, object>
            {
                ["code"] = code,
                ["variables"] = variables.Select(v => new Dictionary<string, string> { ["psname"] = "ps_" + v.name, [nameKey] = v.name, ["type"] = v.type, ["dir"] = v.dir }),
            });

        private static DataTable Table()
        {
            var table = new DataTable();
            table.Columns.Add("N", typeof(int));
            table.Rows.Add(1);
            table.Rows.Add(2);
            return table;
        }

        [Fact]
        public void CSharpRunsWithValuesInAndOutAndReportsErrors()
        {
            string conf = Conf("sOut = s + \"!\"; iOut = i * 2; bOut = !b; rows = dt.Rows.Count; list.Add(\"c\"); listOut = list;", "csname",
                ("s", "string", "In"), ("i", "int", "In"), ("b", "bool", "In"), ("dt", "DataTable", "In"), ("list", "List<string>", "In"),
                ("sOut", "string", "Out"), ("iOut", "int", "Out"), ("bOut", "bool", "Out"), ("rows", "int", "Out"), ("listOut", "List<string>", "Out"));
            var runner = ClassCSharpObject.LoadJsonConf(conf, Project);
            object[] values = { "hi", "21", "false", Table(), new List<string> { "a", "b" } };
            for (int i = 0; i < values.Length; i++) runner.InParams[i].Value = values[i];

            Assert.Equal("", runner.ExecuteCode());
            Assert.Equal(new object[] { "hi!", 42, true, 2, new List<string> { "a", "b", "c" } }, runner.OutParams.Select(v => v.Value));

            var broken = ClassCSharpObject.LoadJsonConf(Conf("int a = 1;\nint b = x;", "csname"), Project);
            Assert.StartsWith("(2,9): error CS0103:", broken.ExecuteCode());
            var throwing = ClassCSharpObject.LoadJsonConf(Conf("throw new Exception(\"boom\");", "csname"), Project);
            Assert.Equal("boom", throwing.ExecuteCode());
        }

        [Fact]
        public void VisualBasicRunsWithItsOwnTypeNames()
        {
            string conf = Conf("sOut = s & \"!\"\niOut = i * 2\nbOut = Not b\nrows = dt.Rows.Count\nlist.Add(\"c\")\nlistOut = list", "vbname",
                ("s", "String", "In"), ("i", "Integer", "In"), ("b", "Boolean", "In"), ("dt", "DataTable", "In"), ("list", "List(Of String)", "In"),
                ("sOut", "String", "Out"), ("iOut", "Integer", "Out"), ("bOut", "Boolean", "Out"), ("rows", "Integer", "Out"), ("listOut", "List(Of String)", "Out"));
            var runner = ClassVBObject.LoadJsonConf(conf, Project);
            object[] values = { "hi", 21, false, Table(), new List<string> { "a", "b" } };
            for (int i = 0; i < values.Length; i++) runner.InParams[i].Value = values[i];

            Assert.Equal("", runner.ExecuteCode());
            Assert.Equal(new object[] { "hi!", 42, true, 2, new List<string> { "a", "b", "c" } }, runner.OutParams.Select(v => v.Value));

            // JSON gives whole numbers as long; a comma decimal mark on a dot culture is still one.
            var numbers = ClassVBObject.LoadJsonConf(Conf("o = i + f", "vbname", ("i", "Integer", "In"), ("f", "Single", "In"), ("o", "Single", "Out")), Project);
            numbers.InParams[0].Value = 2L;
            numbers.InParams[1].Value = "1,5";
            Assert.Equal("", numbers.ExecuteCode());
            Assert.Equal(3.5f, numbers.OutParams[0].Value);

            Assert.StartsWith("(2,", ClassVBObject.LoadJsonConf(Conf("Dim a = 1\nDim b = x", "vbname"), Project).ExecuteCode());
            Assert.Equal("boom", ClassVBObject.LoadJsonConf(Conf("Throw New Exception(\"boom\")", "vbname"), Project).ExecuteCode());
        }

        [Fact]
        public void PythonRunsInProcessAndCapturesItsOutput()
        {
            string conf = Conf("print('hello ' + s)\n" +
                "global sOut, iOut, bOut, rows, listOut\nsOut = s + '!'\niOut = i * 2\nbOut = not b\nrows = dt.Rows.Count\nlistOut = [x for x in lst] + ['c']", "pythonname",
                ("s", "string", "In"), ("i", "int", "In"), ("b", "bool", "In"), ("dt", "DataTable", "In"), ("lst", "List<string>", "In"),
                ("sOut", "string", "Out"), ("iOut", "int", "Out"), ("bOut", "bool", "Out"), ("rows", "int", "Out"), ("listOut", "List<string>", "Out"));
            var runner = ClassPythonObject.LoadJsonConf(conf, Project);
            object[] values = { "hi", 21, false, Table(), new List<string> { "a", "b" } };
            for (int i = 0; i < values.Length; i++) runner.InParams[i].Value = values[i];

            Assert.Equal("", runner.ExecuteCode());
            Assert.Equal(new object[] { "hi!", 42, true, 2, new List<string> { "a", "b", "c" }, "hello hi\r\n" }, runner.OutParams.Select(v => v.Value));

            // The editor indents the code by one tab.
            var tabbed = ClassPythonObject.LoadJsonConf(Conf("\tx = f * 2\n\tfOut = x", "pythonname", ("f", "float", "In"), ("fOut", "float", "Out")), Project);
            tabbed.InParams[0].Value = "1,5";
            Assert.Equal("", tabbed.ExecuteCode());
            Assert.Equal(3.0, Convert.ToDouble(tabbed.OutParams[0].Value));

            Assert.Contains("boom", ClassPythonObject.LoadJsonConf(Conf("raise Exception('boom')", "pythonname"), Project).ExecuteCode());
            Assert.Equal("invalid syntax (<string>, line 2)", ClassPythonObject.LoadJsonConf(Conf("y = 1\nx = = 1", "pythonname"), Project).ExecuteCode());
        }

        [Fact]
        public void JavaScriptCodeRunsInAFunctionAndItsResultIsDecoded()
        {
            string conf = Conf("var sOut = s + '!'; var iOut = i * 2; var bOut = !b; var listOut = list.concat(['c']); var hOut = {k: 1};", "JavaScriptname",
                ("s", "string", "In"), ("i", "int", "In"), ("b", "bool", "In"), ("list", "List<string>", "In"),
                ("sOut", "string", "Out"), ("iOut", "int", "Out"), ("bOut", "bool", "Out"), ("listOut", "List<string>", "Out"), ("hOut", "Hashtable", "Out"));
            var runner = ClassJavaScriptObject.LoadJsonConf(conf, Project);
            object[] values = { "hi", 21, false, new List<string> { "a", "b" } };
            for (int i = 0; i < values.Length; i++) runner.InParams[i].Value = values[i];

            // node plays the browser: the script runs as a function body, its return value is printed.
            string script = Path.Combine(Project, "snippet.js");
            File.WriteAllText(script, "process.stdout.write(String((function(){\n" + runner.GetCode() + "\n})()));");
            var node = Process.Start(new ProcessStartInfo("node", script) { RedirectStandardOutput = true });
            string output = node.StandardOutput.ReadToEnd();
            node.WaitForExit();
            runner.SetResult(output);

            Assert.Equal(new object[] { "hi!", 42, true, new List<string> { "a", "b", "c" } }, runner.OutParams.Take(4).Select(v => v.Value));
            Assert.Equal(1L, ((Hashtable)runner.OutParams[4].Value)["k"]);
        }

        [Fact]
        public void CompileLibraryCachesByConfigurationAndRemoveLastLibraryDropsIt()
        {
            string conf = Conf("o = 7;", "csname", ("o", "int", "Out"));
            var runner = ClassCSharpObject.LoadJsonConf(conf, Project);
            string library = Path.Combine(Project, "Library", runner.jsDataHash + ".lib");

            ClassCSharpObject.CompileLibrary(conf, Project);
            Assert.True(File.Exists(library));
            File.SetLastWriteTimeUtc(library, new DateTime(2000, 1, 1));
            Assert.Equal("", runner.ExecuteCode());
            Assert.Equal(new DateTime(2000, 1, 1), File.GetLastWriteTimeUtc(library));
            Assert.Equal(7, runner.OutParams[0].Value);

            ClassCSharpObject.RemoveLastLibrary(System.Web.HttpUtility.HtmlEncode(conf), Project);
            Assert.False(File.Exists(library));
            Assert.Null(ClassCSharpObject.LoadJsonConf("not json", Project));
        }

        [Fact]
        public void ConvertersAcceptTextAndRejectWhatDoesNotFit()
        {
            var runner = ClassCSharpObject.LoadJsonConf(Conf("o = i + (b ? 1 : 0) + (int)d;", "csname", ("i", "int", "In"), ("b", "bool", "In"), ("d", "decimal", "In"), ("o", "int", "Out")), Project);
            runner.InParams[0].Value = "7.9";
            runner.InParams[1].Value = "True";
            runner.InParams[2].Value = "2";
            Assert.Equal("", runner.ExecuteCode());
            Assert.Equal(10, runner.OutParams[0].Value);

            runner.InParams[0].Value = "seven";
            Assert.StartsWith("ERRORCONST_INVOKEVARTYPEERROR: ps_i -> (int)i", runner.ExecuteCode());
            runner.InParams[0].Value = "1";
            runner.InParams[1].Value = "yes";
            Assert.Equal("", runner.ExecuteCode());
            Assert.Equal(3, runner.OutParams[0].Value);

            var numbers = ClassCSharpObject.LoadJsonConf(Conf("o = f + (float)d;", "csname", ("f", "float", "In"), ("d", "decimal", "In"), ("o", "float", "Out")), Project);
            numbers.InParams[0].Value = "1,5";
            numbers.InParams[1].Value = "2,25";
            Assert.Equal("", numbers.ExecuteCode());
            Assert.Equal(3.75f, numbers.OutParams[0].Value);
        }
    }
}
