namespace Installer
{
    /// <summary>
    /// 安装程序的常量
    /// </summary>
    public static class InstallerConstants
    {
        /// <summary>
        /// 压缩库的程序集文件名，安装程序从自身目录加载
        /// </summary>
        public const string ZIP = "DotNetZip.dll";

        /// <summary>
        /// 卸载程序的文件名
        /// </summary>
        public const string UNINSTALLER = "uninst.exe";

        /// <summary>
        /// 安装包的文件名
        /// </summary>
        public const string DATA = "Data.zip";

        /// <summary>
        /// 安装失败的日志类型，成功为"1"
        /// </summary>
        public const string INSTALLER_FAIL_CODE = "0";
    }
}
