using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using DSkin.DirectUI;
using Newtonsoft.Json.Linq;

namespace BelriRio
{
    /// <summary>
    /// 浏览器控件：显示网页，转发鼠标键盘，执行脚本，报告网络请求
    /// </summary>
    public class DSkinBlinkBrowserClient : DuiBaseControl
    {
        private readonly object coreLock = new object();
        private readonly ConcurrentDictionary<string, string> hookedRequests = new ConcurrentDictionary<string, string>();
        private readonly System.Windows.Forms.Timer paintTimer = new System.Windows.Forms.Timer { Interval = 250 };
        private ChromiumView core;
        private Image page;
        private int painting;
        private string url = "";
        private float zoomFactor = 1;
        private object globalObjectJs;

        /// <summary>
        /// 有请求体的请求发出时
        /// </summary>
        public event EventHandler<GetPostBodyEventArgs> GetPostBodyCall;

        /// <summary>
        /// 每个请求发出时；设置 IsNetHookRequest 后，其响应结束时触发 ResponseEndCall
        /// </summary>
        public event EventHandler<ResponseBeginEventArgs> ResponseBeginCall;

        /// <summary>
        /// 被挂钩的请求的响应完整到达时
        /// </summary>
        public event EventHandler<ResponseEndEventArgs> ResponseEndCall;

