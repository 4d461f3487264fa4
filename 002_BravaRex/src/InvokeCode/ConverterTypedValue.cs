/*
 * Converts the loosely typed Value of a script variable into one specific .NET type, returning
 * success as a bool and the result through the out parameter. The same eight conversions appear
 * three times, for CSVariable, VBVariable and PythonVariable, and the three sets have identical
 * bodies. Numbers and booleans are read from the value's text in the current culture. Table,
 * hashtable and list conversions test the lower-cased runtime type name rather than using type
 * checks. Every body catches all exceptions and returns false, so a null variable fails instead of
 * throwing, and a null Value also fails everywhere except in ToBoolean.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;

namespace InvokeCode
{
    /// <summary>
    /// Holds no state: every member is static and reads only its argument, so the overloads can be
    /// called in any order.
    /// </summary>
    public class ConverterTypedValue
    {
        /// <summary>
        /// Keeps the integer part of the value's text by cutting it at the first '.' and then at
        /// the first ','. The fraction is truncated toward zero, not rounded: "12.7" gives 12 and
        /// "-3,9" gives -3. Text with both marks is cut twice, so "1,234.5" becomes "1,234" and
        /// then "1". Empty text from a null Value, other non-numeric text, or a number outside the
        /// Int32 range makes int.Parse throw, and the catch turns that into false.
        /// </summary>
        internal static bool ToInt32(CSVariable v, out int outvar)
        {
            // An out parameter must be assigned before any return, including the one in the catch,
            // so the default is set first; a failed int.Parse leaves it at 0.
            outvar = 0;
            try
            {
                // Interpolation formats the value in the current culture, so a double 12.5 can
                // come out as "12,5"; cutting at either mark covers both spellings.
                string value = $"{v.Value}";
                if (value.Contains("."))
                {
                    value = value.Substring(0, value.IndexOf("."));
                }
                if (value.Contains(","))
                {
                    value = value.Substring(0, value.IndexOf(","));
                }
                outvar = int.Parse(value);
                return true;
            }
            catch {
                return false;
            }
        }
        /// <summary>
        /// Refuses any value whose lower-cased runtime type name contains "hashtable", "list", "[]"
        /// or "datatable". Without this check, interpolating such a value would yield its type's
        /// name rather than its contents. A generic List&lt;T&gt; matches through its name "List`1"
        /// and a string array through "String[]". Any other name holding "list", such as ArrayList,
        /// is refused as well. A null Value makes GetType throw, so the result is false rather than
        /// an empty string.
        /// </summary>
        internal static bool ToString(CSVariable v, out string outvar)
        {
            outvar = null;
            try
            {
                string TypeName = v.Value.GetType().Name.ToLower();
                if (TypeName.Contains("hashtable")) { return false; }
                if (TypeName.Contains("list") || TypeName.Contains("[]")) { return false; }
                if (TypeName.Contains("datatable")) { return false; }
                // All other values are formatted in the current culture, so numbers and dates
                // follow its decimal marks and patterns.
                outvar = $"{v.Value}";
                return true;
            }
            catch {
                return false;
            }
        }
        /// <summary>
        /// Compares the lower-cased text only with "true" and "false". Any other text, including
        /// "1", "yes" or the empty text of a null Value, leaves outvar false and still returns
        /// true. Only an exception, such as a null variable, gives false, so a true return does not
        /// prove the text was a boolean.
        /// </summary>
        internal static bool ToBoolean(CSVariable v, out bool outvar)
        {
            outvar = false;
            try
            {
                // Lower-casing lets "True", which is how bool.ToString writes it, and "FALSE"
                // match as well.
                string sValue = $"{v.Value}".ToLower();
                if (sValue == "false") 
                { 
                    outvar = false; 
                }
                if (sValue == "true") 
                { 
                    outvar = true; 
                }
                return true;
            }
            catch {
                return false;
            }
        }
        /// <summary>
        /// Makes up to three culture-bound attempts, described below; float.TryParse sets outvar to
        /// 0 on every failed attempt, so a false return leaves 0.
        /// </summary>
        internal static bool ToFloat(CSVariable v, out float outvar)
        {
            outvar = 0;
            try
            {
                string value = $"{v.Value}";
                // The first attempt uses the current culture, without group separators, so that
                // a decimal mark is never read as one. The two retries below swap the separator
                // so text written with '.' or ',' as the decimal mark can still be read.
                if (float.TryParse(value, NumberStyles.Float, CultureInfo.CurrentCulture, out outvar))
                {
                    return true;
                }
                // Every '.' becomes ','. On a culture whose decimal mark is ',', "1.5" failed
                // above because group separators are not allowed, and here it parses as 1.5.
                value = value.Replace(".", ",");
                if (float.TryParse(value, NumberStyles.Float, CultureInfo.CurrentCulture, out outvar))
                {
                    return true;
                }
                // Works on the already swapped text, so the original commas and the former dots
                // all become '.'. On a '.' culture this turns "1,5" into 1.5. Text with both
                // marks, such as "1.234,5", becomes "1.234.5" and fails, as it did at the two
                // earlier steps.
                value = value.Replace(",", ".");
                if (float.TryParse(value, NumberStyles.Float, CultureInfo.CurrentCulture, out outvar))
                {
                    return true;
                }
                return false;
            }
            catch {
                return false;
            }
        }
        /// <summary>
        /// Makes the same three attempts as ToFloat but into decimal, which holds base-ten digits
        /// exactly: "0.1" stays 0.1 instead of the nearest float. NumberStyles.Float allows an
        /// exponent, but the result must fit decimal's range, so "1e30" fails every attempt.
        /// </summary>
        internal static bool ToDecimal(CSVariable v, out decimal outvar)
        {
            outvar = 0;
            try
            {
                string sValue = $"{v.Value}";
                // The order matters: the current culture is tried first. Group separators are
                // not accepted, so on a dot culture "1,5" fails there and the swaps give 1.5.
                if (decimal.TryParse(sValue, NumberStyles.Float, CultureInfo.CurrentCulture, out outvar))
                {
                    return true;
                }
                // On a ',' culture this rewrites "2.75" as "2,75", which then parses as 2.75.
                sValue = sValue.Replace(".", ",");
                if (decimal.TryParse(sValue, NumberStyles.Float, CultureInfo.CurrentCulture, out outvar))
                {
                    return true;
                }
                // Text that still fails here returns false, and decimal.TryParse has already set
                // outvar to 0.
                sValue = sValue.Replace(",", ".");
                if (decimal.TryParse(sValue, NumberStyles.Float, CultureInfo.CurrentCulture, out outvar))
                {
                    return true;
                }
                return false;
            }
            catch {
                return false;
            }
        }
        /// <summary>
        /// Accepts the value only when its runtime type name is exactly DataTable in any letter
        /// case; a class derived from DataTable has a different name and is refused. A null Value
        /// throws in GetType and yields false.
        /// </summary>
        internal static bool ToDataTable(CSVariable v, out DataTable outvar)
        {
            outvar = null;
            try
            {
                if(v.Value.GetType().Name.ToLower() != "datatable")
                {
                    return false;
                }
                // The cast yields the variable's own table, not a copy, so rows changed through
                // outvar are changed in Value too.
                outvar = (DataTable)v.Value;
                return true;
            }
            catch {
                return false;
            }
        }
        /// <summary>
        /// Uses the same exact-name test as ToDataTable, for Hashtable. A Dictionary or a subclass
        /// of Hashtable is refused, and the table returned is the variable's own instance.
        /// </summary>
        internal static bool ToHashtable(CSVariable v, out Hashtable outvar)
        {
            outvar = null;
            try
            {
                if (v.Value.GetType().Name.ToLower() != "hashtable")
                {
                    return false;
                }
                outvar = (Hashtable)v.Value;
                return true;
            }
            catch {
                return false;
            }
        }
        /// <summary>
        /// Accepts the names that ToString refuses as lists or arrays, then copies the elements one
        /// by one into a new List&lt;object&gt;. The new list is separate from the source, but its
        /// elements are the same objects, with value types boxed. If a type's name contains "list"
        /// but the type cannot be enumerated, the runtime-bound loop throws and the catch returns
        /// false.
        /// </summary>
        internal static bool ToListObject(CSVariable v, out List<object> outvar)
        {
            outvar = null;
            try
            {
                string TypeName = v.Value.GetType().Name.ToLower();
                if (TypeName.Contains("list") == false && TypeName.Contains("[]") == false)
                {
                    return false;
                }
                outvar = new List<object>();
                // Enumerating through dynamic lets arrays, List<T> and other enumerables share one
                // loop without a compile-time element type; an empty source gives an empty list
                // and true.
                foreach (dynamic value in (dynamic)v.Value)
                {
                    outvar.Add(value);
                }
                return true;
            }
            catch {
                return false;
            }
        }
        /// <summary>
        /// Uses the same name test as ToListObject, then turns each element into text.
        /// </summary>
        internal static bool ToListString(CSVariable v, out List<string> outvar)
        {
            outvar = null;
            try
            {
                string TypeName = v.Value.GetType().Name.ToLower();
                if (TypeName.Contains("list") == false && TypeName.Contains("[]") == false)
                {
                    return false;
                }
                outvar = new List<string>();
                foreach (object value in (dynamic)v.Value)
                {
                    // Interpolation formats each element in the current culture. A null element
                    // becomes "" and a nested list becomes its type name text.
                    outvar.Add($"{value}");
                }
                return true;
            }
            catch {
                return false;
            }
        }
        /// <summary>
        /// Same cuts as the CSVariable overload: "7,99" becomes "7" and gives 7, while "abc" makes
        /// int.Parse throw and returns false.
        /// </summary>
        internal static bool ToInt32(VBVariable v, out int outvar)
        {
            outvar = 0;
            try
            {
                string value = $"{v.Value}";
                if (value.Contains("."))
                {
                    value = value.Substring(0, value.IndexOf("."));
                }
                if (value.Contains(","))
                {
                    value = value.Substring(0, value.IndexOf(","));
                }
                outvar = int.Parse(value);
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Refuses the same hashtable, list, array and table type names as the CSVariable overload
        /// before formatting the rest.
        /// </summary>
        internal static bool ToString(VBVariable v, out string outvar)
        {
            outvar = null;
            try
            {
                string TypeName = v.Value.GetType().Name.ToLower();
                if (TypeName.Contains("hashtable")) { return false; }
                if (TypeName.Contains("list") || TypeName.Contains("[]")) { return false; }
                if (TypeName.Contains("datatable")) { return false; }
                outvar = $"{v.Value}";
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Like the other overloads, returns true for any text; a numeric 1 or "yes" leaves outvar
        /// false.
        /// </summary>
        internal static bool ToBoolean(VBVariable v, out bool outvar)
        {
            outvar = false;
            try
            {
                string sValue = $"{v.Value}".ToLower();
                if (sValue == "false")
                {
                    outvar = false;
                }
                if (sValue == "true")
                {
                    outvar = true;
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// On a '.' culture "3,25" fails first and is unchanged by the first swap. It parses as
        /// 3.25 after the second swap.
        /// </summary>
        internal static bool ToFloat(VBVariable v, out float outvar)
        {
            outvar = 0;
            try
            {
                string value = $"{v.Value}";
                if (float.TryParse(value, NumberStyles.Float, CultureInfo.CurrentCulture, out outvar))
                {
                    return true;
                }
                value = value.Replace(".", ",");
                if (float.TryParse(value, NumberStyles.Float, CultureInfo.CurrentCulture, out outvar))
                {
                    return true;
                }
                value = value.Replace(",", ".");
                if (float.TryParse(value, NumberStyles.Float, CultureInfo.CurrentCulture, out outvar))
                {
                    return true;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Uses the same culture-first order as the other ToDecimal overloads; on a ',' culture
        /// "3.25" parses at the first swap.
        /// </summary>
        internal static bool ToDecimal(VBVariable v, out decimal outvar)
        {
            outvar = 0;
            try
            {
                string sValue = $"{v.Value}";
                if (decimal.TryParse(sValue, NumberStyles.Float, CultureInfo.CurrentCulture, out outvar))
                {
                    return true;
                }
                sValue = sValue.Replace(".", ",");
                if (decimal.TryParse(sValue, NumberStyles.Float, CultureInfo.CurrentCulture, out outvar))
                {
                    return true;
                }
                sValue = sValue.Replace(",", ".");
                if (decimal.TryParse(sValue, NumberStyles.Float, CultureInfo.CurrentCulture, out outvar))
                {
                    return true;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Matches the exact name DataTable, as the CSVariable overload does, and hands back the
        /// variable's own instance.
        /// </summary>
        internal static bool ToDataTable(VBVariable v, out DataTable outvar)
        {
            outvar = null;
            try
            {
                if (v.Value.GetType().Name.ToLower() != "datatable")
                {
                    return false;
                }
                outvar = (DataTable)v.Value;
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Matches the exact name Hashtable and hands back the variable's own instance; any other
        /// dictionary type returns false.
        /// </summary>
        internal static bool ToHashtable(VBVariable v, out Hashtable outvar)
        {
            outvar = null;
            try
            {
                if (v.Value.GetType().Name.ToLower() != "hashtable")
                {
                    return false;
                }
                outvar = (Hashtable)v.Value;
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Copies the elements of a value whose type name contains "list" or "[]" into a new
        /// List&lt;object&gt;; an enumeration error returns false.
        /// </summary>
        internal static bool ToListObject(VBVariable v, out List<object> outvar)
        {
            outvar = null;
            try
            {
                string TypeName = v.Value.GetType().Name.ToLower();
                if (TypeName.Contains("list") == false && TypeName.Contains("[]") == false)
                {
                    return false;
                }
                outvar = new List<object>();
                foreach (dynamic value in (dynamic)v.Value)
                {
                    outvar.Add(value);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Formats each element of a list or array value as text, with null elements becoming "".
        /// </summary>
        internal static bool ToListString(VBVariable v, out List<string> outvar)
        {
            outvar = null;
            try
            {
                string TypeName = v.Value.GetType().Name.ToLower();
                if (TypeName.Contains("list") == false && TypeName.Contains("[]") == false)
                {
                    return false;
                }
                outvar = new List<string>();
                foreach (object value in (dynamic)v.Value)
                {
                    outvar.Add($"{value}");
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// For example "42" gives 42, while "1e3" has neither mark to cut at, so int.Parse throws
        /// and the result is false.
        /// </summary>
        internal static bool ToInt32(PythonVariable v, out int outvar)
        {
            outvar = 0;
            try
            {
                string value = $"{v.Value}";
                if (value.Contains("."))
                {
                    value = value.Substring(0, value.IndexOf("."));
                }
                if (value.Contains(","))
                {
                    value = value.Substring(0, value.IndexOf(","));
                }
                outvar = int.Parse(value);
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Uses the same four name fragments as the other overloads, so only values whose type name
        /// avoids them are formatted.
        /// </summary>
        internal static bool ToString(PythonVariable v, out string outvar)
        {
            outvar = null;
            try
            {
                string TypeName = v.Value.GetType().Name.ToLower();
                if (TypeName.Contains("hashtable")) { return false; }
                if (TypeName.Contains("list") || TypeName.Contains("[]")) { return false; }
                if (TypeName.Contains("datatable")) { return false; }
                outvar = $"{v.Value}";
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// "True" or "False" in any case is matched after lower-casing; anything else returns true
        /// with false.
        /// </summary>
        internal static bool ToBoolean(PythonVariable v, out bool outvar)
        {
            outvar = false;
            try
            {
                string sValue = $"{v.Value}".ToLower();
                if (sValue == "false")
                {
                    outvar = false;
                }
                if (sValue == "true")
                {
                    outvar = true;
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// On a '.' culture "2.5e3" parses at the first attempt as 2500, since NumberStyles.Float
        /// allows an exponent.
        /// </summary>
        internal static bool ToFloat(PythonVariable v, out float outvar)
        {
            outvar = 0;
            try
            {
                string value = $"{v.Value}";
                if (float.TryParse(value, NumberStyles.Float, CultureInfo.CurrentCulture, out outvar))
                {
                    return true;
                }
                value = value.Replace(".", ",");
                if (float.TryParse(value, NumberStyles.Float, CultureInfo.CurrentCulture, out outvar))
                {
                    return true;
                }
                value = value.Replace(",", ".");
                if (float.TryParse(value, NumberStyles.Float, CultureInfo.CurrentCulture, out outvar))
                {
                    return true;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Text with a group separator, such as "1,000.5", fails all three attempts on both '.' and
        /// ',' cultures, because NumberStyles.Float forbids group separators.
        /// </summary>
        internal static bool ToDecimal(PythonVariable v, out decimal outvar)
        {
            outvar = 0;
            try
            {
                string sValue = $"{v.Value}";
                if (decimal.TryParse(sValue, NumberStyles.Float, CultureInfo.CurrentCulture, out outvar))
                {
                    return true;
                }
                sValue = sValue.Replace(".", ",");
                if (decimal.TryParse(sValue, NumberStyles.Float, CultureInfo.CurrentCulture, out outvar))
                {
                    return true;
                }
                sValue = sValue.Replace(",", ".");
                if (decimal.TryParse(sValue, NumberStyles.Float, CultureInfo.CurrentCulture, out outvar))
                {
                    return true;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Refuses anything whose type name is not exactly DataTable, ignoring case.
        /// </summary>
        internal static bool ToDataTable(PythonVariable v, out DataTable outvar)
        {
            outvar = null;
            try
            {
                if (v.Value.GetType().Name.ToLower() != "datatable")
                {
                    return false;
                }
                outvar = (DataTable)v.Value;
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Refuses anything whose type name is not exactly Hashtable, ignoring case.
        /// </summary>
        internal static bool ToHashtable(PythonVariable v, out Hashtable outvar)
        {
            outvar = null;
            try
            {
                if (v.Value.GetType().Name.ToLower() != "hashtable")
                {
                    return false;
                }
                outvar = (Hashtable)v.Value;
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Builds a new list holding the same element objects as the source list or array.
        /// </summary>
        internal static bool ToListObject(PythonVariable v, out List<object> outvar)
        {
            outvar = null;
            try
            {
                string TypeName = v.Value.GetType().Name.ToLower();
                if (TypeName.Contains("list") == false && TypeName.Contains("[]") == false)
                {
                    return false;
                }
                outvar = new List<object>();
                foreach (dynamic value in (dynamic)v.Value)
                {
                    outvar.Add(value);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Gives one string per element, formatted in the current culture.
        /// </summary>
        internal static bool ToListString(PythonVariable v, out List<string> outvar)
        {
            outvar = null;
            try
            {
                string TypeName = v.Value.GetType().Name.ToLower();
                if (TypeName.Contains("list") == false && TypeName.Contains("[]") == false)
                {
                    return false;
                }
                outvar = new List<string>();
                foreach (object value in (dynamic)v.Value)
                {
                    outvar.Add($"{value}");
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
