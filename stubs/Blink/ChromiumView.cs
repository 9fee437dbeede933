// Stand-in for the Blink engine (a Windows renderer that can't run here), compiled into BelriRio: each
// view starts its own headless Debian chromium and drives it over the DevTools protocol. It offers only
// what the BelriRio classes call: load a URL, run a script and give back its text, mouse and key input,
// zoom, a picture of the page, the network events and calls from the page's script. Its receive loop
// never waits on itself: results are handed to the waiting callers, events to a dispatch thread.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace BelriRio
{
    internal sealed class ChromiumView : IDisposable
    {
        private readonly Process process;
        private readonly string profile = Path.Combine(Path.GetTempPath(), "blink-" + Guid.NewGuid().ToString("N"));
        private readonly ClientWebSocket socket = new ClientWebSocket();
        private readonly SemaphoreSlim sendLock = new SemaphoreSlim(1);
        private readonly ConcurrentDictionary<int, TaskCompletionSource<JObject>> pending = new ConcurrentDictionary<int, TaskCompletionSource<JObject>>();
        private readonly BlockingCollection<JObject> events = new BlockingCollection<JObject>();
        private int lastId;

        /// <summary>A request is sent: its id, URL and body text (null when it has none).</summary>
        public event Action<string, string, string> RequestSent;

        /// <summary>A response has arrived whole: the request's id.</summary>
        public event Action<string> LoadingFinished;

        /// <summary>The page's script called a binding: its text argument.</summary>
        public event Action<string> BindingCalled;

        public ChromiumView(int width, int height, float zoom)
        {
            var start = new ProcessStartInfo("chromium", "--headless --no-sandbox --disable-gpu --disable-quic --no-first-run --disable-background-networking"
                + " --disable-component-update --disable-sync --user-data-dir=\"" + profile + "\" --remote-debugging-port=0 about:blank")
            { UseShellExecute = false, RedirectStandardError = true };
            process = Process.Start(start);
            AppDomain.CurrentDomain.ProcessExit += OnProcessExit;
            string line, browser = null;
            while (browser == null && (line = process.StandardError.ReadLine()) != null)
            {
                int at = line.IndexOf("DevTools listening on ", StringComparison.Ordinal);
                browser = at < 0 ? null : line.Substring(at + 22).Trim();
            }
            if (browser == null)
            {
                throw new InvalidOperationException("chromium did not start");
            }
            Task.Run(() => process.StandardError.ReadToEnd());
            string targets;
            using (var client = new WebClient())
            {
                targets = client.DownloadString("http://" + new Uri(browser).Authority + "/json/list");
            }
            string page = (string)JArray.Parse(targets).First(t => (string)t["type"] == "page")["webSocketDebuggerUrl"];
            socket.ConnectAsync(new Uri(page), CancellationToken.None).Wait();
            new Thread(Receive) { IsBackground = true, Name = "blink receive" }.Start();
            new Thread(Dispatch) { IsBackground = true, Name = "blink events" }.Start();
            Call("Page.enable");
            Call("Network.enable");
            Call("Runtime.enable");
            Resize(width, height, zoom);
        }

        public JObject Call(string method, object parameters = null)
        {
            int id = Interlocked.Increment(ref lastId);
            var answer = new TaskCompletionSource<JObject>(TaskCreationOptions.RunContinuationsAsynchronously);
            pending[id] = answer;
            var message = new JObject { ["id"] = id, ["method"] = method, ["params"] = parameters == null ? new JObject() : JObject.FromObject(parameters) };
            byte[] bytes = Encoding.UTF8.GetBytes(message.ToString(Newtonsoft.Json.Formatting.None));
            sendLock.Wait();
            try
            {
                socket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, CancellationToken.None).Wait();
            }
            finally
            {
                sendLock.Release();
            }
            if (!answer.Task.Wait(TimeSpan.FromSeconds(30)))
            {
                pending.TryRemove(id, out answer);
                throw new TimeoutException(method);
            }
            JObject reply = answer.Task.Result;
            if (reply["error"] != null)
            {
                throw new InvalidOperationException(method + ": " + reply["error"]["message"]);
            }
            return (JObject)reply["result"];
        }

        private void Receive()
        {
            var buffer = new byte[1 << 16];
            var message = new MemoryStream();
            try
            {
                while (socket.State == WebSocketState.Open)
                {
                    WebSocketReceiveResult part = socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None).Result;
                    if (part.MessageType == WebSocketMessageType.Close)
                    {
                        break;
                    }
                    message.Write(buffer, 0, part.Count);
                    if (!part.EndOfMessage)
                    {
                        continue;
                    }
                    JObject json = JObject.Parse(Encoding.UTF8.GetString(message.ToArray()));
                    message.SetLength(0);
                    TaskCompletionSource<JObject> answer;
                    if (json["id"] == null)
                    {
                        events.Add(json);
                    }
                    else if (pending.TryRemove((int)json["id"], out answer))
                    {
                        answer.TrySetResult(json);
                    }
                }
            }
            catch (Exception)
            {
            }
            events.CompleteAdding();
            foreach (var answer in pending.Values)
            {
                answer.TrySetCanceled();
            }
        }

        private void Dispatch()
        {
            foreach (JObject json in events.GetConsumingEnumerable())
            {
                try
                {
                    JToken p = json["params"];
                    switch ((string)json["method"])
                    {
                        case "Network.requestWillBeSent":
                            string body = (string)p["request"]["postData"];
                            if (body == null && (bool?)p["request"]["hasPostData"] == true)
                            {
                                body = (string)Call("Network.getRequestPostData", new { requestId = (string)p["requestId"] })["postData"];
                            }
                            RequestSent?.Invoke((string)p["requestId"], (string)p["request"]["url"], body);
                            break;
                        case "Network.loadingFinished":
                            LoadingFinished?.Invoke((string)p["requestId"]);
                            break;
                        case "Runtime.bindingCalled":
                            BindingCalled?.Invoke((string)p["payload"]);
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("blink event: " + ex);
                }
            }
        }

        public byte[] ResponseBody(string requestId)
        {
            JObject body = Call("Network.getResponseBody", new { requestId });
            return (bool)body["base64Encoded"] ? Convert.FromBase64String((string)body["body"]) : Encoding.UTF8.GetBytes((string)body["body"]);
        }

        public void Navigate(string url) => Call("Page.navigate", new { url });

        /// <summary>Runs the script as a function body; its return value comes back as text ("" for none).</summary>
        public string Evaluate(string script)
        {
            JObject result = Call("Runtime.evaluate", new { expression = "String((function(){" + script + "\n})() ?? '')", returnByValue = true, awaitPromise = true });
            return (string)result["result"]["value"] ?? "";
        }

        /// <summary>The view's size in screen pixels; the page lays out in that size divided by the zoom.</summary>
        public void Resize(int width, int height, float zoom)
        {
            Call("Emulation.setDeviceMetricsOverride", new { width = (int)(width / zoom), height = (int)(height / zoom), deviceScaleFactor = zoom, mobile = false });
        }

        public void Mouse(string type, double x, double y, int clickCount = 0)
        {
            Call("Input.dispatchMouseEvent", new { type, x, y, button = clickCount > 0 ? "left" : "none", clickCount });
        }

        public void Wheel(double x, double y, int deltaY)
        {
            Call("Input.dispatchMouseEvent", new { type = "mouseWheel", x, y, deltaX = 0, deltaY });
        }

        public void KeyPress(char c)
        {
            string text = c.ToString();
            Call("Input.dispatchKeyEvent", new { type = "keyDown", key = text, text, unmodifiedText = text });
            Call("Input.dispatchKeyEvent", new { type = "keyUp", key = text });
        }

        public byte[] Screenshot() => Convert.FromBase64String((string)Call("Page.captureScreenshot", new { format = "png" })["data"]);

        /// <summary>A function of that name on every page, whose calls raise BindingCalled.</summary>
        public void AddBinding(string name) => Call("Runtime.addBinding", new { name });

        /// <summary>Runs the script in the page now and in every page loaded later.</summary>
        public void AddScript(string source)
        {
            Call("Page.addScriptToEvaluateOnNewDocument", new { source });
            Call("Runtime.evaluate", new { expression = source });
        }

        private void OnProcessExit(object sender, EventArgs e) => Dispose();

        public void Dispose()
        {
            AppDomain.CurrentDomain.ProcessExit -= OnProcessExit;
            socket.Abort();
            try
            {
                if (!process.HasExited)
                {
                    process.Kill();
                    process.WaitForExit(5000);
                }
                Directory.Delete(profile, true);
            }
            catch (Exception)
            {
            }
        }
    }
}