        public DSkinBlinkBrowserClient()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.Selectable, true);
            paintTimer.Tick += PaintTimer_Tick;
        }

        /// <summary>
        /// 网址；设置时打开该页面
        /// </summary>
        [DefaultValue("")]
        public string Url
        {
            get { return url; }
            set
            {
                url = value ?? "";
                if (url.Length > 0)
                {
                    CreateCore();
                    core.Navigate(url);
                }
            }
        }

        /// <summary>
        /// 是否可以按住 Ctrl 滚动滚轮缩放
        /// </summary>
        [DefaultValue(false)]
        public bool IsCanZoom { get; set; }

        /// <summary>
        /// 缩放比例
        /// </summary>
        [DefaultValue(1f)]
        public float ZoomFactor
        {
            get { return zoomFactor; }
            set
            {
                zoomFactor = value;
                core?.Resize(Math.Max(Width, 1), Math.Max(Height, 1), zoomFactor);
            }
        }

        /// <summary>
        /// 供网页脚本调用的对象：其公共方法可按名称调用，参数为一个字符串
        /// </summary>
        [Browsable(false)]
        public object GlobalObjectJs
        {
            get { return globalObjectJs; }
            set
            {
                globalObjectJs = value;
                if (core != null)
                {
                    BindGlobalObject();
                }
            }
        }

        /// <summary>
        /// 创建浏览器内核
        /// </summary>
        public void CreateCore()
        {
            lock (coreLock)
            {
                if (core != null)
                {
                    return;
                }
                var view = new ChromiumView(Math.Max(Width, 1), Math.Max(Height, 1), zoomFactor);
                view.RequestSent += Core_RequestSent;
                view.LoadingFinished += Core_LoadingFinished;
                view.BindingCalled += Core_BindingCalled;
                core = view;
                if (globalObjectJs != null)
                {
                    BindGlobalObject();
                }
            }
        }

        /// <summary>
        /// 执行脚本（函数体，return 的值以文本返回），再以结果回调
        /// </summary>
        public void InvokeJSAction(string js, Action<string> callback, bool isDebug = false)
        {
            CreateCore();
            string result = core.Evaluate(js);
            if (isDebug)
            {
                System.Diagnostics.Trace.WriteLine(js + " => " + result);
            }
            callback?.Invoke(result);
        }

        public new void MouseMove(int x, int y)
        {
            CreateCore();
            core.Mouse("mouseMoved", x, y);
        }

        public new void MouseClick(int x, int y)
        {
            CreateCore();
            core.Mouse("mousePressed", x, y, 1);
            core.Mouse("mouseReleased", x, y, 1);
        }

        /// <summary>
        /// 按下一个字符键
        /// </summary>
        public void FireKeyPressEvent(uint charCode, uint flags)
        {
            CreateCore();
            core.KeyPress((char)charCode);
        }

        /// <summary>
        /// 请求体的文本
        /// </summary>
        public string GetPostData(byte[] postBody)
        {
            return postBody == null ? "" : Encoding.UTF8.GetString(postBody);
        }

        private void Core_RequestSent(string requestId, string requestUrl, string body)
        {
            if (body != null)
            {
                GetPostBodyCall?.Invoke(this, new GetPostBodyEventArgs { Url = requestUrl, PostBody = Encoding.UTF8.GetBytes(body) });
            }
            var begin = new ResponseBeginEventArgs { Url = requestUrl };
            ResponseBeginCall?.Invoke(this, begin);
            if (begin.IsNetHookRequest)
            {
                hookedRequests[requestId] = requestUrl;
            }
        }

        private void Core_LoadingFinished(string requestId)
        {
            string requestUrl;
            if (hookedRequests.TryRemove(requestId, out requestUrl))
            {
                ResponseEndCall?.Invoke(this, new ResponseEndEventArgs { Url = requestUrl, BufData = core.ResponseBody(requestId) });
            }
        }

        private void BindGlobalObject()
        {
            core.AddBinding("__netCall");
            var script = new StringBuilder();
            foreach (MethodInfo method in globalObjectJs.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly).Where(m => !m.IsSpecialName))
            {
                script.Append("window['" + method.Name + "'] = function (a) { __netCall(JSON.stringify({ m: '" + method.Name + "', a: a === undefined ? '' : String(a) })); };");
            }
            core.AddScript(script.ToString());
        }

        private void Core_BindingCalled(string payload)
        {
            JObject call = JObject.Parse(payload);
            object target = globalObjectJs;
            MethodInfo method = target?.GetType().GetMethod((string)call["m"]);
            if (method == null)
            {
                return;
            }
            object[] args = method.GetParameters().Length == 1 ? new object[] { (string)call["a"] } : new object[0];
            Action invoke = () => method.Invoke(target, args);
            if (IsHandleCreated)
            {
                BeginInvoke(invoke);
            }
            else
            {
                invoke();
            }
        }

        private void PaintTimer_Tick(object sender, EventArgs e)
        {
            ChromiumView view = core;
            if (view == null || !Visible || Interlocked.Exchange(ref painting, 1) == 1)
            {
                return;
            }
            Task.Run(() =>
            {
                try
                {
                    Image shot = Image.FromStream(new MemoryStream(view.Screenshot()));
                    BeginInvoke(new Action(() =>
                    {
                        page?.Dispose();
                        page = shot;
                        Invalidate();
                    }));
                }
                catch (Exception)
                {
                }
                finally
                {
                    painting = 0;
                }
            });
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            paintTimer.Start();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.Clear(BackColor);
            if (page != null)
            {
                e.Graphics.DrawImage(page, 0, 0, page.Width, page.Height);
            }
            base.OnPaint(e);
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            core?.Resize(Math.Max(Width, 1), Math.Max(Height, 1), zoomFactor);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            core?.Mouse("mouseMoved", e.X / zoomFactor, e.Y / zoomFactor);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            Focus();
            core?.Mouse("mousePressed", e.X / zoomFactor, e.Y / zoomFactor, e.Clicks);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            core?.Mouse("mouseReleased", e.X / zoomFactor, e.Y / zoomFactor, 1);
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            if ((ModifierKeys & Keys.Control) == Keys.Control)
            {
                if (IsCanZoom)
                {
                    ZoomFactor = Math.Max(0.25f, ZoomFactor + (e.Delta > 0 ? 0.1f : -0.1f));
                }
            }
            else
            {
                core?.Wheel(e.X / zoomFactor, e.Y / zoomFactor, -e.Delta);
            }
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            base.OnKeyPress(e);
            core?.KeyPress(e.KeyChar);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                paintTimer.Dispose();
                core?.Dispose();
                page?.Dispose();
            }
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// 作为 DirectUI 元素的浏览器，FrmMBPage 所用
    /// </summary>
    public class DirectBlinkBrowser : DSkinBlinkBrowserClient
    {
    }

    public class GetPostBodyEventArgs : EventArgs
    {
        public string Url { get; set; }

        /// <summary>
        /// 请求体，用 GetPostData 取其文本
        /// </summary>
        public byte[] PostBody { get; set; }
    }

    public class ResponseBeginEventArgs : EventArgs
    {
        public string Url { get; set; }

        /// <summary>
        /// 设为 true 时截获该请求的响应
        /// </summary>
        public bool IsNetHookRequest { get; set; }
    }

    public class ResponseEndEventArgs : EventArgs
    {
        public string Url { get; set; }

        /// <summary>
        /// 响应的全部内容
        /// </summary>
        public byte[] BufData { get; set; }
    }

    public static class MiniBlinkInit
    {
        /// <summary>
        /// 是否运行在窗体设计器中
        /// </summary>
        public static bool IsDesigntime()
        {
            return LicenseManager.UsageMode == LicenseUsageMode.Designtime
                || System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("devenv", StringComparison.OrdinalIgnoreCase);
        }
    }
}
