/*
 * Pulls jobs for a user from the business layer, sends them as JSON to ServerAPI.AddThdJob, and
 * sets them to state 1 only when that call returns true.
 */
using System.Collections.Generic;
using EVLAVAN.HR.BLL;
using EVLAVAN.HR.Model;

namespace EVLAVAN.HR.WebCrawlerZ
{
    public class UploadJobList
    {
        
        ThdJobZBLL bll = new ThdJobZBLL();
        public void UpLoad(UserInfo ui)
        {
            List<EVLAVAN.HR.Model.JobInfo> jobs = bll.GetThdJob(ui, 10);
            // A null or empty list returns early, so no upload call is made.
            if (jobs != null && jobs.Count > 0)
            {
                string strJobs = JsonHelper.SerializeObject(jobs);
                if (!string.IsNullOrEmpty(strJobs))
                {
                    bool res = ServerAPI.AddThdJob(strJobs);
                    if (res )
                    {
                        // Runs only after a successful upload; on failure the jobs keep their
                        // prior state.
                        bll.UpdateState(jobs, 1, ui);
                    }
                }
                
            }
        }
    }
}
