namespace EVLAVAN.HR.Model
{
    /// <summary>
    /// 实体类：ResumeInfoP
    /// 收件箱简历
    /// </summary>
    public class ResumeInfoP
    {
        /// <summary>
        /// 简历编号
        /// </summary>
        public string resumeId { get; set; }

        /// <summary>
        /// 职位编号
        /// </summary>
        public string jobId { get; set; }

        /// <summary>
        /// 性别：1男，2女
        /// </summary>
        public int sex { get; set; }

        /// <summary>
        /// 工作年限
        /// </summary>
        public int job_year { get; set; }

        /// <summary>
        /// 年龄
        /// </summary>
        public int age { get; set; }

        /// <summary>
        /// 城市
        /// </summary>
        public string city { get; set; }

        /// <summary>
        /// 学历
        /// </summary>
        public string education { get; set; }

        /// <summary>
        /// 应聘职位
        /// </summary>
        public string jobName { get; set; }

        /// <summary>
        /// 最近工作时间
        /// </summary>
        public string re_jobtime { get; set; }

        /// <summary>
        /// 最近职位
        /// </summary>
        public string re_jobname { get; set; }

        /// <summary>
        /// 最近公司
        /// </summary>
        public string re_company { get; set; }

        /// <summary>
        /// 投递时间戳
        /// </summary>
        public int sendDate { get; set; }

        /// <summary>
        /// 姓名
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// 简历摘要
        /// </summary>
        public string resume_address { get; set; }

        /// <summary>
        /// 翻页标记
        /// </summary>
        public string pageTurnFlag { get; set; }

        /// <summary>
        /// 简历类型
        /// </summary>
        public int resumeType { get; set; }

        /// <summary>
        /// 最后修改时间戳
        /// </summary>
        public int lastModifyDate { get; set; }

        /// <summary>
        /// 用户编号
        /// </summary>
        public int uid { get; set; }

        /// <summary>
        /// 组编号
        /// </summary>
        public int gid { get; set; }

        /// <summary>
        /// 招聘网站账号
        /// </summary>
        public string account { get; set; }

        /// <summary>
        /// 创建时间戳
        /// </summary>
        public int create_date { get; set; }

        /// <summary>
        /// 修改时间戳
        /// </summary>
        public int modify_date { get; set; }

        /// <summary>
        /// 状态：5为已上传
        /// </summary>
        public int status { get; set; }
    }
}
