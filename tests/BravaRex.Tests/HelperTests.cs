using System.Data;
using System.Net;
using System.Text;
using Xunit;

namespace BravaRex.Tests
{
    public class HelperTests
    {
        /// <summary>A loopback server: /page answers a text, /missing 404.</summary>
        private static (HttpListener, string) Serve()
        {
            int port = new Random().Next(20000, 60000);
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    var context = await listener.GetContextAsync();
                    bool found = context.Request.Url.AbsolutePath == "/page";
                    context.Response.StatusCode = found ? 200 : 404;
                    byte[] body = Encoding.UTF8.GetBytes(found ? "hello page" : "nothing");
                    context.Response.OutputStream.Write(body);
                    context.Response.Close();
                }
            });
            return (listener, $"http://127.0.0.1:{port}/");
        }

        [Fact]
        public void WebClientGetsStringsAndFilesAndReportsStatus()
        {
            var (listener, url) = Serve();
            using var client = new ClassWebClient { Timeout = 5000 };

            Assert.Equal("hello page", client.MyDownloadString(url + "page"));
            Assert.Equal(200, client.StatusCode);
            string file = Path.GetTempFileName();
            client.MyDownloadFile(url + "page", file);
            Assert.Equal("hello page", File.ReadAllText(file));

            Assert.Equal("", client.MyDownloadString(url + "missing"));
            Assert.Equal(404, client.StatusCode);
            listener.Stop();
            Assert.Equal("", client.MyDownloadString(url + "page"));
            Assert.Equal(-1, client.StatusCode);
        }

        [Fact]
        public void SaveHtmlPageWritesBesideTheLibrary()
        {
            ClassLog.SaveHtmlPage("block-7", "<p>Привет</p>", "UTF8");
            string file = Path.Combine(Path.GetDirectoryName(typeof(ClassLog).Assembly.Location), "Temp", "Log", "block-7.html");
            Assert.Equal("<p>Привет</p>", File.ReadAllText(file, Encoding.UTF8));
        }

        [Fact]
        public void CloneDataTableRefillsTheTableInPlace()
        {
            var source = new DataTable();
            source.Columns.Add("Id", typeof(int));
            source.Rows.Add(5);
            var target = new DataTable();
            target.Columns.Add("Old");
            target.Rows.Add("x");

            Assert.Same(target, Helper.CloneDataTable(target, source));
            Assert.Equal(typeof(int), target.Columns["Id"].DataType);
            Assert.Equal(5, target.Rows[0]["Id"]);
            Assert.Same(source, Helper.CloneDataTable("not a table", source));
        }

        [Fact]
        public void NewLinesFoldAndFiltersBecomeFileTypes()
        {
            Assert.Equal("a" + Environment.NewLine + "b" + Environment.NewLine + "c", "a\r\n\r\nb\rc".CorrectNewLineRN());

            var types = WindowOpenFile.ParseFilter("All files|*.*|Pictures|*.png; *.jpg", "jpg");
            Assert.Equal(new[] { "Pictures", "All files" }, types.Select(t => t.Name));
            Assert.Equal(new[] { "*.png", "*.jpg" }, types[0].Patterns);
            Assert.Empty(WindowOpenFile.ParseFilter("", ""));
        }
    }
}
