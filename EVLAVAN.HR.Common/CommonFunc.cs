using System;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace EVLAVAN.HR.Common.Modl
{
    /// <summary>
    /// 公共方法
    /// </summary>
    public static class CommonFunc
    {
        /// <summary>
        /// 取提交内容（如 resumeTabType=2&amp;pageIndex=0）中 key 之后的值里与 pattern 匹配的部分，没有时为空串
        /// </summary>
        public static string SearchOne(string key, string text, string pattern)
        {
            Match pair = Regex.Match(text ?? "", "(?:^|&)" + Regex.Escape(key) + "=([^&]*)");
            return pair.Success ? Regex.Match(pair.Groups[1].Value, pattern).Value : "";
        }

        /// <summary>
        /// 日期文本的时间戳（秒）；不是日期时抛出异常
        /// </summary>
        public static int GetTimeStamp(string date)
        {
            return GetTimeStamp(DateTime.Parse(date, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// 时间的时间戳：自 1970-01-01 08:00 起的秒数，与安装程序的时间戳相同
        /// </summary>
        public static int GetTimeStamp(DateTime time)
        {
            return (int)(time - new DateTime(1970, 1, 1, 8, 0, 0)).TotalSeconds;
        }

        /// <summary>
        /// Base64 解码为 UTF-8 文本
        /// </summary>
        public static string FromBase64String(string base64)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(base64));
        }

        /// <summary>
        /// 转为整数：空值或非数字为 0，小数四舍五入。对象、字符串和 JSON 值都用它
        /// </summary>
        public static int AllowNullToInt32(this object value)
        {
            double number;
            if (value == null || !double.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out number))
            {
                return 0;
            }
            return (int)Math.Round(number, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// 转为字符串：空值为空串
        /// </summary>
        public static string AllowNullToString(this object value)
        {
            return value == null ? "" : Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
