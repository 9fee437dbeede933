namespace EVLAVAN.HR.Model
{
    /// <summary>
    /// 实体类：NoticesMsg
    /// 通知
    /// </summary>
    public class NoticesMsg
    {
       

        /// <summary>
        /// id
        /// </summary>
        public int id { get; set; }

        /// <summary>
        /// 标题
        /// </summary>
        public string subject { get; set; }   

        /// <summary>
        /// url
        /// </summary>
        public string url { get; set; }
        
	}
}
