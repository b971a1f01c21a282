// Stand-in for the game's high-score server (mobile.php, mobile2.php) and the publisher's site-lock server
// (servertest.php, which it always refuses). It keeps the results that it is sent while it runs, and takes
// requests in proxy form: point http_proxy (or WebRequest.DefaultWebProxy) at it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

namespace ScoreServer
{
    public sealed class ScoreServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly List<string[]> results = new List<string[]>();

        public ScoreServer(int port)
        {
            listener.Prefixes.Add("http://+:" + port + "/");
            listener.Start();
            Task.Run(Serve);
        }

        public static void Main(string[] args)
        {
            using (new ScoreServer(int.Parse(args[0])))
            {
                Console.WriteLine("Score server on port " + args[0]);
                Thread.Sleep(Timeout.Infinite);
            }
        }

        public void Dispose()
        {
            listener.Close();
        }

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context = await listener.GetContextAsync();
                string path = context.Request.Url.AbsolutePath;
                var form = HttpUtility.ParseQueryString(new StreamReader(context.Request.InputStream).ReadToEnd());
                string answer = "";
                if (path != "/mobile.php" && path != "/mobile2.php")
                {
                    context.Response.StatusCode = (int)HttpStatusCode.Forbidden;
                }
                else if (form["type"] == "new")
                {
                    results.Add(new[] { form["name"], form["score"], DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString(), form["pi"] });
                }
                else
                {
                    // Every result, the best score first, or only the best: name, score, time, pi, as the game reads them.
                    IEnumerable<string[]> rows = results.OrderByDescending(r => double.TryParse(r[1], CultureInfo.InvariantCulture, out double score) ? score : 0);
                    answer = string.Concat(rows.Take(form["type"] == "best" ? 1 : results.Count).Select(r => "name=" + r[0] + "&score=" + r[1] + "&time=" + r[2] + "&pi=" + r[3] + "&"));
                }
                Console.WriteLine(context.Request.HttpMethod + " " + context.Request.Url + " " + form + ": " + context.Response.StatusCode);
                byte[] body = Encoding.UTF8.GetBytes(answer);
                context.Response.OutputStream.Write(body);
                context.Response.Close();
            }
        }
    }
}
