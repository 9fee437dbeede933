/*
 * Runs a desktop install from a WinForms form and reports progress and outcome over HTTP. Execute
 * drives the sequence: it writes embedded resources next to the installer, checks the data
 * package, grants the current user rights on the target folder, extracts the package while
 * advancing the progress controls, creates shortcuts, copies the uninstaller, writes an uninstall
 * config file and the Windows uninstall registry entry, registers a URL scheme, then starts the
 * installed program and ends the process. Every step returns false or swallows its own exceptions,
 * and most failures post a diagnostic message and a failure-coded install event. The telemetry
 * helpers sort form fields, sign them with an MD5-based value, and attach headers that identify
 * the build, channel, OS and an MD5 machine number.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.ServiceProcess;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;

namespace Installer
{
    /// <summary>
    /// Holds one install run: the two DSkin controls and the target folder come from the
    /// constructor and are read by later steps, so one instance serves a single Execute call.
    /// </summary>
    public class InstallExecutor
    {
        /// <summary>
        /// Only UnzipFile touches these; its Maximum and Value drive the percentage shown in the
        /// label.
        /// </summary>
        private DSkin.Controls.DSkinProgressBar aProgressBar = null;
        private DSkin.Controls.DSkinLabel aProgressTip = null;

        /// <summary>
        /// 安装目录
        /// </summary>
        private string Destination = string.Empty;

        /// <summary>
        /// These four values feed the shortcut names, the uninstall config, the uninstall registry
        /// key and the launched executable's path, so they must stay in step with the package
        /// contents.
        /// </summary>
        internal static string ApplicationName = "小猿搜题";
        private string AssemblyName = "小猿搜题.exe";
        private string Version = "3.0.16.0";
        private string Publisher = "广州市小猿文化传媒有限公司";

        /// <summary>
        /// Stores the controls and folder without checking them; a null bar or label surfaces only
        /// as an exception inside UnzipFile, which then logs and returns false.
        /// </summary>
        public InstallExecutor(DSkin.Controls.DSkinProgressBar theBar, DSkin.Controls.DSkinLabel theLabel, string path)
        {
            aProgressBar = theBar;
            aProgressTip = theLabel;
            Destination = path;
        }

        /// <summary>
        /// Steps run in a fixed order because each needs the one before: the data package must be
        /// written to disk before it can be found, and the folder must exist and be writable before
        /// extraction. The chained &amp;&amp; stops at the first failing step, so later steps never
        /// run on a partial install.
        /// </summary>
        public bool Execute()
        {
            if (!IsSaveResFile())
            {
                return false;
            }

            if (!IsPackageExist())
            {
                return false;
            }
            // Creates the folder if needed and grants the current account full control before any
            // file is written there; its result is ignored, so a failed grant does not stop the
            // install.
            SetAccess(System.Security.Principal.WindowsIdentity.GetCurrent().Name, Destination);
            if (UnzipFile()
                && CreateShortcut()
                && CopyUninstall()
                && BuildUninstallXml()
                && WriteUninstallRegistry())
            {

                // Runs only after every required step succeeded; its own errors are shown in a
                // message box rather than failing the install.
                RegisterUrlProtocol();
                // Applied a second time once the files are in place, so the account's rules are
                // set again on the populated folder.
                SetAccess(System.Security.Principal.WindowsIdentity.GetCurrent().Name, Destination);
                InstallLog();
                // On success this calls Environment.Exit, so the return below is reached only if
                // the main executable is missing or fails to start.
                LaunchApplicationAndExit();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Posts one install event; with no argument the type is the default used on the success
        /// path, while failure handlers pass the failure code. Network and other errors are
        /// swallowed so reporting can never break the install.
        /// </summary>
        private void InstallLog(string type = "1")
        {
            try { 
            var parameters = new Dictionary<string, string>();
            parameters.Add("time", GetTimestamp().ToString());
            parameters.Add("type", type);
            parameters.Add("channel", FrmInstaller.Channel);
            // The signature is computed over the time, type and channel fields before sn itself is
            // added, so the server must rebuild the string from every field except sn to check it.
            parameters.Add("sn", GetSn(CreateLinkString(parameters)));
            string postData = CreateLinkString(parameters);
            string rs = HttpPostData("https://log.zenrino.biz/logs/u/sousuo.install", postData, GetHeaderDict());
            if (string.IsNullOrEmpty(rs))
            {
                return;
            }            
            }
            catch (Exception)
            {
            }
        }

        public void Log(string msg)
        {
            try
            {
            var parameters = new Dictionary<string, string>();
            // A message longer than 1000 characters is cut to its first 999; one of exactly 1000
            // characters is sent unchanged.
            parameters.Add("message", msg.Length>1000?msg.Substring(0,999):msg);
            parameters.Add("time", GetTimestamp().ToString());
            // Same signing scheme as InstallLog: sign the sorted fields first, then add sn and
            // build the final body.
            parameters.Add("sn", GetSn(CreateLinkString(parameters)));
            string postData = CreateLinkString(parameters);
            string rs = HttpPostData("https://log.zenrino.biz/logs/u/sousuo.ins.err", postData, GetHeaderDict());
            if (string.IsNullOrEmpty(rs))
            {
                return;
            }
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Builds the request headers on every call, so the WMI queries behind getMNum run again
        /// for each posted message.
        /// </summary>
        private static Dictionary<string, string> GetHeaderDict()
        {
            var headers = new Dictionary<string, string> {
                {

                    "SoftVer",
                    System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString()
                }
                ,
                {
                    "channel",
                    FrmInstaller.Channel
                },
                {
                    "MNum",
                    getMNum()
                }
            };
            // An exception while building the OS version string still leaves a Ver header, set to
            // empty.
            try
            {
                headers.Add("Ver", GetVer(Environment.OSVersion));
            }
            catch
            {
                headers.Add("Ver", "");
            }
            headers.Add("Fuid", string.Empty);
            return headers;
        }

        /// <summary>
        /// Maps major.minor to a Windows release name; for example 6.1 gives "7" and 5.1 gives
        /// "XP". Any pair not listed falls back to the framework's full VersionString.
        /// </summary>
        public static string GetVer(OperatingSystem currentVersion)
        {
            if (currentVersion == null)
            {
                return "开始菜单";
            }
            string verstr = currentVersion.Version.Major + "." + currentVersion.Version.Minor;
            string ver = string.Empty;
            switch (verstr)
            {
                case "6.3":
                    ver = "8.1";
                    break;
                case "6.2":
                    ver = "8";
                    break;
                case "6.1":
                    ver = "7";
                    break;
                case "6.0":
                    ver = "Vista";
                    break;
                case "5.1":
                    ver = "XP";
                    break;
                case "5.2":
                    ver = "2003";
                    break;
                case "5.0":
                    ver = "2000";
                    break;
                case "4.90":
                    ver = "ME";
                    break;
                default:
                    ver = currentVersion.VersionString;
                    break;
            }
            return ver;
        }

        /// <summary>
        /// 获取硬盘卷标号
        /// </summary>
        /// <returns></returns>
        public static string GetDiskVolumeSerialNumber()
        {
            try
            {
                // Asks WMI for the logical disk whose device id is C:, so the serial always comes
                // from that drive whatever the install target is.
                ManagementObject disk = new ManagementObject("win32_logicaldisk.deviceid=\"C:\"");
                disk.Get();
                return disk.GetPropertyValue("VolumeSerialNumber").ToString();
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns the ProcessorId of the first processor WMI reports, or null when it reports
        /// none; any WMI failure yields an empty string.
        /// </summary>
        public static string getCpu()
        {
            try
            {
                string cpuInfo = null;
                ManagementClass cimobject = new ManagementClass("Win32_Processor");
                ManagementObjectCollection moc = cimobject.GetInstances();
                foreach (ManagementObject mo in moc)
                {
                    cpuInfo = mo.Properties["ProcessorId"].Value.ToString();
                    mo.Dispose();
                    break;
                }
                return cpuInfo;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Concatenates the processor id and the C: volume serial and returns their MD5; a null
        /// processor id counts as empty in the concatenation. If both parts are blank the result is
        /// empty rather than the hash of an empty string.
        /// </summary>
        public static string getMNum()
        {
            try
            {
                string line = getCpu() + GetDiskVolumeSerialNumber();
                if (line.Trim() == string.Empty)
                {
                    return string.Empty;
                }
                
                return MD5Encrypt(line);
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Produces key=value pairs sorted by key and joined with &amp;, for example {time=5,
        /// type=1, channel=x} becomes "channel=x&amp;time=5&amp;type=1". Values are not URL-encoded
        /// here, and the trailing &amp; is removed by dropping the last character.
        /// </summary>
        public static string CreateLinkString(Dictionary<string, string> dicArray)
        {
            dicArray = dicArray.OrderBy(k => k.Key).ToDictionary(k => k.Key, p => p.Value);
            StringBuilder prestr = new StringBuilder();
            foreach (var kv in dicArray)
            {
                prestr.Append(kv.Key + "=" + kv.Value + "&");
            }
            int length = prestr.Length;
            prestr.Remove((length - 1), 1);
            return prestr.ToString();
        }

        public int GetTimestamp()
        {
            // Counts seconds from 1970-01-01 08:00 on the local clock, which equals Unix time when
            // the local zone is UTC+8.
            return (int)(DateTime.Now - new DateTime(1970, 1, 1, 8, 0, 0)).TotalSeconds;
        }

        /// <summary>
        /// The sorted field string is lowercased, URL-encoded, wrapped with the same fixed string
        /// on both sides, and hashed with MD5 into lowercase hex.
        /// </summary>
        private static string GetSn(string strData)
        {
            strData = Encode(strData.ToLower());
            return MD5Encrypt(string.Format("{0}{1}{0}", "weeks", strData)).ToLower();
        }

        private static string Encode(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return str;
            }

            // HttpUtility.UrlEncode leaves ! * ' ( ) as they are, so they are escaped by hand; for
            // example "a b(c)" becomes "a+b%28c%29".
            return System.Web.HttpUtility.UrlEncode(str).Replace("!", "%21").Replace("*", "%2A")
                .Replace("'", "%27").Replace("(", "%28").Replace(")", "%29");
        }

        public static string MD5Encrypt(string text)
        {
            // The framework helper returns uppercase hex, so it is lowercased to match the other
            // hashes.
            return System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile(text, "md5").ToLower();
        }

        /// <summary>
        /// Returns the response body only for HTTP 200; any other status or any exception during
        /// sending or reading gives an empty string. Creating the request sits outside the try, so
        /// a malformed URL throws to the caller.
        /// </summary>
        public static string HttpPostData(string strPostUrl, string strPostData, Dictionary<string, string> dicHead = null)
        {
            byte[] postBytes = Encoding.UTF8.GetBytes(strPostData);

            var request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(strPostUrl);
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            request.ContentLength = postBytes.Length;

            if (dicHead != null)
            {
                foreach (var key in dicHead.Keys)
                {
                    // Header names are added as given; a name the framework reserves for a typed
                    // property would throw here, outside the try.
                    request.Headers.Add(key, dicHead[key]);
                }
            }

            try
            {
                using (var outputStream = request.GetRequestStream())
                {
                    outputStream.Write(postBytes, 0, postBytes.Length);
                }

                using (var httpWebResponse = (System.Net.HttpWebResponse)request.GetResponse())
                {
                    if (httpWebResponse.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        using (var reader = new StreamReader(httpWebResponse.GetResponseStream(), Encoding.UTF8))
                        {
                            return reader.ReadToEnd();
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return "";
        }

        /// <summary>
        /// Same POST as above without custom headers, reporting only whether the server answered
        /// 200; exceptions give false.
        /// </summary>
        public static bool HttpPostData(string strPostUrl, string strPostData, bool IsReturnBool)
        {
            byte[] postBytes = Encoding.UTF8.GetBytes(strPostData);

            var request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(strPostUrl);
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            request.ContentLength = postBytes.Length;

            try
            {
                using (var outputStream = request.GetRequestStream())
                {
                    outputStream.Write(postBytes, 0, postBytes.Length);
                }

                using (var httpWebResponse = (System.Net.HttpWebResponse)request.GetResponse())
                {
                    return httpWebResponse.StatusCode == System.Net.HttpStatusCode.OK;
                }
            }
            catch (Exception)
            {
            }
            return false;

        }

        /// <summary>
        /// Starts the main executable from the app subfolder and ends this process at once with
        /// exit code 0. If the file is missing or starting it throws, the method returns quietly
        /// and the installer keeps running.
        /// </summary>
        private void LaunchApplicationAndExit()
        {
            try
            {
                string appPath = Path.Combine(Destination, @"app", AssemblyName);
                if (File.Exists(appPath))
                {
                    Process.Start(appPath);
                    Environment.Exit(0);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Writes the zip library, the uninstaller and the data package from embedded resources
        /// into the installer's own folder, in that order, stopping at the first write that fails.
        /// </summary>
        private bool IsSaveResFile()
        {
            try
            {
                string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
                if (!SaveResFileAllBytes(Path.Combine(baseDirectory, InstallerConstants.ZIP), Properties.Resources.Ionic_Zip))
                {
                    return false;
                }
                if (!SaveResFileAllBytes(Path.Combine(baseDirectory, InstallerConstants.UNINSTALLER), Properties.Resources.Uninstaller))
                {
                    return false;
                }
                if (!SaveResFileAllBytes(Path.Combine(baseDirectory, InstallerConstants.DATA), Properties.Resources.Data))
                {
                    return false;
                }

                return true;
            }
            catch (Exception ee)
            {
                Log("IsSaveResFile: " + ee.ToString());
                InstallLog(InstallerConstants.INSTALLER_FAIL_CODE);
            }
            return false;
        }

        /// <summary>
        /// Replaces the file at path, except that an existing file whose path contains "7z.exe" is
        /// written over without being deleted first. For such paths a write error is neither logged
        /// nor reported, and the method still returns true.
        /// </summary>
        private bool SaveResFile(string path, byte[] array)
        {
            bool flag = true;
            FileStream fs = null;
            try
            {
                if (File.Exists(path) && !path.ToLower().Contains("7z.exe"))
                {
                    File.Delete(path);
                    GC.Collect();
                }

                fs = new FileStream(path, FileMode.Create);
                fs.Write(array, 0, array.Length);
            }
            catch (Exception ee)
            {
                if (!path.ToLower().Contains("7z.exe"))
                {
                    Log("SaveResFile: " + ee.ToString());
                    InstallLog(InstallerConstants.INSTALLER_FAIL_CODE);
                    flag = false;
                }
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                    fs = null;
                    GC.Collect();
                }
            }
            return flag;
        }

        /// <summary>
        /// Overwrites or creates the file in one call; the 100 ms pause runs whether the write
        /// failed or not.
        /// </summary>
        private bool SaveResFileAllBytes(string path, byte[] array)
        {
            bool flag = true;
            try
            {

                File.WriteAllBytes(path, array);
            }
            catch (Exception ee)
            {
                Log("SaveResFileAllBytes: " + ee.ToString());
                InstallLog(InstallerConstants.INSTALLER_FAIL_CODE);
                flag = false;
            }

            System.Threading.Thread.Sleep(100);

            return flag;
        }

        /// <summary>
        /// Looks for the data package under the application startup folder, the same folder
        /// UnzipFile reads from.
        /// </summary>
        private bool IsPackageExist()
        {
            try
            {
                string sourceFile = Path.Combine(Application.StartupPath, InstallerConstants.DATA);
                if (!File.Exists(sourceFile))
                {
                    return false;
                }
                return true;
            }
            catch (Exception ee)
            {
                Log("IsPackageExist: " + ee.ToString());
                InstallLog(InstallerConstants.INSTALLER_FAIL_CODE);
            }
            return false;
        }

        private bool UnzipFile()
        {
            try
            {
                // The destination is created here too, so extraction works even if SetAccess
                // failed before creating it.
                string sourceFile = Path.Combine(Application.StartupPath, InstallerConstants.DATA);
                if (!Directory.Exists(Destination))
                {
                    Directory.CreateDirectory(Destination);
                }

                using (Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile(sourceFile, System.Text.Encoding.GetEncoding("utf-8")))
                {
                    // The bar's range is the entry count, so each extracted entry moves it one
                    // step; a package with no entries skips the loop and never divides by Maximum.
                    aProgressBar.Maximum = zip.Entries.Count;

                    foreach (Ionic.Zip.ZipEntry entry in zip.Entries)
                    {
                        // Any existing file and its .vshost config and manifest companions are
                        // deleted before extraction; directory entries do not match File.Exists
                        // and are skipped here.
                        if (File.Exists(Path.Combine(Destination, entry.FileName)))
                        {
                            File.Delete(Path.Combine(Destination, entry.FileName));
                        }
                        if (File.Exists(Path.Combine(Destination, entry.FileName + ".vshost.exe.config")))
                        {
                            File.Delete(Path.Combine(Destination, entry.FileName + ".vshost.exe.config"));
                        }
                        if (File.Exists(Path.Combine(Destination, entry.FileName + ".vshost.exe.manifest")))
                        {
                            File.Delete(Path.Combine(Destination, entry.FileName + ".vshost.exe.manifest"));
                        }
                        entry.Extract(Destination, Ionic.Zip.ExtractExistingFileAction.OverwriteSilently);
                        // Lets the form repaint and handle input between entries, since extraction
                        // runs on the UI thread.
                        Application.DoEvents();
                        aProgressBar.Value += 1;
                        // Integer percentage of entries done, for example 10 of 40 entries shows
                        // "25%". It counts up from the bar's current Value, so the bar must start
                        // at 0 for the last entry to show 100%.
                        aProgressTip.Text = ((aProgressBar.Value * 100 / aProgressBar.Maximum).ToString()) + "%";
                    }

                }

            }
            catch (Exception ee)
            {
                Log("UnzipFile: " + ee.ToString());
                InstallLog(InstallerConstants.INSTALLER_FAIL_CODE);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Passes each file in the font folder to FontInstaller, named by the text after its last
        /// backslash, so "C:\x\a.ttf" is named "a.ttf". A missing folder counts as success.
        /// </summary>
        private bool InstallFont()
        {
            try
            {
                Application.DoEvents();
                string path = Path.Combine(Destination, @"app", "搜题使用字体");
                if (Directory.Exists(path))
                {
                    foreach (string item in Directory.GetFiles(path))
                    {
                        new FontInstaller().InstallFont(new Font(item.Substring(item.LastIndexOf(@"\") + 1), item, "9"));
                    }
                }
            }
            catch (Exception ee)
            {
                Log("InstallFont: " + ee.ToString());
                InstallLog(InstallerConstants.INSTALLER_FAIL_CODE);
                return false;
            }
            return true;
        }

        private bool CreateShortcut()
        {
            // Records which stage was running so the error log shows whether the folder, the
            // desktop shortcut or the uninstall shortcut failed.
            string mess = string.Empty;
            try
            {
                Application.DoEvents();
                mess = @"创建快捷方式";

                string fileDesktop = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);//桌面目录
                // DoNotVerify returns the Start menu Programs path without checking it exists;
                // CreateDirectory below makes the application folder under it.
                string fileStartMenu = Environment.GetFolderPath(Environment.SpecialFolder.Programs, Environment.SpecialFolderOption.DoNotVerify);

                string folder = Path.Combine(fileStartMenu, ApplicationName);

                Directory.CreateDirectory(folder);

                mess = @"创建快捷方式->桌面图标";
                string shortCutFilePath = Path.Combine(fileDesktop, ApplicationName + ".lnk");
                // The COM shell link object is saved through its IPersistFile interface; the false
                // argument tells Save not to make the new path the object's current file.
                IShellLink shLink = (new ShellLink()) as IShellLink;
                shLink.SetDescription(AssemblyName);
                shLink.SetPath(Path.Combine(Destination, @"app", AssemblyName));
                System.Runtime.InteropServices.ComTypes.IPersistFile file = shLink as System.Runtime.InteropServices.ComTypes.IPersistFile;
                file.Save(shortCutFilePath, false);

                mess = @"创建快捷方式->卸载图标";
                string uninstall = Path.Combine(folder, @"卸载.lnk");
                IShellLink shLink2 = (new ShellLink()) as IShellLink;
                shLink2.SetDescription(InstallerConstants.UNINSTALLER);
                shLink2.SetPath(Path.Combine(Destination, InstallerConstants.UNINSTALLER));
                System.Runtime.InteropServices.ComTypes.IPersistFile file2 = shLink2 as System.Runtime.InteropServices.ComTypes.IPersistFile;
                file2.Save(uninstall, false);


                System.Threading.Thread.Sleep(100);

                // The Start menu entry is a copy of the desktop shortcut, overwritten if already
                // there, so both always point to the same target.
                File.Copy(shortCutFilePath, Path.Combine(folder, ApplicationName + ".lnk"), true);
            }
            catch (Exception ee)
            {
                Log("CreateShortcut: " + mess + " " + ee.ToString());
                InstallLog(InstallerConstants.INSTALLER_FAIL_CODE);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Compares service names without regard to case. If listing services throws, the error is
        /// logged with the failure code and false is returned.
        /// </summary>
        public bool IsServiceIsExisted(string NameService)
        {
            try
            {
                ServiceController[] services;
                services = ServiceController.GetServices();
                foreach (ServiceController sc in services)
                {
                    if (sc.ServiceName.ToLower() == NameService.ToLower())
                    {
                        return true;
                    }
                }
                return false;
            }
            catch (Exception ee)
            {
                Log("IsServiceIsExisted: " + ee.ToString());
                InstallLog(InstallerConstants.INSTALLER_FAIL_CODE);
            }
            return false;

        }

        /// <summary>
        /// Returns true without waiting when the service does not exist or is already running or
        /// starting. Otherwise it starts the service and polls up to 60 times about a second apart,
        /// reporting false only if the last check does not show Running.
        /// </summary>
        private bool StartService(string serviceName)
        {
            try
            {
                bool success = true;
                if (IsServiceIsExisted(serviceName))
                {
                    ServiceController service = new ServiceController(serviceName);
                    if (service.Status != ServiceControllerStatus.Running && service.Status != ServiceControllerStatus.StartPending)
                    {
                        service.Start();
                        for (int i = 0; i < 60; i++)
                        {
                            service.Refresh();
                            System.Threading.Thread.Sleep(1000);
                            if (service.Status == ServiceControllerStatus.Running)
                            {
                                break;
                            }
                            else
                            {
                                if (i == 59)
                                {
                                    success = false;
                                }
                            }
                        }
                    }
                }
                return success;
            }
            catch (Exception ee)
            {
                Log("StartService: " + ee.ToString());
                InstallLog(InstallerConstants.INSTALLER_FAIL_CODE);
            }
            return false;
        }
        /// <summary>
        /// Copy 卸载文件
        /// </summary>
        /// <returns></returns>
        private bool CopyUninstall()
        {
            try
            {
                string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
                if (File.Exists(Path.Combine(baseDirectory, InstallerConstants.UNINSTALLER)))
                {
                    File.Copy(Path.Combine(baseDirectory, InstallerConstants.UNINSTALLER), Path.Combine(Destination, InstallerConstants.UNINSTALLER), true);
                    File.Copy(Path.Combine(baseDirectory, "DSkin.dll"), Path.Combine(Destination, "DSkin.dll"), true);
                    File.Copy(Path.Combine(baseDirectory, "logo.ico"), Path.Combine(Destination, "logo.ico"), true);
                }
                else
                {
                    return false;
                }
                return true;
            }
            catch (Exception ee)
            {
                Log("CopyUninstall: " + ee.ToString());
                InstallLog(InstallerConstants.INSTALLER_FAIL_CODE);
                return false;
            }
        }

        /// <summary>
        /// Writes uninst.config into the destination with the application name, install folder,
        /// main executable, version and uninstaller name. Only the folder path is XML-escaped; the
        /// other values are inserted as they are.
        /// </summary>
        private bool BuildUninstallXml()
        {
            try
            {
                Application.DoEvents();
                StringBuilder builder = new StringBuilder();
                builder.AppendLine("<config>");
                builder.AppendLine("<runtime>");
                builder.AppendLine($"<appname value=\"{ApplicationName}\"/>");
                // The version string goes into the attribute named path, next to the main
                // executable's name in app.
                builder.AppendLine($"<dest value=\"{System.Security.SecurityElement.Escape(Destination)}\" app=\"{AssemblyName}\" path=\"{Version}\"/>");
                builder.AppendLine($"<regedit value=\"{ApplicationName}\" publisher=\"{Publisher}\" main=\"{AssemblyName}\" uninstaller=\"{InstallerConstants.UNINSTALLER}\"/>");
                builder.AppendLine("</runtime>");
                builder.AppendLine("</config>");
                File.WriteAllText(Path.Combine(Destination, "uninst.config"), builder.ToString());
            }
            catch (Exception ee)
            {
                Log("BuildUninstallXml: " + ee.ToString());
                InstallLog(InstallerConstants.INSTALLER_FAIL_CODE);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Writes the Add/Remove Programs entry under HKLM, which needs write access to that hive;
        /// any failure to open it is caught and returns false. If the Uninstall key itself is
        /// absent nothing is written and the result stays true.
        /// </summary>
        private bool WriteUninstallRegistry()
        {
            bool success = true;
            try
            {
                Application.DoEvents();
                // Total bytes under the install folder, measured before the registry values are
                // written.
                long fileSize = FileSize(Destination);
                RegistryKey hivemachine = Registry.LocalMachine;
                RegistryKey keyUpdate = hivemachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall", true);
                //1, 检查
                if (keyUpdate != null)
                {
                    RegistryKey keyAppName = keyUpdate.CreateSubKey(ApplicationName);
                    if (keyAppName != null)
                    {
                        keyAppName.SetValue("DisplayName", ApplicationName, RegistryValueKind.String);
                        // The uninstaller path is quoted so the shell reads a path with spaces as
                        // one command.
                        keyAppName.SetValue("UninstallString", "\"" + Path.Combine(Destination, InstallerConstants.UNINSTALLER) + "\"", RegistryValueKind.String);
                        keyAppName.SetValue("DisplayIcon", Path.Combine(Destination, @"app", AssemblyName), RegistryValueKind.String);
                        keyAppName.SetValue("DisplayVersion", Version, RegistryValueKind.String);
                        keyAppName.SetValue("InstallPath", Destination, RegistryValueKind.String);
                        keyAppName.SetValue("Publisher", Publisher, RegistryValueKind.String);
                        keyAppName.SetValue("UnInstallPath", Path.Combine(Destination, InstallerConstants.UNINSTALLER), RegistryValueKind.String);
                        // EstimatedSize is in kilobytes, for example 52,428,800 bytes gives 51200.
                        keyAppName.SetValue("EstimatedSize", fileSize / 1024, RegistryValueKind.DWord);
                        keyAppName.Close();
                    }
                    else
                    {
                        success = false;
                    }
                    keyUpdate.Close();
                }
                hivemachine.Close();
            }
            catch (Exception ee)
            {
                success = false;
                Log("WriteUninstallRegistry: " + ee.ToString());
                InstallLog(InstallerConstants.INSTALLER_FAIL_CODE);
            }

            return success;
        }

        /// <summary>
        /// Returns a file's length, or for any other path treats it as a directory and adds up its
        /// entries recursively. An exception is logged and counts as 0 for that path only, so one
        /// unreadable subfolder shrinks the total without stopping the walk.
        /// </summary>
        public long FileSize(string filePath)
        {
            try
            {
                long lSize = 0;
                string[] m_SubFilesandFolder;
                if (!System.IO.File.Exists(filePath))
                {
                    m_SubFilesandFolder = System.IO.Directory.GetFileSystemEntries(filePath);
                    foreach (string item in m_SubFilesandFolder)
                    {
                        lSize = lSize + FileSize(item);
                    }
                }
                else
                {
                    System.IO.FileInfo file = new System.IO.FileInfo(filePath);
                    return file.Length;
                }
                return lSize;
            }
            catch (Exception ee)
            {
                Log("FileSize: " + ee.ToString());
                InstallLog(InstallerConstants.INSTALLER_FAIL_CODE);
            }
            return 0;
        }

        /// <summary>
        /// Reads the framework install root from HKLM and, if ngen.exe is there, runs it hidden to
        /// precompile the main executable. It waits at most five seconds, so a longer precompile
        /// keeps running after this returns true.
        /// </summary>
        private bool Ngen()
        {

            try
            {
                Application.DoEvents();
                RegistryKey hivemachine = Registry.LocalMachine;
                RegistryKey fxKey = hivemachine.OpenSubKey(@"SOFTWARE\Microsoft\.NETFramework");
                //1, 检查
                if (fxKey != null)
                {
                    object obj = fxKey.GetValue("InstallRoot");
                    if (obj != null)
                    {
                        string FxInstallerPath = Path.Combine(obj.ToString(), "ngen.exe");
                        if (File.Exists(FxInstallerPath))
                        {
                            ProcessStartInfo dotnet = new ProcessStartInfo();
                            dotnet.CreateNoWindow = true;
                            dotnet.WindowStyle = ProcessWindowStyle.Hidden;
                            dotnet.FileName = FxInstallerPath;
                            dotnet.Arguments = string.Format(" install \"{0}\" ", Path.Combine(Destination, @"app", AssemblyName));

                            Application.DoEvents();
                            Process pp = Process.Start(dotnet);
                            pp.WaitForExit(5000);
                        }
                    }
                    fxKey.Close();
                }
                hivemachine.Close();
            }
            catch (Exception ee)
            {
                Log("Ngen: " + ee.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// Grants the user full control in two rules: one set on the folder itself without
        /// inheritance, and one inherit-only rule added for child folders and files. The security
        /// is written back only if both changes report a modification, so a false result leaves the
        /// folder's rules untouched.
        /// </summary>
        private bool SetAccess(string user, string folder)
        {
            try
            {
                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }
                System.Security.AccessControl.FileSystemAccessRule rule = new System.Security.AccessControl.FileSystemAccessRule(
                            user, System.Security.AccessControl.FileSystemRights.FullControl,
                            System.Security.AccessControl.InheritanceFlags.None,
                            System.Security.AccessControl.PropagationFlags.NoPropagateInherit,
                            System.Security.AccessControl.AccessControlType.Allow);

                DirectoryInfo info = new DirectoryInfo(folder);
                System.Security.AccessControl.DirectorySecurity dirSecurity = info.GetAccessControl(System.Security.AccessControl.AccessControlSections.Access);
                bool modified;
                //设置上面定义的访问规则
                dirSecurity.ModifyAccessRule(System.Security.AccessControl.AccessControlModification.Set, rule, out modified);
                // False here means the Set produced no change to the access list.
                if (!modified)
                {
                    return false;
                }

                //以下对上级目录的权限设置决定了此文件夹能否创建下级目录和文件。
                rule = new System.Security.AccessControl.FileSystemAccessRule(
                          user, System.Security.AccessControl.FileSystemRights.FullControl,
                          System.Security.AccessControl.InheritanceFlags.ContainerInherit | System.Security.AccessControl.InheritanceFlags.ObjectInherit,
                          System.Security.AccessControl.PropagationFlags.InheritOnly,
                              System.Security.AccessControl.AccessControlType.Allow);

                dirSecurity.ModifyAccessRule(System.Security.AccessControl.AccessControlModification.Add, rule, out modified);
                if (!modified)
                {
                    return false;
                }

                info.SetAccessControl(dirSecurity);
                return true;
            }
            catch (Exception ee)
            {
                Log("SetAccess: " + ee.ToString());
            }
            return false;
        }

        /// <summary>
        /// Deletes any existing key for the URL scheme, then recreates it so the shell launches the
        /// app's handler executable with the URL as its argument. Failures are shown in a message
        /// box instead of being returned.
        /// </summary>
        private void RegisterUrlProtocol()
        {
            try
            {
                Microsoft.Win32.RegistryKey HKEY_CLASSES_ROOT;
                // Deleting a key that is not there throws; the catch lets the scheme be created
                // fresh either way.
                try
                {
                    HKEY_CLASSES_ROOT = Microsoft.Win32.Registry.ClassesRoot;
                    HKEY_CLASSES_ROOT.DeleteSubKeyTree("torbetix");
                }
                catch (Exception)
                {
                    Console.WriteLine("File not found");
                }

                Microsoft.Win32.RegistryKey commandKey = Microsoft.Win32.Registry.ClassesRoot.CreateSubKey("torbetix", Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree);
                // The URL Protocol value marks the key as a URL scheme for the Windows shell.
                commandKey.SetValue("", "URL: Protocol");
                commandKey.SetValue("URL Protocol", Path.Combine(Destination, @"app", "torbetix.exe"), Microsoft.Win32.RegistryValueKind.String);
                commandKey.Close();

                commandKey = Microsoft.Win32.Registry.ClassesRoot.CreateSubKey(@"torbetix\shell\open\command");
                // The shell replaces %1 with the full URL that was opened; quoting both parts
                // keeps paths and URLs with spaces intact.
                commandKey.SetValue("", "\"" + Path.Combine(Destination, @"app", "torbetix.exe") + "\" \"%1\"");
                commandKey.Close();

                commandKey = Microsoft.Win32.Registry.ClassesRoot.CreateSubKey(@"torbetix\shell\open\command");
                commandKey.Close();

                commandKey = Microsoft.Win32.Registry.ClassesRoot.CreateSubKey(@"torbetix\shell");
                commandKey.Close();
                // Opened writable so a default command value can also be set directly on the open
                // verb key.
                commandKey = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(@"torbetix\shell", true);
                Microsoft.Win32.RegistryKey newKey1 = commandKey.CreateSubKey("open");
                newKey1.SetValue("", "\"" + Path.Combine(Destination, @"app", "torbetix.exe") + "\" \"%1\"");

                commandKey.Close();
                newKey1.Close();


            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }
    }
}
