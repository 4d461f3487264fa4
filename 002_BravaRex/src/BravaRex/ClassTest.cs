/*
 * Returns a dynamic ExpandoObject with five fixed string header fields, so callers read Subject,
 * From_Name, From_Email, Date_Sent and MessageID by late binding.
 */
using TdLib;
using System.Dynamic;

namespace BravaRex
{
    /// <summary>
    /// Тестовый класс для проверки работоспособности после разработки
    /// </summary>
    public class ClassTest
    {
        public static object Get_Message_Headers1()
        {
            dynamic result = new ExpandoObject();
            result.Subject = ("BDE1");
            result.From_Name = ("BDE2");
            result.From_Email = ("BDE3");
            result.Date_Sent = ("BDE4");
            result.MessageID = ("BDE5");
            //
            return result;
        }

    }
}
