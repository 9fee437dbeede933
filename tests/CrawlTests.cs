using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using EVLAVAN.HR.BLL;
using EVLAVAN.HR.Client;
using EVLAVAN.HR.Common.Modl;
using EVLAVAN.HR.Model;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVLAVAN.HR.Tests
{
    public class CrawlTests
    {
        [Fact]
        public void InboxCrawlStoresEachResumeOnceAndWalksTheTabs()
        {
            // 22 resumes in tab 0 (two pages), every fourth from the first in tab 1, from the second in tab 3;
            // the fifth has a malformed modify date.
            var resumes = new JArray(Enumerable.Range(1, 22).Select(i => new JObject
            {
                ["number"] = "T" + i, ["positionid"] = "P" + i, ["name"] = "N" + i, ["sex"] = i % 2 == 0 ? "男" : "女",
                ["wyear"] = i == 1 ? "无经验" : i.ToString(), ["age"] = 20 + i, ["city"] = "广州", ["education"] = "本科",
                ["jobname"] = "J" + i, ["modifydate"] = i == 5 ? "2026-13-45" : "2026-12-01 10:00:00", ["workSummary"] = "S" + i,
                ["workexps"] = i == 2 ? new JArray() : new JArray(new JObject { ["retime"] = "2020.01", ["reendtime"] = i % 3 == 0 ? "至今" : "2022.06", ["rejobname"] = "RJ" + i, ["recompanyname"] = "RC" + i }),
                ["tabs"] = new JArray(i % 4 == 1 ? 1 : i % 4 == 2 ? 3 : 0)
            }));
            string resumeFile = Path.Combine(BackEndServer.Folder, "crawl-resumes.json");
            File.WriteAllText(resumeFile, resumes.ToString());
            var ui = new UserInfo { uid = 9, gid = 2, account = Guid.NewGuid().ToString("N") };
            UserToken.TeamId = 4;
            var bll = new WebCrawlerPBLL();
            Assert.Null(bll.GetSingleResumeInfoP(ui, "T3", 1)); // opens the database, so that its schema is there
            // This row for T3 under the same account and team 4 is why T3 alone is expected to end
            // with status 5.
            JobUploadTests.Sql("INSERT INTO upload_file_info (uid, teamId, resumeId, account, source, type) VALUES (9, 4, 'T3', @p0, 11, 0)", ui.account);
            string log = Path.Combine(BackEndServer.Folder, "log_" + DateTime.Now.ToString("yyyyMMdd") + ".txt");
            // Remembers the log's current length so that only lines written during this run are
            // read later.
            long logStart = File.Exists(log) ? new FileInfo(log).Length : 0;

            bool closedByCrawl = true;
            using (new BackEndServer(resumeFile))
            using (var window = Program.InboxWindow(ui))
            using (var guard = new Timer { Interval = 150000 })
            {
                // If the crawl has not closed the window after 150 s, this timer closes it and
                // clears closedByCrawl, so the assertion below fails instead of the test hanging.
                guard.Tick += (s, e) => { closedByCrawl = false; window.Close(); };
                guard.Start();
                Application.Run(window);
            }
            Assert.True(closedByCrawl);

            // ToDictionary throws on a repeated resumeId, so this line also checks that each
            // resume was stored once.
            var stored = bll.GetResumeInfoP(0, ui, 100).Concat(bll.GetResumeInfoP(5, ui, 100)).ToDictionary(r => r.resumeId);
            // 21 of the 22 resumes are expected: T5, whose modify date is malformed, is left out.
            Assert.Equal(21, stored.Count);
            Assert.DoesNotContain("T5", stored.Keys);
            Assert.Single(stored.Values.Select(r => r.pageTurnFlag).Distinct());
            Assert.Equal(new[] { "T3" }, stored.Values.Where(r => r.status == 5).Select(r => r.resumeId));
            ResumeInfoP t1 = stored["T1"], t2 = stored["T2"], t3 = stored["T3"];
            // Worked through for T1 (i = 1): sex "女" becomes 2, wyear "无经验" becomes 0, age is 20 +
            // 1, and the job time joins retime and reendtime with "-". T2 has sex "男", stored as
            // 1, and no work experience, so its job time is null.
            Assert.Equal(new object[] { 2, 0, "2020.01-2022.06", "RJ1", "RC1", "P1", "J1", "S1", 21 }, new object[] { t1.sex, t1.job_year, t1.re_jobtime, t1.re_jobname, t1.re_company, t1.jobId, t1.jobName, t1.resume_address, t1.age });
            Assert.Equal(new object[] { 1, 2, null }, new object[] { t2.sex, t2.job_year, t2.re_jobtime });
            // For i divisible by 3 the end is "至今", and it is appended with no dash.
            Assert.Equal("2020.01至今", t3.re_jobtime);
            Assert.Equal(CommonFunc.GetTimeStamp("2026-12-01 10:00:00"), t3.sendDate);
            Assert.Equal(t3.sendDate, t3.lastModifyDate);

            string[] lines;
            // The log is opened with ReadWrite sharing so that it can be read while the program
            // may still hold it for writing.
            using (var reader = new StreamReader(new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                reader.BaseStream.Seek(logStart, SeekOrigin.Begin);
                lines = reader.ReadToEnd().Split('\n').Select(l => l.TrimEnd('\r')).ToArray();
            }
            // The line after each line ending in this marker holds the matching request's body.
            // Distinct drops repeats of the same request.
            var matched = lines.Select((l, i) => l.EndsWith(" 符合预期界面的请求消息") ? lines[i + 1] : null).Where(l => l != null).Distinct();
            // Tabs are requested in the order 0, 1, 3, 2, 4. Tabs 2 and 4 hold no resumes but are
            // still fetched once each.
            Assert.Equal(new[] { "0&pageIndex=0", "0&pageIndex=1", "1&pageIndex=0", "3&pageIndex=0", "2&pageIndex=0", "4&pageIndex=0" }, matched.Select(m => m.Replace("resumeTabType=", "")));
            Assert.Contains(lines, l => l.Contains("2026-13-45"));
        }
    }
}
