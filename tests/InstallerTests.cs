/*
 * Runs the installer end to end and checks its helper methods. One test copies the embedded
 * package beside the test host and runs Execute into a new temporary folder. It then checks the
 * installed files, the uninstall configuration, the registry entries and the desktop shortcut. A
 * local HttpListener answers both HttpPostData overloads, and FreePort supplies ports that nothing
 * is listening on, so failed requests can be checked too.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using DSkin.Controls;
using Installer;
using Microsoft.Win32;
using Xunit;

namespace EVLAVAN.HR.Tests
{
    public class InstallerTests
    {
        [Fact]
        public void ExecuteInstallsThePackageIntoTheDestination()
        {
            // Windows has this key; Mono's registry has it once it is made.
            Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall").Close();
            // A new GUID folder under the temp path keeps each run's install separate from earlier
            // ones.
            string dest = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            // The progress bar and label are handed to the executor so the test can read the final
            // progress it reports.
            var bar = new DSkinProgressBar();
            var label = new DSkinLabel();

            // The installer looks for its package beside the program that runs it, here the test host.
            using (Stream data = typeof(InstallExecutor).Assembly.GetManifestResourceStream("Data"))
            using (Stream copy = File.Create(Path.Combine(System.Windows.Forms.Application.StartupPath, InstallerConstants.DATA)))
            {
                // Execute reads the package from the file named by InstallerConstants.DATA, so it
                // must be in place before the call.
                data.CopyTo(copy);
            }
            Assert.True(new InstallExecutor(bar, label, dest).Execute());

            // A finished install leaves the bar full and the label at "100%".
            Assert.Equal(bar.Maximum, bar.Value);
            Assert.Equal("100%", label.Text);
            Assert.True(File.Exists(Path.Combine(dest, "app", "小猿搜题.exe")));
            foreach (string name in new[] { InstallerConstants.UNINSTALLER, "DSkin.dll", "logo.ico" })
            {
                Assert.True(File.Exists(Path.Combine(dest, name)), name);
            }
            // uninst.config records the destination as given, the application executable, its
            // version and the uninstaller's file name.
            string config = File.ReadAllText(Path.Combine(dest, "uninst.config"));
            Assert.Contains("<appname value=\"小猿搜题\"/>", config);
            Assert.Contains($"<dest value=\"{dest}\" app=\"小猿搜题.exe\" path=\"3.0.16.0\"/>", config);
            Assert.Contains("uninstaller=\"uninst.exe\"", config);
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\小猿搜题"))
            {
                Assert.Equal("小猿搜题", key.GetValue("DisplayName"));
                // UninstallString is the uninstaller path wrapped in double quotes, while
                // UnInstallPath holds the same path unquoted.
                Assert.Equal("\"" + Path.Combine(dest, InstallerConstants.UNINSTALLER) + "\"", key.GetValue("UninstallString"));
                Assert.Equal(dest, key.GetValue("InstallPath"));
                Assert.Equal(Path.Combine(dest, InstallerConstants.UNINSTALLER), key.GetValue("UnInstallPath"));
                Assert.Equal("3.0.16.0", key.GetValue("DisplayVersion"));
            }
            using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(@"torbetix\shell\open\command"))
            {
                // The protocol handler's default value quotes both the executable path and the
                // "%1" argument, so paths with spaces survive.
                Assert.Equal("\"" + Path.Combine(dest, "app", "torbetix.exe") + "\" \"%1\"", key.GetValue(""));
            }
            string link = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "小猿搜题.lnk");
            // The shortcut is only read as text here, so the check is that the target path appears
            // somewhere in the .lnk bytes.
            Assert.Contains(Path.Combine(dest, "app", "小猿搜题.exe"), File.ReadAllText(link));
        }

        [Fact]
        public void ExecuteFailsForAnEmptyDestination()
        {
            // An empty destination makes Execute return false rather than throw.
            Assert.False(new InstallExecutor(new DSkinProgressBar(), new DSkinLabel(), "").Execute());
        }

        [Fact]
        public async Task HttpPostDataPostsTheFormAndHeaders()
        {
            using (var listener = new HttpListener())
            {
                // HttpListener prefixes must end with a slash, and FreePort picks a port nothing
                // else holds.
                string url = "http://127.0.0.1:" + FreePort() + "/log/";
                listener.Prefixes.Add(url);
                listener.Start();
                var received = new List<string>();
                // The server handles exactly two requests, one for each HttpPostData call below.
                // For each it records body, content type and channel header joined by "|", then
                // answers "ok".
                Task server = Task.Run(() =>
                {
                    for (int i = 0; i < 2; i++)
                    {
                        HttpListenerContext context = listener.GetContext();
                        using (var reader = new StreamReader(context.Request.InputStream))
                        {
                            received.Add(reader.ReadToEnd() + "|" + context.Request.ContentType + "|" + context.Request.Headers["channel"]);
                        }
                        byte[] answer = System.Text.Encoding.UTF8.GetBytes("ok");
                        context.Response.OutputStream.Write(answer, 0, answer.Length);
                        context.Response.Close();
                    }
                });

                string text = InstallExecutor.HttpPostData(url, "a=1&b=2", new Dictionary<string, string> { { "channel", "test" } });
                bool ok = InstallExecutor.HttpPostData(url, "c=3", true);
                // Awaiting the server before the asserts makes sure both requests have been
                // recorded in received.
                await server;

                Assert.Equal("ok", text);
                Assert.True(ok);
                Assert.Equal("a=1&b=2|application/x-www-form-urlencoded|test", received[0]);
                // The bool overload is given no header dictionary, so the channel part comes back
                // empty.
                Assert.Equal("c=3|application/x-www-form-urlencoded|", received[1]);
            }
            // Nothing listens on a fresh free port, so the request fails. The string overload then
            // returns "" and the bool overload returns false.
            Assert.Equal("", InstallExecutor.HttpPostData("http://127.0.0.1:" + FreePort() + "/", "a=1"));
            Assert.False(InstallExecutor.HttpPostData("http://127.0.0.1:" + FreePort() + "/", "a=1", true));
        }

        [Fact]
        public void LinkStringAndVersionNames()
        {
            var form = new Dictionary<string, string> { { "type", "1" }, { "channel", "c" }, { "time", "9" } };
            // Keys come out sorted and joined as key=value with "&": type, channel, time becomes
            // channel, time, type.
            Assert.Equal("channel=c&time=9&type=1", InstallExecutor.CreateLinkString(form));
            Assert.Equal("7", InstallExecutor.GetVer(new OperatingSystem(PlatformID.Win32NT, new Version(6, 1))));
            Assert.Equal("XP", InstallExecutor.GetVer(new OperatingSystem(PlatformID.Win32NT, new Version(5, 1))));
            // A null operating system gets a fixed fallback name, and an unknown platform gets its
            // VersionString back.
            Assert.Equal("开始菜单", InstallExecutor.GetVer(null));
            var unix = new OperatingSystem(PlatformID.Unix, new Version(5, 10));
            Assert.Equal(unix.VersionString, InstallExecutor.GetVer(unix));
            Assert.Equal("e10adc3949ba59abbe56e057f20f883e", InstallExecutor.MD5Encrypt("123456"));
        }

        /// <summary>
        /// Binding to port 0 lets the system choose a free port, which is read back and released
        /// before returning.
        /// </summary>
        internal static int FreePort()
        {
            var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }
    }
}
