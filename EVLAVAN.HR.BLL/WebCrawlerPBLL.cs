using System.Collections.Generic;
using System.Linq;
using EVLAVAN.HR.Model;

namespace EVLAVAN.HR.BLL
{
    /// <summary>
    /// 收件箱简历（resume_info_p）的业务逻辑
    /// </summary>
    public class WebCrawlerPBLL
    {
        /// <summary>
        /// 保存一页简历，该账号已存的简历不再添加；返回添加的条数
        /// </summary>
        public int AddResumeInfoP(List<ResumeInfoP> list, UserInfo ui)
        {
            int count = 0;
            foreach (ResumeInfoP resume in list)
            {
                if (GetSingleResumeInfoP(ui, resume.resumeId, resume.resumeType) == null)
                {
                    count += SqliteHelper.Insert("resume_info_p", resume);
                }
            }
            return count;
        }

        /// <summary>
        /// 该账号已存的一份简历，没有时为 null
        /// </summary>
        public ResumeInfoP GetSingleResumeInfoP(UserInfo ui, string resumeId, int resumeType)
        {
            return SqliteHelper.Query<ResumeInfoP>("SELECT * FROM resume_info_p WHERE uid = @p0 AND account = @p1 AND resumeId = @p2 AND resumeType = @p3 LIMIT 1",
                ui.uid, ui.account, resumeId, resumeType).FirstOrDefault();
        }

        /// <summary>
        /// 把翻页标记为 oldFlag 的简历都改为 newFlag
        /// </summary>
        public int UpdateResumeInfoP(string oldFlag, string newFlag)
        {
            return SqliteHelper.Execute("UPDATE resume_info_p SET pageTurnFlag = @p0 WHERE pageTurnFlag = @p1", newFlag, oldFlag);
        }

        public int GetResumeInfoPCount(string pageTurnFlag, int delstatus)
        {
            return (int)SqliteHelper.Scalar("SELECT COUNT(*) FROM resume_info_p WHERE pageTurnFlag = @p0 AND delstatus = @p1", pageTurnFlag, delstatus);
        }

        /// <summary>
        /// 该账号某状态的简历，最多 top 条
        /// </summary>
        public List<ResumeInfoP> GetResumeInfoP(int status, UserInfo ui, int top)
        {
            return SqliteHelper.Query<ResumeInfoP>("SELECT * FROM resume_info_p WHERE status = @p0 AND uid = @p1 AND account = @p2 ORDER BY id LIMIT @p3",
                status, ui.uid, ui.account, top);
        }
    }

    /// <summary>
    /// 简历上传记录（upload_file_info）的业务逻辑
    /// </summary>
    public class UploadFileInfoBLL
    {
        /// <summary>
        /// 是否已有该上传记录
        /// </summary>
        public bool IsUploaded(int uid, int teamId, string resumeId, string account, int source, int type)
        {
            return SqliteHelper.Scalar("SELECT COUNT(*) FROM upload_file_info WHERE uid = @p0 AND teamId = @p1 AND resumeId = @p2 AND account = @p3 AND source = @p4 AND type = @p5",
                uid, teamId, resumeId, account, source, type) > 0;
        }
    }

    /// <summary>
    /// 第三方职位（thd_job）的业务逻辑
    /// </summary>
    public class ThdJobZBLL
    {
        /// <summary>
        /// 该账号未上传的职位，先存的在前，最多 top 条
        /// </summary>
        public List<JobInfo> GetThdJob(UserInfo ui, int top)
        {
            return SqliteHelper.Query<JobInfo>("SELECT * FROM thd_job WHERE state = 0 AND uid = @p0 AND account = @p1 ORDER BY id LIMIT @p2",
                ui.uid, ui.account, top);
        }

        public int UpdateState(List<JobInfo> jobs, int state, UserInfo ui)
        {
            int count = 0;
            foreach (JobInfo job in jobs)
            {
                count += SqliteHelper.Execute("UPDATE thd_job SET state = @p0 WHERE id = @p1 AND uid = @p2", state, job.id, ui.uid);
                job.state = state;
            }
            return count;
        }
    }
}
