using System;
using System.Configuration;
using System.Net;
using System.Text;
using EVLAVAN.HR.Common.Modl;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EVLAVAN.HR.BLL
{
    /// <summary>
    /// 产品后台的接口，地址取自程序配置的 ServerUrl
    /// </summary>
    public static class ServerAPI
    {
        private static string ServerUrl => ConfigurationManager.AppSettings["ServerUrl"].TrimEnd('/');

        /// <summary>
        /// 页面设置：{"status":…,"result":[{"Name":…,"JsContent":base64}]}；出错时为空串
        /// </summary>
        public static string GetAllJs(string name)
        {
            try
            {
                using (var client = new WebClient { Encoding = Encoding.UTF8 })
                {
                    return client.DownloadString(ServerUrl + "/api/js?name=" + Uri.EscapeDataString(name));
                }
            }
            catch (Exception ex)
            {
                LogWriter.Write("获取页面设置出错:" + ex.Message, null, ex.ToString(), true);
                return "";
            }
        }

        /// <summary>
        /// 上传第三方职位，后台接受时为 true
        /// </summary>
        public static bool AddThdJob(string json)
        {
            try
            {
                using (var client = new WebClient { Encoding = Encoding.UTF8 })
                {
                    client.Headers[HttpRequestHeader.ContentType] = "application/json";
                    return JObject.Parse(client.UploadString(ServerUrl + "/api/thdjob", json))["status"].Value<bool>();
                }
            }
            catch (Exception ex)
            {
                LogWriter.Write("上传职位出错:" + ex.Message, null, ex.ToString(), true);
                return false;
            }
        }
    }

    public static class JsonHelper
    {
        public static string SerializeObject(object value)
        {
            return JsonConvert.SerializeObject(value);
        }
    }
}
