/*
 * Drives DSkinBlinkBrowserClient against a local HttpListener that returns the test page at the
 * root and answers any other path with "answer to " plus the request body. xUnit builds a new
 * instance for each test and disposes it afterwards, so every test gets its own listener and
 * browser. Each test loads the page, waits until it is ready, then acts on it through scripts,
 * mouse and key input, or the client's request and response events. Results are checked by polling
 * rather than by waiting on a signal.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using BelriRio;
using Xunit;

namespace EVLAVAN.HR.Tests
{
    public class BrowserTests : IDisposable
    {
        /// <summary>
        /// at(id) gives a point 5 pixels inside an element's top-left corner as "x;y", so the
        /// absolutely placed button at left 50 and top 60 yields "55;65".
        /// </summary>
        private const string Page = @"<html><body>
<button id='b' style='position:absolute;left:50px;top:60px;width:80px;height:30px' onclick='this.textContent=""clicked""'>b</button>
<input id='t' style='position:absolute;left:50px;top:120px'>
<script>
function post(path, body) { var x = new XMLHttpRequest(); x.open('POST', path); x.send(body); }
function at(id) { var r = document.getElementById(id).getBoundingClientRect(); return (r.left + 5) + ';' + (r.top + 5); }
</script></body></html>";

        private readonly HttpListener listener = new HttpListener();
        private readonly string root = "http://127.0.0.1:" + InstallerTests.FreePort() + "/";
        private readonly DSkinBlinkBrowserClient browser = new DSkinBlinkBrowserClient { Width = 400, Height = 300 };

        public BrowserTests()
        {
            listener.Prefixes.Add(root);
            listener.Start();
            // The root path gets Page. Every other path echoes its body, which is where
            // PostsRaiseTheirBodyAndHookedResponsesTheirContent gets "answer to
            // resumeTabType=1&pageIndex=0".
            Task.Run(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context = listener.GetContext();
                    string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                    byte[] answer = Encoding.UTF8.GetBytes(context.Request.Url.AbsolutePath == "/" ? Page : "answer to " + body);
                    context.Response.OutputStream.Write(answer, 0, answer.Length);
                    context.Response.Close();
                }
            });
        }

        public void Dispose()
        {
            browser.Dispose();
            listener.Close();
        }

        /// <summary>
        /// Returns null if the callback has not run by the time InvokeJSAction returns. The tests
        /// expect it to have run already when the last argument is false.
        /// </summary>
        private string Run(string js)
        {
            string text = null;
            browser.InvokeJSAction(js, result => text = result, false);
            return text;
        }

        private void Load()
        {
            browser.Url = root;
            // Also waits for the page's script to define at, so that the calls to at that follow
            // cannot fail on a half-loaded page.
            Until(() => Run("return document.readyState") == "complete" && Run("return typeof at") == "function");
        }

        /// <summary>
        /// Polls up to 100 times with 100 ms between tries, about ten seconds in all, then asserts
        /// one final check.
        /// </summary>
        private static void Until(Func<bool> done)
        {
            for (int i = 0; i < 100 && !done(); i++)
            {
                Thread.Sleep(100);
            }
            Assert.True(done());
        }

        /// <summary>
        /// Set as GlobalObjectJs, its public Notify is callable from the page by name. A call from
        /// the page only stores the text, which the test then waits for.
        /// </summary>
        public class Bridge
        {
            public string Received;

            public void Notify(string text) => Received = text;
        }

        [Fact]
        public void ScriptsClicksKeysAndTheGlobalObjectReachThePage()
        {
            var bridge = new Bridge();
            browser.GlobalObjectJs = bridge;
            Load();

            Assert.Equal("2", Run("return 1 + 1"));
            // A script with no return value comes back as an empty string, not null.
            Assert.Equal("", Run("var nothing = 1;"));

            string[] b = Run("return at('b')").Split(';');
            browser.MouseMove(int.Parse(b[0]), int.Parse(b[1]));
            browser.MouseClick(int.Parse(b[0]), int.Parse(b[1]));
            Until(() => Run("return document.getElementById('b').textContent") == "clicked");

            string[] t = Run("return at('t')").Split(';');
            browser.MouseClick(int.Parse(t[0]), int.Parse(t[1]));
            foreach (char c in "12")
            {
                // The keys go to the input box focused by the click above, so its value becomes
                // "12".
                browser.FireKeyPressEvent(c, 0);
            }
            Assert.Equal("12", Run("return document.getElementById('t').value"));

            Run("Notify('from the page')");
            Until(() => bridge.Received == "from the page");
        }

        [Fact]
        public void PostsRaiseTheirBodyAndHookedResponsesTheirContent()
        {
            var bodies = new ConcurrentQueue<string>();
            var responses = new ConcurrentQueue<string>();
            browser.GetPostBodyCall += (s, e) => bodies.Enqueue(new Uri(e.Url).AbsolutePath + " " + browser.GetPostData(e.PostBody));
            // Only requests to /hooked are marked as hooked. The assertion below expects
            // ResponseEndCall to fire for that one alone, while GetPostBodyCall fires for both
            // posts.
            browser.ResponseBeginCall += (s, e) => e.IsNetHookRequest = e.Url.EndsWith("/hooked");
            browser.ResponseEndCall += (s, e) => responses.Enqueue(new Uri(e.Url).AbsolutePath + " " + Encoding.UTF8.GetString(e.BufData));
            Load();

            Run("post('/plain', 'b=2')");
            Until(() => bodies.Count == 1);
            Run("post('/hooked', 'resumeTabType=1&pageIndex=0')");
            Until(() => responses.Count == 1);

            Assert.Equal(new[] { "/plain b=2", "/hooked resumeTabType=1&pageIndex=0" }, bodies.ToArray());
            Assert.Equal(new[] { "/hooked answer to resumeTabType=1&pageIndex=0" }, responses.ToArray());
        }
    }
}
