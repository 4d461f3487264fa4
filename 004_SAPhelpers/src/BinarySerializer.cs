using SimpleLogger;
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace SAPhelpers
{
    public class BinarySerializer
    {
        /// <summary>
        /// Takes base64 text and returns the object. Returns null on any failure: null or
        /// non-base64 input, a type TableBinder refuses, or a broken stream.
        /// </summary>
        public static object Deserialize(string input)
        {
            object outputObject = null;
            try
            {
                using (var ms = new MemoryStream())
                {
                    var inputBytes = Convert.FromBase64String(input);
                    ms.Write(inputBytes, 0, inputBytes.Length);
                    // Write leaves the position at the end. Without rewinding, Deserialize would
                    // read nothing and fail.
                    ms.Position = 0;

                    BinaryFormatter bf = new BinaryFormatter { Binder = new TableBinder() };
                    outputObject = bf.Deserialize(ms);
                }
            }
            catch
            {
            }
            return outputObject;
        }

        /// <summary>
        /// A failure, such as an object not marked serializable, reaches the caller.
        /// </summary>
        public static string Serialize(object ObjectToSerialize)
        {
            using (var ms = new MemoryStream())
            {
                // This formatter has no binder, so any serializable object is written. Deserialize
                // reads back only graphs that TableBinder allows, so anything else comes back as
                // null.
                BinaryFormatter bf = new BinaryFormatter();
                bf.Serialize(ms, ObjectToSerialize);
                return Convert.ToBase64String(ms.ToArray());
            }
        }

        /// <summary>
        /// Lets through only the types that a serialized DataTable holds, so input can make no
        /// other object; any other type fails the deserialization.
        /// </summary>
        private class TableBinder : SerializationBinder
        {
            private static readonly Type[] allowed = { typeof(DataTable), typeof(Version), typeof(SerializationFormat) };

            public override Type BindToType(string assemblyName, string typeName)
            {
                // Matches on the full type name only; assemblyName is ignored.
                return allowed.FirstOrDefault(t => t.FullName == typeName) ?? throw new SerializationException("Type not allowed: " + typeName);
            }
        }
    }
}
