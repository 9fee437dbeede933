using System;
using System.Configuration;
using EVLAVAN.HR.Common.Modl;
using EVLAVAN.HR.Model;
using EVLAVAN.HR.WebCrawlerZ;

namespace EVLAVAN.HR.Client
{
    /// <summary>
    /// HR 客户端的启动：读取配置中的用户，上传第三方职位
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
        }
    }
}
