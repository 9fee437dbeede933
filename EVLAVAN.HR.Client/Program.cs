using System;
using System.Configuration;
using System.Windows.Forms;
using BelriRio;
using EVLAVAN.HR.Common.Modl;
using EVLAVAN.HR.Model;
using EVLAVAN.HR.WebCrawlerP;
using EVLAVAN.HR.WebCrawlerZ;

namespace EVLAVAN.HR.Client
{
    /// <summary>
    /// HR 客户端的启动：读取配置中的用户，上传第三方职位，再在页面窗口中爬取简历收件箱
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            var settings = ConfigurationManager.AppSettings;
            UserInfo ui = new UserInfo
            {
                uid = settings["uid"].AllowNullToInt32(),
                gid = settings["gid"].AllowNullToInt32(),
                account = settings["account"]
            };
            UserToken.TeamId = settings["teamId"].AllowNullToInt32();
            new UploadJobList().UpLoad(ui);
            Application.Run(InboxWindow(ui));
        }

        /// <summary>
        /// 收件箱窗口：其浏览器交给爬虫，窗口显示后开始一轮爬取，本轮完成时关闭
        /// </summary>
        public static FrmMBPage InboxWindow(UserInfo ui)
        {
            var window = new FrmMBPage { Text = "简历收件箱", Width = 1000, Height = 700 };
            var crawler = new InboxResume_HR_New { miniBlink = window.direct_browser };
            crawler.CurrentRoundCompleted += () => window.BeginInvoke(new Action(window.Close));
            window.Shown += (sender, e) =>
            {
                int page = 0;
                crawler.GetResumeList(user => crawler.Completed(new DownloadedResume_HR_New()), 10, ui, ref page);
            };
            return window;
        }
    }
}
