// Stand-in for the product's back end, which is outside and unreachable here: a small HttpListener
// program on 127.0.0.1 (port from its first argument). It serves the page settings of a name from
// pagesettings.json beside it, each entry base64-encoded as the client expects ("{host}" in an entry
// becomes this server's address), and accepts uploaded jobs, keeping each upload as a line of
// jobs-received.txt beside it.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BackEnd
{
    public static class Program
    {
        private static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory;
        private static string host;

        public static void Main(string[] args)
        {
            host = "http://127.0.0.1:" + args[0];
            var listener = new HttpListener();
            listener.Prefixes.Add(host + "/");
            listener.Start();
            Console.WriteLine("listening on " + host);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    Answer(context, Handle(context.Request));
                }
                catch (Exception ex)
                {
                    context.Response.StatusCode = 500;
                    Answer(context, ex.Message);
                }
            }
        }

        private static string Handle(HttpListenerRequest request)
        {
            string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
            switch (request.Url.AbsolutePath)
            {
                case "/api/js":
                    return PageSettings(request.QueryString["name"]);
                case "/api/thdjob":
                    return AddJobs(body);
                default:
                    throw new FileNotFoundException(request.Url.AbsolutePath);
            }
        }

        private static string PageSettings(string name)
        {
            var settings = (JObject)JObject.Parse(File.ReadAllText(Path.Combine(Folder, "pagesettings.json")))[name ?? ""];
            var result = settings == null ? new JArray() : new JArray(settings.Properties().Select(p => new JObject
            {
                ["Name"] = p.Name,
                ["JsContent"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(((string)p.Value).Replace("{host}", host)))
            }));
            return new JObject { ["status"] = result.Count > 0, ["result"] = result }.ToString(Formatting.None);
        }

        private static string AddJobs(string body)
        {
            bool accepted;
            try
            {
                accepted = JToken.Parse(body) is JArray jobs && jobs.Count > 0;
            }
            catch (JsonReaderException)
            {
                accepted = false;
            }
            if (accepted)
            {
                File.AppendAllText(Path.Combine(Folder, "jobs-received.txt"), body.Replace("\n", " ") + "\n");
            }
            return new JObject { ["status"] = accepted }.ToString(Formatting.None);
        }

        private static void Answer(HttpListenerContext context, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }
}
