/*
 * Defines the JSON-bound settings for running code in C#, VB, JavaScript and Python. Each settings
 * class holds the code text and a list of variable descriptors, and the C# and VB classes add Dlls
 * and Namespaces lists. For C#, JavaScript and Python, Serialize writes HTML-encoded JSON.
 * Deserialize decodes it, parses it, falls back to a default object on failure and then calls
 * Initialize, so Code and Variables are not null afterwards. Descriptors persist names, a type
 * string and a direction; their runtime Value is never serialized.
 */
using System;
using System.Linq;
using System.Security;
using System.Collections;
using System.Collections.Generic;
using Microsoft.CSharp;
using System.CodeDom.Compiler;
using Newtonsoft.Json;

namespace InvokeCode
{
    /// <summary>
    /// Settings for a C# snippet; after Deserialize or Initialize, none of Code, Variables, Dlls or
    /// Namespaces is null.
    /// </summary>
    public class JsonCSharp
    {
        /// <summary>
        /// Has no initializer, so JSON without a "variables" key leaves this null until Initialize
        /// runs.
        /// </summary>
        [JsonProperty("variables")]
        public List<CSVariable> Variables { get; set; }
        [JsonProperty("dlls")]
        public List<string> Dlls { get; set; }
        [JsonProperty("namespaces")]
        public List<string> Namespaces { get; set; }

        /// <summary>
        /// Replaces the nulls left by JSON, including an explicit "code": null that overrides the
        /// "" initializer. It then appends each default namespace that is not already present.
        /// Matching is exact and case-sensitive, and the caller's entries stay ahead of the
        /// defaults. Running it twice adds nothing.
        /// </summary>
        internal void Initialize()
        {
            if (this.Code == null)
            {
                this.Code = "";
            }
            if (this.Variables == null)
            {
                this.Variables = new List<CSVariable>();
            }
            if (this.Dlls == null)
            {
                this.Dlls = new List<string>();
            }
            if (this.Namespaces == null)
            {
                this.Namespaces = new List<string>();
            }

            // For example, ["System.Xml", "System"] ends as System.Xml, System, then the nine
            // other defaults in the order below.
            if(this.Namespaces.Contains("System") == false)
            {
                this.Namespaces.Add("System");
            }
            if (this.Namespaces.Contains("System.Collections") == false)
            {
                this.Namespaces.Add("System.Collections");
            }
            if (this.Namespaces.Contains("System.Collections.Generic") == false)
            {
                this.Namespaces.Add("System.Collections.Generic");
            }
            if (this.Namespaces.Contains("System.Data") == false)
            {
                this.Namespaces.Add("System.Data");
            }
            if (this.Namespaces.Contains("System.Diagnostics") == false)
            {
                this.Namespaces.Add("System.Diagnostics");
            }
            if (this.Namespaces.Contains("System.Drawing") == false)
            {
                this.Namespaces.Add("System.Drawing");
            }
            if (this.Namespaces.Contains("System.IO") == false)
            {
                this.Namespaces.Add("System.IO");
            }
            if (this.Namespaces.Contains("System.Linq") == false)
            {
                this.Namespaces.Add("System.Linq");
            }
            if (this.Namespaces.Contains("System.Security") == false)
            {
                this.Namespaces.Add("System.Security");
            }
            if (this.Namespaces.Contains("System.Text") == false)
            {
                this.Namespaces.Add("System.Text");
            }
        }
        /// <summary>
        /// Serializes to JSON and then HTML-encodes it, so quotes, '&lt;', '&gt;' and '&amp;'
        /// become entities; Deserialize undoes the two steps in reverse order.
        /// </summary>
        internal string Serialize()
        {
            return System.Web.HttpUtility.HtmlEncode(JsonConvert.SerializeObject(this));
        }
        /// <summary>
        /// Does not throw for bad input: a decode or parse failure, or JSON that is the literal
        /// null, gives a fresh default object.
        /// </summary>
        internal static JsonCSharp Deserialize(string value)
        {
            JsonCSharp jObj = new JsonCSharp();
            try
            {
                // Decoding must come first: the encoded form holds &quot; in place of quote marks,
                // which JSON parsing would reject.
                value = System.Web.HttpUtility.HtmlDecode(value);
                jObj = JsonConvert.DeserializeObject<JsonCSharp>(value);
                if (jObj == null)
                {
                    jObj = new JsonCSharp();
                }
            }
            catch
            {
            }
            // Runs outside the try, so the default object built after a failure gets the same
            // filling as a parsed one.
            jObj.Initialize();
            return jObj;
        }

