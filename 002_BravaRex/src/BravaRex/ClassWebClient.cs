using Newtonsoft.Json;
using System.Net;
using System.Net.Mail;

namespace BravaRex
{
    /// <summary>
    /// Класс веб-клиента с возможностью управлять таймаутами
    /// </summary>
    public class ClassWebClient : WebClient
    {
        /// <summary>
        /// Timeout is in milliseconds; reads and writes get ten times as long, so the default 10000
        /// gives 100000 ms.
        /// </summary>
        public Int32 Timeout { get; set; } = 10000;
        public Int32 StatusCode { get; set; } = 200;
        public String ErrorString { get; set; } = "";

        protected override WebRequest GetWebRequest(Uri uri)
        {
            WebRequest w = base.GetWebRequest(uri);
            w.Timeout = Timeout;
            ((HttpWebRequest)w).Timeout = Timeout;
            ((HttpWebRequest)w).ReadWriteTimeout = (Timeout * 10);
            //
            return w;
        }

        /// <summary>
        /// Загрузка страницы с обработкой исключения
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public string MyDownloadString(string url)
        {
            try
            {
                // Status values are reset before each call so a leftover error from an earlier
                // request is not reported.
                StatusCode = 200;
                ErrorString = "";
                // Если есть ошибка 404, то происходит исключение и далее выход
                // http://stackoverflow.com/questions/949860/how-to-check-for-the-type-of-exception
                // Исключение на сетевом уровне tcp - WebException
                // Если запрошенный код не существует, то выдает ошибку 404
                return DownloadString(url);
            }
            catch (WebException ex)
            {
                // Это поймали при работоспособности сайта
                if (ex.Response != null)
                {
                    ErrorString = ((HttpWebResponse)ex.Response).StatusDescription;
                    // A server that replied with an error keeps its HTTP code, such as 404; a
                    // network failure with no response is reported as -1.
                    StatusCode = (Int32)((HttpWebResponse)ex.Response).StatusCode;
                    ex.Response.Dispose();
                }
                else
                {
                    ErrorString = ex.Message;
                    StatusCode = -1;
                }
            }
            catch (Exception ex)
            {
                // Это поймали, когда сайт не работает и не был создан httpresponce
                StatusCode = -1;
                ErrorString = ex.Message;
            }
            // Failure yields an empty string, which looks like an empty page, so callers have to
            // check StatusCode.
            return "";
        }

        /// <summary>
        /// Загрузка файла с обработкой исключения (таймауты можно контролировать)
        /// </summary>
        /// <param name="url"></param>
        /// <param name="fileName"></param>
        public void MyDownloadFile(string url, string fileName)
        {
            try
            {
                StatusCode = 200;
                ErrorString = "";
                // Если есть ошибка 404, то происходит исключение и далее выход
                // http://stackoverflow.com/questions/949860/how-to-check-for-the-type-of-exception
                // Исключение на сетевом уровне tcp - WebException
                // Если запрошенный код не существует, то выдает ошибку 404
                DownloadFile(url, fileName);
            }
            catch (WebException ex)
            {
                // Это поймали при работоспособности сайта
                if (ex.Response != null)
                {
                    ErrorString = ((HttpWebResponse)ex.Response).StatusDescription;
                    StatusCode = (Int32)((HttpWebResponse)ex.Response).StatusCode;
                    ex.Response.Dispose();
                }
                else
                {
                    ErrorString = ex.Message;
                    StatusCode = -1;
                }
            }
            catch (Exception ex)
            {
                // Это поймали, когда сайт не работает и не был создан httpresponce
                StatusCode = -1;
                ErrorString = ex.Message;
            }
        }
    }
}
