/*
 * Keeps process-wide state in static members (a team id, a stop flag and the last page text), plus
 * plain holders for download paging fields. Every caller and thread sees the same static values
 * until they are overwritten.
 */
using System;
using EVLAVAN.HR.Model;

namespace EVLAVAN.HR.Common.Modl
{
    /// <summary>
    /// 当前登录的团队与服务器时间
    /// </summary>
    public static class UserToken
    {
        public static int TeamId { get; set; }

        /// <summary>
        /// Despite the name, this reads the local machine clock afresh on each access.
        /// </summary>
        public static DateTime ServerTimeNow => DateTime.Now;
    }

    /// <summary>
    /// 爬取策略
    /// </summary>
    public static class StrategyP
    {
        /// <summary>
        /// 是否停止爬取
        /// </summary>
        public static volatile bool IsStop;
    }

    /// <summary>
    /// Its one static field is shared process-wide and stays null until it is first assigned.
    /// </summary>
    public static class ParamModelZ
    {
        /// <summary>
        /// 最近处理的简历列表内容
        /// </summary>
        public static string pageHtml;
    }

    /// <summary>
    /// 下载参数，存放在浏览器的 Tag 中
    /// </summary>
    public class DownloadParam
    {
        public Action<UserInfo> download;
        public int pageCount;
        public UserInfo ui;
        public int page;
        public int nInterval;
        public string pageTurnFlag;
        public int resumeType;
        public int category;
        public int currentPage;
        public int currentRecord;
        public int maxPage;
    }

    /// <summary>
    /// 爬取消息
    /// </summary>
    public class CrawlerMessage
    {
    }

    /// <summary>
    /// 已下载的简历
    /// </summary>
    public class DownloadedResume_HR_New
    {
    }
}
