using System;
using System.Net;

namespace EVLAVAN.HR.WebCrawler.Core
{
    /// <summary>
    /// post数据类型
    /// </summary>
    public enum PostDataType
    {
        /// <summary>
        /// 字符串类型，这时编码Encoding可不设置
        /// </summary>
        String,
        /// <summary>
        /// Byte类型，需要设置PostdataByte参数
        /// </summary>
        Byte,
        /// <summary>
        /// 传文件，Postdata必须设置为文件的绝对路径，必须设置Encoding编码
        /// </summary>
        File
    }

    /// <summary>
    /// Cookie返回类型
    /// </summary>
    public enum ResultCookieType
    {
        /// <summary>
        /// 只返回字符串类型的Cookie
        /// </summary>
        String,
        /// <summary>
        /// CookieCollection格式的Cookie集合同时也返回String类型的cookie
        /// </summary>
        CookieCollection,
        /// <summary>
        /// CookieCollection格式的Cookie集合
        /// </summary>
        CookieContainer
    }

    /// <summary>
    /// 返回类型
    /// </summary>
    public enum ResultType
    {
        /// <summary>
        /// 表示只返回字符串类型的Html，Result 属性将为""值。
        /// </summary>
        String,
        /// <summary>
        /// 表示返回字符串的同时返回byte类型的数据，如果请求的数据是文件，可能需要这种格式。
        /// </summary>
        Byte
    }

    /// <summary>
    /// 返回数据格式（自动识别html或json）
    /// </summary>
    public enum ContentType
    {
        /// <summary>
        /// Auto comes first, so it has value 0 and is what an unassigned ContentType field holds;
        /// moving it changes that default.
        /// </summary>
        Auto,
        Html,
        Json,
        /// <summary>
        /// No member has an explicit value, so numbers follow declaration order and inserting a
        /// member shifts those after it.
        /// </summary>
        File
    }
}
