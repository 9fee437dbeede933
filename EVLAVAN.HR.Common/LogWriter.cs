using System;
using System.IO;

namespace EVLAVAN.HR.Common.Modl
{
    /// <summary>
    /// 日志：每天一个文件，放在程序目录下
    /// </summary>
    public static class LogWriter
    {
        private static readonly object locker = new object();

        public static void Write(string message)
        {
            Write(message, null, null);
        }

        /// <param name="message">消息</param>
        /// <param name="source">来源，可为空</param>
        /// <param name="detail">详细内容</param>
        /// <param name="isError">是否为错误</param>
        public static void Write(string message, string source, string detail, bool isError = false)
        {
            string line = DateTime.Now.ToString("HH:mm:ss.fff") + (isError ? " [错误] " : " ") + (source == null ? "" : source + " ") + message;
            if (!string.IsNullOrEmpty(detail))
            {
                line += Environment.NewLine + detail;
            }
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log_" + DateTime.Now.ToString("yyyyMMdd") + ".txt");
            lock (locker)
            {
                File.AppendAllText(file, line + Environment.NewLine);
            }
        }
    }
}
