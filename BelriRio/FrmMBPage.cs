/*
 * Hosts a single DirectBlinkBrowser that fills a DSkin form, and passes the form's
 * Blowser-category properties straight through to that browser. The constructor builds the browser
 * in Initialize before anything else, so the forwarding properties only work once construction has
 * finished. The browser core is created when IsCreateCore is set to true. At design time the
 * browser is built but not added to the form's DUI controls.
 */
using DSkin.Forms;
using DSkin.DirectUI;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace BelriRio
{
    /// <summary>
    /// 一个miniblink页面
    /// </summary>
    public class FrmMBPage : DSkinForm
    {
      
        /// <summary>
        /// 设置url
        /// </summary>
        [Browsable(true)]
        [Description("获取设置浏览器的url")]
        [Category("Blowser")]
        [DefaultValue("")]
        public string Url
        {
            // Reads and writes go straight to the hosted browser; the form keeps no copy of the
            // URL.
            get { return this.direct_browser.Url; }
            set { this.direct_browser.Url = value; }
        }

        /// <summary>
        /// Backing flag for IsCreateCore; it only records the last value set.
        /// </summary>
        private bool _isCreateCore;
        /// <summary>
        /// 是否启动直接创建
        /// </summary>
        [Category("Blowser")]
        [DefaultValue(false)]
        [Browsable(true)]
        [Description("设置是否在实例化窗体时立即初始化浏览器")]
        public bool IsCreateCore
        {
            get { return this._isCreateCore; }
            set
            {
                this._isCreateCore = value;
                // Only a true value acts: setting it to false does not tear down a core that was
                // already created. Setting true twice calls CreateCore twice.
                if (value)
                {
                    this.direct_browser.CreateCore();
                }
            }
        }

        /// <summary>
        /// 设置是否可以可以进行缩放
        /// </summary>
        [Category("Blowser")]
        [Description("设置是否可以缩放网页(按住ctrl+滚轮)")]
        [Browsable(true)]
        [DefaultValue(false)]
        public bool IsCanZoom
        {
            get { return this.direct_browser.IsCanZoom; }
            set { this.direct_browser.IsCanZoom = value; }
        }

        /// <summary>
        /// 设置浏览器的缩放比例
        /// </summary>
        [Category("Blowser")]
        [Description("设置浏览器的缩放比例")]
        [Browsable(true)]
        [DefaultValue(1)]
        public float ZoomFactor
        {
            get { return this.direct_browser.ZoomFactor; }
            set { this.direct_browser.ZoomFactor = value; }
        }

        /// <summary>
        /// 设置 浏览器的边距
        /// </summary>
        [Browsable(true)]
        [DefaultValue(typeof(System.Windows.Forms.Padding), "0,0,0,0")]
        [Description("设置浏览器的外边距")]
        [Category("Blowser")]
        public System.Windows.Forms.Padding BrowserMargin
        {
            get { return this.direct_browser.Margin; }
            set { this.direct_browser.Margin = value; }
        }

        /// <summary>
        /// Public so callers can reach the browser directly; every property in the Blowser category above
        /// forwards to it.
        /// </summary>
        public DirectBlinkBrowser direct_browser;

        [Browsable(false)]
        public object GlobalObjectJs
        {
            // Exposes the browser's GlobalObjectJs under the form's name; it is hidden from the
            // property grid.
            get => this.direct_browser.GlobalObjectJs;
            set => this.direct_browser.GlobalObjectJs = value;
        }

        /// <summary>
        /// Design-time check that asks MiniBlinkInit instead of the component site.
        /// </summary>
        protected bool DesignMode => (MiniBlinkInit.IsDesigntime());

        public FrmMBPage()
        {
            _isCreateCore = false;
            this.Initialize();
            if (this._isCreateCore)
            {
                this.direct_browser.CreateCore();
            }
        }

        private void Initialize()
        {        
            // The browser must exist before any forwarding property is touched, because each one
            // dereferences this field.
            this.direct_browser = new BelriRio.DirectBlinkBrowser();
            this.SuspendLayout();
            // 
            // direct_browser
            // 
            this.direct_browser.AutoSize = false;
            this.direct_browser.DesignModeCanMove = false;
            this.direct_browser.DesignModeCanResize = false;
            this.direct_browser.Dock = System.Windows.Forms.DockStyle.Fill;
            this.direct_browser.Location = new System.Drawing.Point(0, 0);
            this.direct_browser.Name = "direct_browser";
            // Dock Fill sizes the browser to the form once layout runs; this only gives it a
            // starting size.
            this.direct_browser.Size = this.Size;
            // At design time the browser is left out of DUIControls, so the designer surface shows
            // no browser.
            if (!DesignMode)
            {
                this.DUIControls.Add(this.direct_browser);
            }
            this.ResumeLayout(false);
        }
    }
}
