/*
 * Exercises the job and resume business layers and the shared conversion helpers against a SQLite
 * test database and a local BackEndServer. Sql writes rows straight into the database with
 * positional parameters, so tests can set up states the business layer's own methods don't create.
 * Each test builds its user with a random account, so rows from different tests sharing the one
 * database don't mix. The upload test sends pending jobs to the server and relies on it recording
 * each received batch as one JSON line in jobs-received.txt.
 */
using System;
using System.IO;
using System.Linq;
using EVLAVAN.HR.BLL;
using EVLAVAN.HR.Common.Modl;
using EVLAVAN.HR.Model;
using EVLAVAN.HR.WebCrawlerZ;
using Mono.Data.Sqlite;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVLAVAN.HR.Tests
{
    public class JobUploadTests
    {
        /// <summary>
        /// The GUID account keeps this user's rows apart from every other test's rows in the shared
        /// database.
        /// </summary>
        private static UserInfo NewUser() => new UserInfo { uid = 7, gid = 3, account = Guid.NewGuid().ToString("N") };

        internal static void Sql(string sql, params object[] args)
        {
            // A new connection is opened for each call, and args[i] is bound to @p{i}: the first
            // argument fills @p0, the second @p1.
            using (var connection = new SqliteConnection("Data Source=" + Path.Combine(BackEndServer.Folder, "test.db")))
            using (var command = new SqliteCommand(sql, connection))
            {
                connection.Open();
                for (int i = 0; i < args.Length; i++)
                {
                    command.Parameters.AddWithValue("@p" + i, args[i]);
                }
                command.ExecuteNonQuery();
            }
        }

        [Fact]
        public void UpLoadSendsTenJobsAtATimeAndMarksThemOnlyWhenAccepted()
        {
            var ui = NewUser();
            var bll = new ThdJobZBLL();
            // Reading once first makes the business layer create the tables the direct inserts
            // below need.
            bll.GetThdJob(ui, 1); // opens the database, so that its schema is there
            for (int i = 1; i <= 12; i++)
            {
                Sql("INSERT INTO thd_job (uid, gid, account, jobId, jobName, state) VALUES (@p0, @p1, @p2, @p3, @p4, 0)", ui.uid, ui.gid, ui.account, "J" + i, "职位" + i);
            }
            string received = Path.Combine(BackEndServer.Folder, "jobs-received.txt");
            // Removing the file first means only this test's uploads are read back.
            File.Delete(received);

            using (new BackEndServer())
            {
                new UploadJobList().UpLoad(ui);
                // Of twelve pending jobs the first upload sends ten, so two are still pending; the
                // second upload sends those two.
                Assert.Equal(2, bll.GetThdJob(ui, 20).Count);
                new UploadJobList().UpLoad(ui);
                Assert.Empty(bll.GetThdJob(ui, 20));
            }
            string[] uploads = File.ReadAllLines(received);
            Assert.Equal(new[] { 10, 2 }, uploads.Select(u => JArray.Parse(u).Count));
            // The second batch starts at J11, after the ten sent first, so jobs go out in
            // insertion order.
            Assert.Equal("J11", (string)JArray.Parse(uploads[1])[0]["jobId"]);

            // J13 has no jobName, and after the next upload it is still pending, so a job stays
            // unmarked when the server does not accept it.
            Sql("INSERT INTO thd_job (uid, gid, account, jobId, state) VALUES (@p0, @p1, @p2, 'J13', 0)", ui.uid, ui.gid, ui.account);
            new UploadJobList().UpLoad(ui);
            Assert.Single(bll.GetThdJob(ui, 20));
        }

        [Fact]
        public void ResumeRules()
        {
            var ui = NewUser();
            var bll = new WebCrawlerPBLL();
            Func<string, int, ResumeInfoP> resume = (id, status) => new ResumeInfoP { resumeId = id, resumeType = 1, uid = ui.uid, gid = ui.gid, account = ui.account, pageTurnFlag = ui.account + "a", status = status };

            // AddResumeInfoP returns how many resumes were added. In the second call r2 already
            // exists, so only r3 counts, and r2 keeps its first status of 1.
            Assert.Equal(2, bll.AddResumeInfoP(new[] { resume("r1", 0), resume("r2", 1) }.ToList(), ui));
            Assert.Equal(1, bll.AddResumeInfoP(new[] { resume("r2", 0), resume("r3", 1) }.ToList(), ui));
            Assert.Equal(1, bll.GetSingleResumeInfoP(ui, "r2", 1).status);
            Assert.Null(bll.GetSingleResumeInfoP(ui, "r2", 2));
            // Lookups are scoped to the user: another account sees nothing for r2.
            Assert.Null(bll.GetSingleResumeInfoP(NewUser(), "r2", 1));

            // r2 and r3 come back in that order and r1 does not, and the third argument caps the
            // result at one row.
            Assert.Equal(new[] { "r2", "r3" }, bll.GetResumeInfoP(1, ui, 20).Select(r => r.resumeId));
            Assert.Equal(new[] { "r2" }, bll.GetResumeInfoP(1, ui, 1).Select(r => r.resumeId));

            Assert.Equal(3, bll.GetResumeInfoPCount(ui.account + "a", 0));
            // UpdateResumeInfoP moves all three rows from the "a" flag to the "b" flag, which is
            // why the counts swap between the two.
            bll.UpdateResumeInfoP(ui.account + "a", ui.account + "b");
            Assert.Equal(0, bll.GetResumeInfoPCount(ui.account + "a", 0));
            Assert.Equal(3, bll.GetResumeInfoPCount(ui.account + "b", 0));
            Assert.Equal(0, bll.GetResumeInfoPCount(ui.account + "b", 1));

            Sql("INSERT INTO upload_file_info (uid, teamId, resumeId, account, source, type) VALUES (@p0, 5, 'r1', @p1, 11, 0)", ui.uid, ui.account);
            Assert.True(new UploadFileInfoBLL().IsUploaded(ui.uid, 5, "r1", ui.account, 11, 0));
            // IsUploaded matches all six values, so a differing type alone gives false.
            Assert.False(new UploadFileInfoBLL().IsUploaded(ui.uid, 5, "r1", ui.account, 11, 1));
        }

        [Fact]
        public void CommonRules()
        {
            Assert.Equal("2", CommonFunc.SearchOne("resumeTabType", "resumeTabType=2&pageIndex=0", @"[0-9]\d*$"));
            Assert.Equal("0", CommonFunc.SearchOne("pageIndex", "resumeTabType=2&pageIndex=0", @"[0-9]\d*$"));
            // A missing key, or one that only appears inside a longer key name, gives an empty
            // string.
            Assert.Equal("", CommonFunc.SearchOne("pageIndex", "resumeTabType=2", @"[0-9]\d*$"));
            Assert.Equal("", CommonFunc.SearchOne("TabType", "resumeTabType=2", @"[0-9]\d*$"));

            // 08:00 on 1970-01-01 maps to 0, so the text is read with an eight-hour offset. The
            // next day at 08:01:01 gives 86400 + 61.
            Assert.Equal(0, CommonFunc.GetTimeStamp("1970-01-01 08:00:00"));
            Assert.Equal(86400 + 61, CommonFunc.GetTimeStamp("1970-01-02 08:01:01"));
            Assert.Equal(CommonFunc.GetTimeStamp(new DateTime(2026, 5, 1, 12, 0, 0)), CommonFunc.GetTimeStamp("2026-05-01 12:00:00"));
            // Text that is not a date throws a FormatException instead of giving 0.
            Assert.ThrowsAny<FormatException>(() => CommonFunc.GetTimeStamp("昨天"));
            Assert.Equal("页面设置", CommonFunc.FromBase64String(Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("页面设置"))));

            Assert.Equal(0, ((object)null).AllowNullToInt32());
            // Text that isn't a whole number gives 0.
            Assert.Equal(0, "3年".AllowNullToInt32());
            Assert.Equal(12, "12".AllowNullToInt32());
            // 2.5 gives 3 and 2.4 gives 2, so halves round up rather than to even.
            Assert.Equal(3, 2.5.AllowNullToInt32());
            Assert.Equal(2, 2.4.AllowNullToInt32());
            var json = JObject.Parse("{\"age\":28,\"w\":\"5\",\"n\":null}");
            Assert.Equal(28, json["age"].AllowNullToInt32());
            Assert.Equal(5, json["w"].AllowNullToInt32());
            // JSON null and a missing key both give 0, or "" for AllowNullToString, while numeric
            // strings are parsed.
            Assert.Equal(0, json["n"].AllowNullToInt32());
            Assert.Equal(0, json["missing"].AllowNullToInt32());
            Assert.Equal("", json["missing"].AllowNullToString());
            Assert.Equal("", json["n"].AllowNullToString());
            Assert.Equal("5", json["w"].AllowNullToString());
        }
    }
}
