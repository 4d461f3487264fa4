/*
 * Prepares JavaScript source from a JSON description and parses the values the script returns.
 * LoadJsonConf fills the code, a name derived from the decoded JSON, and the in and out variable
 * lists. GetCode puts assignments of the input values before the code and statements after it that
 * return the outputs as a JSON array of JSON strings. SetResult parses that array and stores each
 * element into the matching out variable, relying on both methods walking OutParams in the same
 * order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace InvokeCode
{
    public class ClassJavaScriptObject
    {
        public string PathProject = "";
        public string jsDataHash;
        public JsonJavaScript jsData;

        public List<JavaScriptVariable> InParams = new List<JavaScriptVariable>();
        public List<JavaScriptVariable> OutParams = new List<JavaScriptVariable>();

        /// <summary>
        /// Loads like the C# version, except that every variable whose Direction is not "in"
        /// (case-insensitive) becomes an out variable. An exception returns null.
        /// </summary>
        public static ClassJavaScriptObject LoadJsonConf(string valuejson, string pathProject)
        {
            try
            {
                ClassJavaScriptObject ret = new ClassJavaScriptObject();

                ret.PathProject = pathProject;

                valuejson = System.Web.HttpUtility.HtmlDecode(valuejson);
                ret.jsData = Newtonsoft.Json.JsonConvert.DeserializeObject<JsonJavaScript>(valuejson);
                if (ret.jsData == null)
                    return null;
                // Fills what the JSON left out (collections, default namespaces), as Deserialize does.
                ret.jsData.Initialize();
                ret.jsDataHash = ClassSystem.ToMD5(valuejson).ToNamespace();
                foreach (JavaScriptVariable v in ret.jsData.Variables)
                {
                    if (v.Direction.ToLower() == "in")
                        ret.InParams.Add(v);
                    else
                        ret.OutParams.Add(v);
                }
                return ret;
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Each input value is serialized to JSON, so strings come out quoted and lists as array
        /// literals. Variables not marked IsGlobal get var. Example: a non-global x with value 5
        /// gives var x = 5, and an out variable y gives bde_result_array.push(JSON.stringify(y)).
        /// On an exception the method returns text starting with ERROR:.
        /// </summary>
        public string GetCode()
        {
            try
            {
                StringBuilder sinparams = new StringBuilder();
                StringBuilder soutparams = new StringBuilder();
                foreach (JavaScriptVariable v in InParams)
                {
                    string s = Newtonsoft.Json.JsonConvert.SerializeObject(v.Value);
                    string const_def = ClassSystem.ToBoolean(v.IsGlobal) ? "" : "var ";
                    sinparams.AppendLine($"{const_def}{v.JavaScriptName} = {s}");
                }

                foreach (JavaScriptVariable v in OutParams)
                {
                    soutparams.AppendLine($"bde_result_array.push(JSON.stringify({v.JavaScriptName}));");
                }

                StringBuilder sb = new StringBuilder();
                if (sinparams.Length > 0)
                {
                    sb.AppendLine(sinparams.ToString());
                    sb.AppendLine();
                }
                sb.AppendLine(jsData.Code);
                // The result array and its return statement are appended only when there are out
                // variables.
                if (soutparams.Length > 0)
                {
                    sb.AppendLine("var bde_result_array = [];");
                    sb.AppendLine(soutparams.ToString());
                    sb.AppendLine("return JSON.stringify(bde_result_array);");
                }
                return sb.ToString();
            }
            catch (Exception ex)
            {
                return "ERROR: " + ex.Message;
            }
        }

        /// <summary>
        /// Expects the text produced by the code GetCode appends: a JSON array whose elements are
        /// themselves JSON strings, one per out variable in OutParams order. Example:
        /// ["\"abc\"","3"] gives "abc" to a string variable and 3 to an int. Type names match
        /// case-sensitively, and unknown types use untyped deserialization. Null or empty input
        /// changes nothing. Any error, such as fewer elements than out variables, is swallowed, and
        /// values assigned before it are kept.
        /// </summary>
        public void SetResult(string jsresult)
        {
            try
            {
                if (string.IsNullOrEmpty(jsresult))
                    return;

                string[] result = Newtonsoft.Json.JsonConvert.DeserializeObject<string[]>(jsresult);
                int i = 0;
                foreach (JavaScriptVariable v in OutParams)
                {
                    if (v.Type == "string")
                        v.Value = Newtonsoft.Json.JsonConvert.DeserializeObject<string>(result[i++]);

                    else if (v.Type == "int")
                        v.Value = Newtonsoft.Json.JsonConvert.DeserializeObject<int>(result[i++]);

                    else if (v.Type == "bool")
                        v.Value = Newtonsoft.Json.JsonConvert.DeserializeObject<bool>(result[i++]);

                    else if (v.Type == "double")
                        v.Value = Newtonsoft.Json.JsonConvert.DeserializeObject<double>(result[i++]);
                    
                    else if (v.Type == "float")
                        v.Value = Newtonsoft.Json.JsonConvert.DeserializeObject<float>(result[i++]);

                    else if (v.Type == "decimal")
                        v.Value = Newtonsoft.Json.JsonConvert.DeserializeObject<decimal>(result[i++]);

                    else if (v.Type == "Hashtable")
                        v.Value = Newtonsoft.Json.JsonConvert.DeserializeObject<Hashtable>(result[i++]);

                    else if (v.Type == "List<object>")
                        v.Value = Newtonsoft.Json.JsonConvert.DeserializeObject<List<object>>(result[i++]);

                    else if (v.Type == "List<string>")
                        v.Value = Newtonsoft.Json.JsonConvert.DeserializeObject<List<string>>(result[i++]);

                    else
                        v.Value = Newtonsoft.Json.JsonConvert.DeserializeObject(result[i++]);
                }
            }
            catch { }
        }
    }
}
