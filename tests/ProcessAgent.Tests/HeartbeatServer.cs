using System;
using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Web;

namespace ProcessAgent.Tests
{
    /// <summary>
    /// The remote-debug server on loopback: records each heartbeat (path, Authorization and form)
    /// and answers {"ok":true}.
    /// </summary>
    internal sealed class HeartbeatServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        internal readonly BlockingCollection<(string path, string authorization, NameValueCollection form)> Beats = new BlockingCollection<(string, string, NameValueCollection)>();
        internal string Address { get; }

        internal HeartbeatServer()
        {
            int port = new Random().Next(20000, 60000);
            Address = $"http://127.0.0.1:{port}/";
            listener.Prefixes.Add(Address);
            listener.Start();
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = await listener.GetContextAsync(); }
                    catch { break; }
                    string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                    Beats.Add((context.Request.Url.AbsolutePath, context.Request.Headers["Authorization"], HttpUtility.ParseQueryString(body)));
                    byte[] answer = Encoding.UTF8.GetBytes("{\"ok\":true,\"debugger\":null}");
                    context.Response.ContentType = "application/json";
                    context.Response.OutputStream.Write(answer, 0, answer.Length);
                    context.Response.Close();
                }
            });
        }

        public void Dispose() => listener.Close();
    }
}
