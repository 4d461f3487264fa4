/*
 * Writes page text to Temp/Log/{block_id}.html beside the executing assembly and silently ignores
 * any failure, so logging never interrupts the caller.
 */
using System.Reflection;
using System.Text;

namespace BravaRex
{
    /// <summary>
    /// Класс генерации файла ошибки
    /// </summary>
    public class ClassLog
    {
        #region Методы...

        /// <summary>
        /// Сохранение текста страницы в файл Temp\Log\{block_id}.html рядом со сборкой
        /// </summary>
        public static void SaveHtmlPage(string block_id, string pageText, string encoding)
        {
            try
            {
                string dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                string filename = Path.Combine(dir, "Temp", "Log", block_id + ".html");
                // CreateDirectory also creates missing parent folders and does nothing when they
                // already exist.
                Directory.CreateDirectory(Path.GetDirectoryName(filename));
                Encoding en = Encoding.Default;
                // Only the exact string "UTF8" selects UTF-8; any other value, including null or
                // "utf8", keeps Encoding.Default.
                if (encoding == "UTF8")
                {
                    en = Encoding.UTF8;
                }

                File.WriteAllText(filename, pageText, en);
            }
            catch
            {
            }
        }

        #endregion
    }
}
