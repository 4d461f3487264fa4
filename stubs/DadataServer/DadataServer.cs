// Stand-in for Dadata's suggestions server (a service that can't be had here), for loopback only:
// POST /findById/party with {"query": "<INN or OGRN>"} and "Authorization: Token ..." answers
// {"suggestions": [...]} from the companies of a JSON file (an array of Dadata suggestions).
// Run: dotnet DadataServer.dll [port] [companies.json]; the default is 5080 and the file beside it.
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace DadataServer
{
    public static class Server
    {
        public static HttpListener Start(int port, string companiesFile)
        {
            JArray companies = JArray.Parse(File.ReadAllText(companiesFile));
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = await listener.GetContextAsync(); }
                    catch { break; }
                    Answer(context, companies);
                }
            });
            return listener;
        }

        private static void Answer(HttpListenerContext context, JArray companies)
        {
            var response = context.Response;
            string body;
            if (!(context.Request.Headers["Authorization"] ?? "").StartsWith("Token "))
            {
                response.StatusCode = 401;
                body = "{\"message\":\"Zero-length key provided\"}";
            }
            else if (context.Request.HttpMethod != "POST" || !context.Request.Url.AbsolutePath.EndsWith("/findById/party"))
            {
                response.StatusCode = 404;
                body = "{\"message\":\"Not found\"}";
            }
            else
            {
                string query = (string)JObject.Parse(new StreamReader(context.Request.InputStream).ReadToEnd())["query"] ?? "";
                var found = companies.Where(c => (string)c["data"]["inn"] == query || (string)c["data"]["ogrn"] == query);
                body = new JObject { ["suggestions"] = new JArray(found) }.ToString();
            }
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            response.ContentType = "application/json; charset=utf-8";
            response.OutputStream.Write(bytes);
            response.Close();
        }

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 5080;
            string file = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "companies.json");
            Start(port, file);
            Console.WriteLine($"Dadata stand-in on http://127.0.0.1:{port}/ with {file}; Ctrl+C stops it.");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