        [JsonProperty("code")]
        public string Code { get; set; } = "";
    }
    /// <summary>
    /// Describes one variable; only its names, type and direction are persisted, while Value
    /// carries the runtime object that the ConverterTypedValue overloads read.
    /// </summary>
    public class CSVariable
    {
        [JsonProperty("psname")]
        public string PSName { get; set; } = "";
        [JsonProperty("csname")]
        public string CSName { get; set; } = "";
        [JsonProperty("type")]
        public string Type { get; set; } = "string";
        [JsonProperty("dir")]
        public string Direction { get; set; } = "In";
        /// <summary>
        /// JsonIgnore keeps the runtime object out of both directions, so after a
        /// serialize-deserialize round trip Value is null.
        /// </summary>
        [JsonIgnore]
        public object Value { get; set; }
        /// <summary>
        /// Returns a descriptor with the same four persisted strings and no Value, so the copy
        /// starts without data.
        /// </summary>
        internal CSVariable Copy()
        {
            return new CSVariable()
            {
                PSName = this.PSName,
                CSName = this.CSName,
                Direction = this.Direction,
                Type = this.Type,
            };
        }
    }
    /// <summary>
    /// Has the same four properties as JsonCSharp but no Serialize or Deserialize of its own; a
    /// JsonVB built by JsonConvert directly still has null lists until Initialize is called.
    /// </summary>
    public class JsonVB
    {
        [JsonProperty("variables")]
        public List<VBVariable> Variables { get; set; }
        [JsonProperty("dlls")]
        public List<string> Dlls { get; set; }
        [JsonProperty("namespaces")]
        public List<string> Namespaces { get; set; }

        /// <summary>
        /// Fills the collections that JSON left null and adds the default imports, as
        /// JsonCSharp.Initialize does.
        /// </summary>
        internal void Initialize()
        {
            if (this.Code == null)
            {
                this.Code = "";
            }
            if (this.Variables == null)
            {
                this.Variables = new List<VBVariable>();
            }
            if (this.Dlls == null)
            {
                this.Dlls = new List<string>();
            }
            if (this.Namespaces == null)
            {
                this.Namespaces = new List<string>();
            }
            // Appends the same ten defaults, in the same order, that JsonCSharp.Initialize checks
            // one by one.
            foreach (string ns in new[] { "System", "System.Collections", "System.Collections.Generic", "System.Data", "System.Diagnostics", "System.Drawing", "System.IO", "System.Linq", "System.Security", "System.Text" })
            {
                if (this.Namespaces.Contains(ns) == false)
                {
                    this.Namespaces.Add(ns);
                }
            }
        }

        [JsonProperty("code")]
        public string Code { get; set; } = "";
    }
    /// <summary>
    /// Has the same persisted fields as CSVariable, with VBName in place of CSName and a default
    /// type of "String" with a capital S; it has no Copy method.
    /// </summary>
    public class VBVariable
    {
        [JsonProperty("psname")]
        public string PSName { get; set; } = "";
        [JsonProperty("vbname")]
        public string VBName { get; set; } = "";
        [JsonProperty("type")]
        public string Type { get; set; } = "String";
        [JsonProperty("dir")]
        public string Direction { get; set; } = "In";
        [JsonIgnore]
        public object Value { get; set; }
    }
    /// <summary>
    /// Settings for a JavaScript snippet with a Version string; it has no DLL or namespace lists,
    /// so Initialize fills only Code and Variables.
    /// </summary>
    public class JsonJavaScript
    {
        [JsonProperty("variables")]
        public List<JavaScriptVariable> Variables { get; set; }

        /// <summary>
        /// Version is not reset here, so an explicit "version": null in the JSON stays null.
        /// </summary>
        internal void Initialize()
        {
            if (this.Code == null)
            {
                this.Code = "";
            }
            if (this.Variables == null)
            {
                this.Variables = new List<JavaScriptVariable>();
            }
        }
        /// <summary>
        /// Produces the same HTML-encoded JSON as JsonCSharp.Serialize; Version is written and
        /// variable Values are not.
        /// </summary>
        internal string Serialize()
        {
            return System.Web.HttpUtility.HtmlEncode(JsonConvert.SerializeObject(this));
        }
        /// <summary>
        /// Follows the same decode, parse and fallback steps as JsonCSharp.Deserialize, ending in
        /// Initialize.
        /// </summary>
        internal static JsonJavaScript Deserialize(string value)
        {
            JsonJavaScript jObj = new JsonJavaScript();
            try
            {
                value = System.Web.HttpUtility.HtmlDecode(value);
                jObj = JsonConvert.DeserializeObject<JsonJavaScript>(value);
                if (jObj == null)
                {
                    jObj = new JsonJavaScript();
                }
            }
            catch
            {
            }
            jObj.Initialize();
            return jObj;
        }

