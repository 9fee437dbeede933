namespace EVLAVAN.HR.Model
{
    /// <summary>
    /// 实体类：JobInfo
    /// 第三方职位
    /// </summary>
    public class JobInfo
    {
        /// <summary>
        /// id
        /// </summary>
        public int id { get; set; }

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
        /// 职位编号
        /// </summary>
        public string jobId { get; set; }

        /// <summary>
        /// 职位名称
        /// </summary>
        public string jobName { get; set; }

        /// <summary>
        /// 公司
        /// </summary>
        public string company { get; set; }

        /// <summary>
        /// 城市
        /// </summary>
        public string city { get; set; }

        /// <summary>
        /// 薪资
        /// </summary>
        public string salary { get; set; }

        /// <summary>
        /// 学历
        /// </summary>
        public string education { get; set; }

        /// <summary>
        /// 职位描述
        /// </summary>
        public string description { get; set; }

        /// <summary>
        /// 创建时间戳
        /// </summary>
        public int create_date { get; set; }

        /// <summary>
        /// 状态：0未上传，1已上传
        /// </summary>
        public int state { get; set; }
    }
}
