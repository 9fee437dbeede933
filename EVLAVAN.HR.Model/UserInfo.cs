namespace EVLAVAN.HR.Model
{
    /// <summary>
    /// 实体类：UserInfo
    /// 当前用户
    /// </summary>
    public class UserInfo
    {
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
    }
}