        [JsonProperty("code")]
        public string Code { get; set; } = "";
        [JsonProperty("version")]
        public string Version { get; set; } = "Auto";
    }
    public class JavaScriptVariable
    {
        [JsonProperty("psname")]
        public string PSName { get; set; } = "";
        [JsonProperty("JavaScriptname")]
        public string JavaScriptName { get; set; } = "";
        [JsonProperty("type")]
        public string Type { get; set; } = "string";
        [JsonProperty("dir")]
        public string Direction { get; set; } = "In";
        /// <summary>
        /// Stored and written as text, "False" by default, rather than as a bool.
        /// </summary>
        [JsonProperty("isglobal")]
        public string IsGlobal { get; set; } = "False";
        [JsonIgnore]
        public object Value { get; set; }
        /// <summary>
        /// Copies all five persisted strings, IsGlobal included, and leaves Value null.
        /// </summary>
        internal JavaScriptVariable Copy()
        {
            return new JavaScriptVariable()
            {
                PSName = this.PSName,
                JavaScriptName = this.JavaScriptName,
                Direction = this.Direction,
                Type = this.Type,
                IsGlobal = this.IsGlobal,
            };
        }
        /// <summary>
        /// Maps type names by exact, case-sensitive comparison: "decimal" gives "double" and
        /// "List&lt;string&gt;" gives "ArrayList&lt;String&gt;". Any other text, such as "int" or
        /// "Bool", is returned unchanged.
        /// </summary>
        internal string GetTypeJavaScript()
        {
            if(this.Type == "string")
            {
                return "String";
            }
            if (this.Type == "bool")
            {
                return "boolean";
            }
            if (this.Type == "decimal")
            {
                return "double";
            }
            if (this.Type == "Hashtable")
            {
                return "Hashtable<Object, Object>";
            }
            if (this.Type == "List<object>")
            {
                return "ArrayList<Object>";
            }
            if (this.Type == "List<string>")
            {
                return "ArrayList<String>";
            }
            if (this.Type == "object")
            {
                return "Object";
            }
            return this.Type;
        }
    }
    /// <summary>
    /// Settings for a Python snippet; besides Code and Variables it carries Version and three path
    /// strings, none of which Initialize resets.
    /// </summary>
    public class JsonPython
    {
        [JsonProperty("variables")]
        public List<PythonVariable> Variables { get; set; }

        internal void Initialize()
        {
            if (this.Code == null)
            {
                this.Code = "";
            }
            if (this.Variables == null)
            {
                this.Variables = new List<PythonVariable>();
            }
        }
        internal string Serialize()
        {
            return System.Web.HttpUtility.HtmlEncode(JsonConvert.SerializeObject(this));
        }
        /// <summary>
        /// Follows the same decode, parse and fallback steps as JsonCSharp.Deserialize; the three
        /// paths keep their "" defaults when the JSON omits them.
        /// </summary>
        internal static JsonPython Deserialize(string value)
        {
            JsonPython jObj = new JsonPython();
            try
            {
                value = System.Web.HttpUtility.HtmlDecode(value);
                jObj = JsonConvert.DeserializeObject<JsonPython>(value);
                if (jObj == null)
                {
                    jObj = new JsonPython();
                }
            }
            catch
            {
            }
            jObj.Initialize();
            return jObj;
        }

        [JsonProperty("code")]
        public string Code { get; set; } = "";
        [JsonProperty("version")]
        public string Version { get; set; } = "Auto";
        [JsonProperty("pythonpath")]
        public string PythonPath { get; set; } = "";
        [JsonProperty("pythonsopath")]
        public string PythonSoPath { get; set; } = "";
        [JsonProperty("projectpath")]
        public string ProjectPath { get; set; } = "";
    }
    /// <summary>
    /// Has the same persisted fields as CSVariable, with PythonName as the second name.
    /// </summary>
    public class PythonVariable
    {
        [JsonProperty("psname")]
        public string PSName { get; set; } = "";
        [JsonProperty("pythonname")]
        public string PythonName { get; set; } = "";
        [JsonProperty("type")]
        public string Type { get; set; } = "string";
        [JsonProperty("dir")]
        public string Direction { get; set; } = "In";
        [JsonIgnore]
        public object Value { get; set; }
        /// <summary>
        /// Copies the four persisted strings and leaves Value null.
        /// </summary>
        internal PythonVariable Copy()
        {
            return new PythonVariable()
            {
                PSName = this.PSName,
                PythonName = this.PythonName,
                Direction = this.Direction,
                Type = this.Type,
            };
        }
    }
}
