/*
 * SAPBlock records one step on a SAP GUI element: its kind, its id, the action name, the
 * parameters stored as text, a thumbnail and a wait time in seconds that SAPConnection.InvokeBlock
 * uses when searching.
 */
using System;
using System.Drawing;

namespace SAPhelpers
{
    public class SAPBlock
    {
        /// <summary>
        /// Returns null if any step throws, so callers must check the result before using it.
        /// </summary>
        public static SAPBlock Create(SAPBase _base, string actionname, object[] parameters)
        {
            try
            {
                var block = new SAPBlock();
                block.BlockName = _base.IsSAPType.ToString();
                block.Action = actionname;
                block.ElementId = _base.GetId();
                block.Parameters = _string(parameters);
                block.ThumbImage = _base.CaptureThumbImage(actionname, parameters); 
                return block;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Each parameter becomes text through string.Format, so null items become empty strings,
        /// while a null array stays null.
        /// </summary>
        private static string[] _string(object[] parameters)
        {
            if (parameters == null) return null;

            string[] result = new string[parameters.Length];
            for (int i = 0; i < parameters.Length; i++) result[i] = string.Format("{0}", parameters[i]);

            return result;
        }

        public bool SetParameter(object value, int index)
        {
            if (Parameters == null) return false;
            // Indexes outside 0 to Length-1 return false instead of throwing.
            if (index < 0 || !(index < Parameters.Length)) return false;

            Parameters[index] = string.Format("{0}", value);
            return true;
        }

        public string BlockName { get; set; } = "";
        public string Action { get; set; } = "";
        public string ElementId { get; set; } = "";
        public object[] Parameters { get; set; } = null;
        public Bitmap ThumbImage { get; set; } = null;
        public int WaitTime { get; set; } = 1;
        
    }
}
