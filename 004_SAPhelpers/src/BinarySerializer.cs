using SimpleLogger;
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace SAPhelpers
{
    public class BinarySerializer
    {
        public static object Deserialize(string input)
        {
            object outputObject = null;
            try
            {
                using (var ms = new MemoryStream())
                {
                    var inputBytes = Convert.FromBase64String(input);
                    ms.Write(inputBytes, 0, inputBytes.Length);
                    ms.Position = 0;

                    BinaryFormatter bf = new BinaryFormatter();
                    outputObject = bf.Deserialize(ms);
                }
            }
            catch
            {
            }
            return outputObject;
        }

        public static string Serialize(object ObjectToSerialize)
        {
            string result = "";
            try
            {
                using (var ms = new MemoryStream())
                {
                    BinaryFormatter bf = new BinaryFormatter();
                    bf.Serialize(ms, ObjectToSerialize);
                    result = Convert.ToBase64String(ms.ToArray());
                }
            }
            catch
            {
            }
            return result;
        }
    }
}
