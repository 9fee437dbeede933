namespace EVLAVAN.HR.Model
{
    /// <summary>
    /// 实体类：Project_experience
    /// 项目经验实体类
    /// </summary>
    public class Project_experience
    {
       

        /// <summary>
        /// id
        /// </summary>
        public int id { get; set; }

        /// <summary>
        /// 简历编号
        /// </summary>
        public int rid { get; set; }   

        /// <summary>
        /// 起始时间
        /// </summary>
        public string start_time { get; set; }    

        /// <summary>
        /// 结束时间
        /// </summary>
        public string end_time { get; set; }    

        /// <summary>
        /// 项目名称
        /// </summary>
        public string name { get; set; }    

        /// <summary>
        /// 职责
        /// </summary>
        public string duty { get; set; }    

        /// <summary>
        /// 项目描述
        /// </summary>
        public string desc { get; set; }    
        
	}
}
