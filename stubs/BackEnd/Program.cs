// Stand-in for the product's back end, which is outside and unreachable here: a small HttpListener
// program on 127.0.0.1 (port from its first argument). It serves the page settings of a name from
// pagesettings.json beside it, each entry base64-encoded as the client expects ("{host}" in an entry
// becomes this server's address), and accepts uploaded jobs, keeping each upload as a line of
// jobs-received.txt beside it. Under /site/ it also stands in for the recruiting site's resume inbox:
// the inbox page (inbox.html), its list endpoint, 20 resumes a page filtered by tab (0 is all) from a
// resume file (its second argument, else resumes.json beside it), and its date-range endpoint.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BackEnd
{
    public static class Program
    {
        private static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory;
        private static string host;
        private static string resumeFile;

        public static void Main(string[] args)
        {
            host = "http://127.0.0.1:" + args[0];
            resumeFile = args.Length > 1 ? args[1] : Path.Combine(Folder, "resumes.json");
            var listener = new HttpListener();
            listener.Prefixes.Add(host + "/");
            listener.Start();
            Console.WriteLine("listening on " + host);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    string answer = Handle(context.Request);
                    context.Response.ContentType = answer.StartsWith("<") ? "text/html; charset=utf-8" : "application/json; charset=utf-8";
                    Answer(context, answer);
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
                case "/site/inbox":
                    return File.ReadAllText(Path.Combine(Folder, "inbox.html"));
                case "/site/list":
                    return ResumeList(HttpUtility.ParseQueryString(body));
                case "/site/daterange":
                    return "{\"status\":true}";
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

        private static string ResumeList(NameValueCollection form)
        {
            int tab = int.Parse(form["resumeTabType"]);
            var resumes = JArray.Parse(File.ReadAllText(resumeFile)).Where(r => tab == 0 || r["tabs"].Values<int>().Contains(tab)).ToList();
            var page = resumes.Skip(int.Parse(form["pageIndex"]) * 20).Take(20);
            var result = new JObject { ["totalcount"] = resumes.Count, ["resumelist"] = new JArray(page) };
            return new JObject { ["result"] = result }.ToString(Formatting.None);
        }

        private static void Answer(HttpListenerContext context, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }
}
