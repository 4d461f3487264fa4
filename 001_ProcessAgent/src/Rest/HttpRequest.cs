using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;

namespace Rest
{
    /// <summary>
    /// One form POST: the parameters are sent as application/x-www-form-urlencoded, with the
    /// timeouts, redirect and certificate rules and Authorization header set on it. An answer other
    /// than 2xx throws a WebException.
    /// </summary>
    public class HttpRequest : IDisposable
    {
        private readonly List<KeyValuePair<string, string>> parameters = new List<KeyValuePair<string, string>>();

        public bool AllowInvalidServerCertificate { get; set; } = false;
        public bool FollowRedirects { get; set; } = true;
        public int Timeout { get; set; } = 100000;
        public int ConnectTimeout { get; set; } = 100000;
        public int ReadWriteTimeout { get; set; } = 300000;
        public string Authorization { get; set; } = "";

        public void AddParam(string name, object value)
        {
            parameters.Add(new KeyValuePair<string, string>(name, string.Format("{0}", value)));
        }

        /// <summary>
        /// The form of the parameters added so far, URL-encoded in their order.
        /// </summary>
        public string Form()
        {
            var form = new StringBuilder();
            foreach (var parameter in parameters)
            {
                if (form.Length > 0) form.Append('&');
                form.Append(Uri.EscapeDataString(parameter.Key)).Append('=').Append(Uri.EscapeDataString(parameter.Value));
            }
            return form.ToString();
        }

        /// <summary>
        /// Posts the form to the address and returns the answer's text.
        /// </summary>
        public string Post(string address)
        {
            var request = (HttpWebRequest)WebRequest.Create(address);
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            request.AllowAutoRedirect = FollowRedirects;
            // HttpWebRequest has one timeout for connecting and answering, so the shorter applies.
            request.Timeout = Math.Min(Timeout, ConnectTimeout);
            request.ReadWriteTimeout = ReadWriteTimeout;
            if (AllowInvalidServerCertificate)
                request.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => true;
            if (!string.IsNullOrEmpty(Authorization))
                request.Headers[HttpRequestHeader.Authorization] = Authorization;

            byte[] body = Encoding.UTF8.GetBytes(Form());
            request.ContentLength = body.Length;
            using (Stream stream = request.GetRequestStream())
                stream.Write(body, 0, body.Length);
            using (var response = (HttpWebResponse)request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                return reader.ReadToEnd();
        }

        public void Dispose()
        {
            parameters.Clear();
        }
    }

    public static class Protocol
    {
        /// <summary>
        /// The JSON serializer of the robot's server protocol.
        /// </summary>
        public static JavaScriptSerializer Json() => new JavaScriptSerializer();
    }
}
