/*
 * Drives an embedded browser through a recruitment site's resume inbox and saves each captured
 * list page of resumes through the business layer. GetPageSetting loads the list, data and month
 * URLs and the page scripts from the server. GetResumeList then stores a DownloadParam in the
 * browser's Tag and navigates to the list. Request and response hooks watch the data and month
 * requests: the first data response raises ChangeMonth, and the month handler chains ChangePage or
 * ChangeTab, each on a background task. When the expected response arrives, DealResponseData
 * unhooks, parses and stores the resumes, then invokes the download callback; Completed picks the
 * next page or category. Static flags shared by all instances coordinate these handlers, and all
 * of them read the same Tag object.
 */
using BelriRio;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using EVLAVAN.HR.BLL;
using EVLAVAN.HR.Common.Modl;
using EVLAVAN.HR.Model;
using EVLAVAN.HR.WebCrawler.Core;

namespace EVLAVAN.HR.WebCrawlerP
{
    public class InboxResume_HR_New
    {
        /// <summary>
        /// Business-layer object used for every database step: counting rows by pageTurnFlag,
        /// looking up one resume, relabelling flags, inserting a batch and listing pending rows.
        /// </summary>
        private WebCrawlerPBLL crawlerPBLL = null;
        /// <summary>
        /// Completed checks this event for subscribers, but the position-parsing failure paths in
        /// ChangetoThrMonth, the tab callback and ClickBlank raise it directly, so a handler must
        /// be attached before crawling starts.
        /// </summary>
        public event Action CurrentRoundCompleted;

        /// <summary>
        /// 爬取消息
        /// </summary>
        public event Action<CrawlerMessage> Notify;

        /// <summary>
        /// 切换月度事件，进行xhr监听用
        /// </summary>
        public event Action ChangeMonth;

        /// <summary>
        /// 切换页码事件
        /// </summary>
        public event Action<int> ChangePage;

        /// <summary>
        /// 切换焦点，把输入状态变为非输入状态，否则页面无法进行切换
        /// </summary>
        public event Action ChangeFocus;

        /// <summary>
        /// 切换标签
        /// </summary>
        public event Action<string> ChangeTab;

        /// <summary>
        /// Hooks each navigation event to its private handler, so raising ChangePage(n),
        /// ChangeTab(name), ChangeMonth or ChangeFocus runs that handler along with any outside
        /// subscribers.
        /// </summary>
        public InboxResume_HR_New()
        {
            crawlerPBLL = new WebCrawlerPBLL();
            ChangeMonth += InboxResume_HR_New_ChangeMonth;
            ChangePage += InboxResume_HR_New_ChangePage;
            ChangeFocus += InboxResume_HR_New_ChangeFocus;
            ChangeTab += InboxResume_HR_New_ChangeTab;
        }

        /// <summary>
        /// 切换年度
        /// </summary>
        private void InboxResume_HR_New_ChangeMonth()
        {
            //等待一下，让页面元素加载完毕
            for (int i = 0; i < 50; i++)
            {
                // Waits up to 5 seconds (50 × 100 ms) for the page to settle, and checks
                // StrategyP.IsStop on each step so a stop request abandons the switch before any
                // click.
                if (StrategyP.IsStop) return;
                Thread.Sleep(100);
            }

            //获取年度元素的位置，并进行点击操作
            Action<string> function = new Action<string>(result =>
            {
                try
                {
                    LogWriter.Write("获取元素的位置，进行鼠标模拟操作");
                    //选择结果
                    ChangetoThrMonth(result);
                }
                catch (Exception ex)
                {
                    LogWriter.Write("获取元素的位置，进行鼠标模拟操作出错;" + ex.Message, null, ex.ToString(), true);
                }
            });
            // Runs changeMonthJs in the page and passes its string result to the callback;
            // ChangetoThrMonth expects that result in the form "x;y".
            this.miniBlink.InvokeJSAction(this.changeMonthJs, function, isDebug:false);

            LogWriter.Write("切换年度成功");
        }

        /// <summary>
        /// Clicks the date-range control at the coordinates returned by the script, then clicks
        /// twice at 80 pixels below it. Afterwards it continues the navigation from the Tag: in
        /// category 0 it goes to the saved page when that page is beyond 1; in any other category
        /// it switches tab, e.g. category 3 raises ChangeTab("changeTab3Js"). On category 0, page
        /// 1, it does nothing further, and the response hook captures the list for the new range.
        /// </summary>
        private void ChangetoThrMonth(string result)
        {
            //将结果转换成x,y
            string[] strs = result.Split(';');
            // An empty result or a result without exactly one ';' gives no usable position, so the
            // round ends here instead of clicking.
            if (strs.Length != 2)
            {
                LogWriter.Write("获取年度控件位置失败,或没有数据");
                CurrentRoundCompleted();
                return;
            }
            int posx = Convert.ToDouble(strs[0]).AllowNullToInt32();
            int posy = Convert.ToDouble(strs[1]).AllowNullToInt32();

            LogWriter.Write("获取年度控件位置成功,x=" + posx + ",y=" + posy);

            miniBlink.MouseMove(posx, posy);

            // The 100 ms pause after each move and the 500 ms pause after each click give the page
            // time to react before the next pointer action.
            Thread.Sleep(100);
            //模拟两次点击事件
            miniBlink.MouseClick(posx, posy);
            Thread.Sleep(500);
            miniBlink.MouseMove(posx, posy + 80);
            Thread.Sleep(100);
            miniBlink.MouseClick(posx, posy + 80);
            Thread.Sleep(500);
            miniBlink.MouseMove(posx, posy + 80);
            Thread.Sleep(100);
            miniBlink.MouseClick(posx, posy + 80);

            // The Tag is the DownloadParam that InitBrowser stored before navigating.
            if (this.miniBlink.Tag != null)
            {
                DownloadParam downParam = (DownloadParam)this.miniBlink.Tag;
                if (downParam.category == 0 && downParam.currentPage > 1)
                {
                    // The follow-up handler sleeps before acting, so it runs on its own task and
                    // this callback can return straight away.
                    Task.Factory.StartNew(() =>
                    {
                        ChangePage(downParam.currentPage);
                    });
                }
                else if (downParam.category != 0)
                {
                    Task.Factory.StartNew(() =>
                    {
                        ChangeTab("changeTab" + downParam.category + "Js");
                    });
                }
            }
            else
            {
                LogWriter.Write("当前标签的Tag为空");
            }
        }

        /// <summary>
        /// 切换标签
        /// </summary>
        private void InboxResume_HR_New_ChangeTab(string tbName)
        {
            //等待一下，让页面元素加载完毕
            for (int i = 0; i < 50; i++)
            {
                if (StrategyP.IsStop) return;
                Thread.Sleep(100);
            }
            // Maps the event argument to the script downloaded by GetPageSetting; any name other
            // than the four tab names leaves js empty.
            string js = "";
            switch (tbName)
            {
                case "changeTab1Js":
                    js = this.changeTab1Js;
                    LogWriter.Write("获取元素的位置，进行鼠标模拟操作:切换近两周tab");
                    break;
                case "changeTab3Js":
                    js = this.changeTab3Js;
                    LogWriter.Write("获取元素的位置，进行鼠标模拟操作:切换互动过、近3月简历");
                    break;
                case "changeTab2Js":
                    js = this.changeTab2Js;
                    LogWriter.Write("获取元素的位置，进行鼠标模拟操作:切换近3月未互动简历");
                    break;
                case "changeTab4Js":
                    js = this.changeTab4Js;
                    LogWriter.Write("获取元素的位置，进行鼠标模拟操作:切换近3月外未互动简历");
                    break;
                default:
                    break;
            }
            //获取标签元素的位置，并进行点击操作
            Action<string> function = new Action<string>(result =>
            {
                //将结果转换成x,y
                string[] strs = result.Split(';');
                // Same "x;y" contract as the month control: any other shape ends the round.
                if (strs.Length != 2)
                {
                    LogWriter.Write("获取标签位置失败,或没有数据");
                    CurrentRoundCompleted();
                    return;
                }
                int posx = Convert.ToDouble(strs[0]).AllowNullToInt32();
                int posy = Convert.ToDouble(strs[1]).AllowNullToInt32();

                LogWriter.Write("获取标签位置成功,x=" + posx + ",y=" + posy);
                // The offset is applied only when both coordinates are positive. For example,
                // "100;40" gives a click at (166, 58), while a zero coordinate is clicked exactly
                // as returned.
                if (posx > 0 && posy > 0)
                {//客户端和浏览器之间的偏移，自动跳伞做法
                    posx = posx + 66;
                    posy = posy + 18;
                }

                miniBlink.MouseMove(posx, posy);
                miniBlink.MouseClick(posx, posy);

                if (this.miniBlink.Tag != null)
                {
                    DownloadParam downParam = (DownloadParam)this.miniBlink.Tag;
                    // After the tab switch, this resumes at the recorded page when it is beyond 1.
                    // Unlike the month path, the category is not checked here.
                    if (downParam.currentPage > 1)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            ChangePage(downParam.currentPage);
                        });
                    }
                }
            });
            this.miniBlink.InvokeJSAction(js, function, isDebug:false);
        }

        /// <summary>
        /// 通过输入框输入页码
        /// </summary>
        /// <param name="num"></param>
        private void InboxResume_HR_New_ChangePage(int num)
        {
            //等待一下，让页面元素加载完毕
            for (int i = 0; i < 30; i++)
            {
                // A shorter 3-second settle wait, still abandoned as soon as a stop is requested.
                if (StrategyP.IsStop) return;
                Thread.Sleep(100);
            }
            LogWriter.Write("监听到翻页事件," + num + "页");

            //获取 输入框 元素的位置，然后模拟键盘操作，输入页码。不能用主线程回调，更容易出错，若当选中文本输入框时，回调从底部敲击键盘的操作，出现多次number被添加同一个值
            Action<string> function = new Action<string>(result =>
            {
                // The script result is ignored. The digits are typed into whatever element has
                // focus once the script has run.
                InputNum(num);
            });
            this.miniBlink.InvokeJSAction(this.changePageJs, function, isDebug:false);
        }

        /// <summary>
        /// 页码输入后，按Enter键
        /// </summary>
        /// <param name="num"></param>
        private void InputNum(int num)
        {
            //遍历每个文本加入KeyEvent
            char[] chars = num.ToString().ToArray();
            // Sends one key press per digit with no modifier flags, e.g. page 12 becomes '1' then
            // '2'. The focus change then runs on a separate task so its wait does not hold up this
            // callback.
            for (int i = 0; i < chars.Length; i++)
            {
                this.miniBlink.FireKeyPressEvent(chars[i], 0);//编码和键盘状态（是否按下了alt键、ctrl键等）
            }
            Task.Factory.StartNew(() =>
            {
                this.ChangeFocus();
            });
        }

        /// <summary>
        /// 切换焦点
        /// </summary>
        private void InboxResume_HR_New_ChangeFocus()
        {
            //等待一下，让页面元素加载完毕
            for (int i = 0; i < 20; i++)
            {
                // Waits up to 2 seconds after the digits are typed before the focus is moved away
                // from the page input.
                if (StrategyP.IsStop) return;
                Thread.Sleep(100);
            }

            ClickBlank();//由于翻页时，文本框内容可能会被已看过的页码带覆盖，所以需要点击其它元素。
        }

        /// <summary>
        /// 点击空白区域
        /// </summary>
        private void ClickBlank()
        {
            // Uses the same "x;y" parsing and failure rule as the tab callback, but with a larger
            // offset. For example, "100;40" gives a click at (240, 55).
            Action<string> function = new Action<string>(result =>
            {
                //将结果转换成x,y
                string[] strs = result.Split(';');
                if (strs.Length != 2)
                {
                    LogWriter.Write("获取标签位置失败,或没有数据");
                    CurrentRoundCompleted();
                    return;
                }
                int posx = Convert.ToDouble(strs[0]).AllowNullToInt32();
                int posy = Convert.ToDouble(strs[1]).AllowNullToInt32();

                LogWriter.Write("获取标签位置成功,x=" + posx + ",y=" + posy);
                if (posx > 0 && posy > 0)
                {//客户端和浏览器之间的偏移，自动跳伞做法
                    posx = posx + 140;
                    posy = posy + 15;
                }

                miniBlink.MouseMove(posx, posy);
                miniBlink.MouseClick(posx, posy);
            });
            this.miniBlink.InvokeJSAction(this.clickBlankJs, function, isDebug:false);
        }

        /// <summary>
        /// 获取简历
        /// </summary>
        /// <param name="download"></param>
        public void GetResumeList(Action<UserInfo> download, int pageCount, UserInfo ui, ref int page, int nInterval = 0)
        {
            // page is reset to 0 for the caller and copied into dp.page, which Completed compares
            // with pageCount to decide whether more pages are allowed.
            page = 0;
            if (StrategyP.IsStop) return;
            
            // Must run before InitBrowser, because listUrl, dataUrl, monthUrl and every script
            // used by the handlers come from this call.
            GetPageSetting();//获取最新的js到参数数组中
            DownloadParam dp = new DownloadParam();
            dp.download = download;
            dp.pageCount = pageCount;
            dp.ui = ui;
            dp.page = page;
            dp.nInterval = nInterval;
            // A fresh GUID for this run. Every resume saved during the run carries it, and
            // GetResumeInfo compares it with stored rows to detect overlap with an earlier run.
            dp.pageTurnFlag = Guid.NewGuid().ToString();
            dp.resumeType = 1;
            // A run always starts on category 0 at page 1. Completed then moves through the other
            // categories and resets currentPage to 1 for each of them.
            dp.category = 0;//总的
            dp.currentPage = 1;//从第一页开始
            dp.currentRecord = 0;

            InitBrowser(this.listUrl, dp);
        }

        /// <summary>
        /// These static flags are shared across all instances. isRequireData means a request for
        /// the expected page and tab was seen. isExe makes sure ChangeMonth is raised only once per
        /// capture. isMonthChanged and isHalfYear record that a month request containing
        /// "lastvalue" was posted. DealResponseData clears the first two and isMonthChanged, but
        /// not isHalfYear.
        /// </summary>
        static bool isRequireData = false;
        static bool isExe = false;
        static bool isFirstStart = true;
        static bool isMonthChanged = false;
        static bool isHalfYear = false;
        /// <summary>
        /// Assigned from outside this class; InitBrowser, the hooks and every navigation handler
        /// dereference it, so it must be set before GetResumeList.
        /// </summary>
        public DSkinBlinkBrowserClient miniBlink;
        /// <summary>
        /// Filled by GetPageSetting. The hooks treat a request as a data or month request when its
        /// URL starts with one of these strings (IndexOf == 0).
        /// </summary>
        string dataUrl;
        string listUrl;
        string monthUrl;
        /// <summary>
        /// Scripts run in the page. The position scripts return "x;y" strings that the callbacks
        /// parse into mouse coordinates.
        /// </summary>
        string changePageJs;
        string clickBlankJs;
        string changeMonthJs;
        string changeTab1Js;//近两周查看综合排序简历
        string changeTab3Js;//互动过，近3月
        string changeTab2Js;//近3月未互动
        string changeTab4Js;//近3月外未互动

        /// <summary>
        /// 初始化简历菜单读取器
        /// </summary>
        public void InitBrowser(string url, DownloadParam dp)
        {
            // Each handler is removed before it is added again, so the repeated calls made for
            // every page and category leave exactly one subscription each.
            try
            {
                //1.设置http请求监听
                this.miniBlink.ResponseBeginCall -= new EventHandler<ResponseBeginEventArgs>(miniBlink_ResponseBeginCall);
                this.miniBlink.ResponseEndCall -= new EventHandler<ResponseEndEventArgs>(miniBlink_ResponseEndCall);
                this.miniBlink.GetPostBodyCall -= new EventHandler<GetPostBodyEventArgs>(miniBlink_GetPostBodyCall);
                this.miniBlink.ResponseBeginCall += new EventHandler<ResponseBeginEventArgs>(miniBlink_ResponseBeginCall);
                this.miniBlink.ResponseEndCall += new EventHandler<ResponseEndEventArgs>(miniBlink_ResponseEndCall);
                this.miniBlink.GetPostBodyCall += new EventHandler<GetPostBodyEventArgs>(miniBlink_GetPostBodyCall);

                // The Tag is set before the Url, so the hooks fired by the new navigation already
                // see this run's DownloadParam.
                this.miniBlink.Tag = dp;
                this.miniBlink.Url = url;
            }
            catch (Exception ex)
            {

                LogWriter.Write("调用初始化简历菜单读取器函数出错:" + ex.Message, null, ex.ToString(), true);
            }
        }

        void miniBlink_GetPostBodyCall(object sender, GetPostBodyEventArgs e)
        {
            try
            {
                DownloadParam dp = (DownloadParam)this.miniBlink.Tag;
                // Only requests whose URL starts with dataUrl are checked against the expected
                // page and tab.
                if (e.Url.IndexOf(dataUrl) == 0)
                {
                    string postData = this.miniBlink.GetPostData(e.PostBody);

                    // Reads the digits for each key out of the posted body; a missing value comes
                    // through AllowNullToInt32.
                    int resumeTabType = CommonFunc.SearchOne("resumeTabType", postData, @"[0-9]\d*$").AllowNullToInt32();
                    int pageIndex = CommonFunc.SearchOne("pageIndex", postData, @"[0-9]\d*$").AllowNullToInt32();
                    // The posted pageIndex is zero-based while currentPage is one-based. For
                    // example, currentPage 3 matches pageIndex 2, and the tab type must also equal
                    // dp.category.
                    if ((dp.currentPage == (pageIndex + 1)) && (dp.category == resumeTabType))
                    {
                        LogWriter.Write("符合预期界面的请求消息", null, postData);
                        // Stays true until DealResponseData consumes a response, so later data
                        // responses for this navigation also qualify once the month has changed.
                        isRequireData = true;//实现对指定的请求号文件进行监听
                    }
                    else
                    {
                        LogWriter.Write("不符合预期界面的请求消息", null, postData);
                    }
                }
                if (e.Url.IndexOf(monthUrl) == 0)
                {
                    string postData = this.miniBlink.GetPostData(e.PostBody);
                    // Only a month request whose body contains "lastvalue" counts as the wider
                    // date range having been applied. Any other month request clears isHalfYear,
                    // which keeps the month branch in the response handler from firing.
                    if (postData.IndexOf("lastvalue") >= 0)
                    {
                        isMonthChanged = true;
                        isHalfYear = true;
                    }
                    else
                    {
                        isHalfYear = false;
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.Write("处理请求群呗文件出错:" + ex.Message, null, ex.ToString(), true);
            }
        }

        void miniBlink_ResponseBeginCall(object sender, ResponseBeginEventArgs e)
        {
            //判断是否是显示职位的那种,若此请求是真实的模拟请求，则使用网络钩子过滤
            if (e.Url.IndexOf(dataUrl) == 0 || e.Url.IndexOf(monthUrl) == 0)
            {
                e.IsNetHookRequest = true;//不执行网络钩子的该请求的事件，这样做可以防止普通网页打开时不会有网络钩子 
            }
        }

        /// <summary>
        /// Holds the body of the most recent data response. The month branch below processes this
        /// stored body, not the body of the month response itself.
        /// </summary>
        static string strData = string.Empty;
        void miniBlink_ResponseEndCall(object sender, ResponseEndEventArgs e)
        {
            // The first data response after each navigation starts the month switch. isExe blocks
            // repeats until DealResponseData clears it, so the switch is redone for every page and
            // tab load.
            if (e.Url.IndexOf(dataUrl) == 0 && !isExe)
            {
                isExe = true;
                Task.Factory.StartNew(() =>
                {
                    this.ChangeMonth();
                });
            }

            DownloadParam dp = (DownloadParam)this.miniBlink.Tag;
            //当月度发送了改变事件后，需要对月登陆后的第一个xhr进行截获，也就是指定范围的简历查询
            if (e.Url.IndexOf(monthUrl) == 0 && isMonthChanged && isHalfYear && dp.category == 0 && dp.currentPage == 1)
            {
                DealResponseData(strData);
            }
            else if (e.Url.IndexOf(dataUrl) == 0)
            {
                strData = Encoding.UTF8.GetString(e.BufData);
                // Every data response is stored, but it is only processed after a matching request
                // was seen and the month range has changed.
                if (isRequireData)
                {
                    if (isMonthChanged)
                    {
                        DealResponseData(strData);
                    }
                }
            }

        }

        /// <summary>
        /// 处理响应数据
        /// </summary>
        /// <param name="strData"></param>
        private void DealResponseData(string strData)
        {
            LogWriter.Write("找到符合预期界面的简历地址");
            // Unhooks first, so responses that arrive while this page is being saved cannot start
            // a second capture; InitBrowser hooks again for the next page.
            this.miniBlink.ResponseBeginCall -= new EventHandler<ResponseBeginEventArgs>(miniBlink_ResponseBeginCall);
            this.miniBlink.ResponseEndCall -= new EventHandler<ResponseEndEventArgs>(miniBlink_ResponseEndCall);
            this.miniBlink.GetPostBodyCall -= new EventHandler<GetPostBodyEventArgs>(miniBlink_GetPostBodyCall);
            isMonthChanged = false;
            isExe = false;
            isRequireData = false;

            DownloadParam dp = (DownloadParam)this.miniBlink.Tag;
            Action<UserInfo> download = dp.download;
            string pageTurnFlag = dp.pageTurnFlag;

            // cCount receives the number returned by the batch insert, and cMaxPage is only passed
            // through. Neither value is used after the call.
            int cMaxPage = 2, cCount = 0;
            bool hasCombine = false;
            //加入获取简历对象方法，加入到集合，
            GetResumeInfo(strData, dp.ui, ref pageTurnFlag, ref hasCombine, ref cCount, ref cMaxPage);

            if (!string.IsNullOrEmpty(pageTurnFlag))
            {
                if (hasCombine)//若合并成功，则下一次就从最后一页开始
                {
                    int delstatus = 0;
                    int count = crawlerPBLL.GetResumeInfoPCount(pageTurnFlag, delstatus);
                    // After a merge, this jumps ahead by the number of rows already stored under
                    // this run's flag, at 20 per page. For example, 205 rows → 10.25 → 10 → 9.
                    // With 10 rows, 0.5 rounds away from zero to 1, then becomes 0 and is clamped
                    // to 1. Completed adds one before requesting the next page.
                    dp.currentPage = (int)Math.Round(((double)count) / 20, MidpointRounding.AwayFromZero) - 1;
                    if (dp.currentPage <= 0)
                    {
                        dp.currentPage = 1;
                    }
                }
            }

            // The download callback runs on its own task with the account's UserInfo, so this hook
            // returns at once.
            Task.Factory.StartNew(() =>
            {
                download.Invoke(dp.ui);
            });
        }

        /// <summary>
        /// 根据pageHtml获方法
        /// </summary>
        /// <param name="pageHtml"></param>
        /// <param name="ui"></param>
        /// <returns></returns>
        List<ResumeInfoP> GetResumeInfo(string pageHtml, UserInfo ui, ref string pageTurnFlag, ref bool hasCombine, ref int count, ref int maxPage)
        {
            // Returns null when a stop was requested; DealResponseData does not use the returned
            // list.
            if (StrategyP.IsStop) return null;
            List<ResumeInfoP> resumeInfoPList = new List<ResumeInfoP>();

            #region 获取数据
            JObject jObj = GetJson(pageHtml);
            ParamModelZ.pageHtml = pageHtml;
            // The list is read only when the body parsed and has a non-empty "result". Otherwise
            // the list stays empty and only the insert below runs.
            if (jObj != null && jObj.ToString() != "" && jObj["result"] != null && jObj["result"].Count() > 0 && jObj["result"].ToString() != "")
            {
                //获取最大页码数
                if (this.miniBlink.Tag != null)
                {
                    DownloadParam dp1 = (DownloadParam)this.miniBlink.Tag;
                    int listTotalCount = jObj["result"]["totalcount"].AllowNullToInt32();
                    // The page count assumes 20 resumes per page, e.g. a totalcount of 41 gives
                    // maxPage 3. Completed compares currentPage against this value.
                    dp1.maxPage = (int)Math.Ceiling(((double)listTotalCount) / 20);
                }
                var jArray = jObj["result"]["resumelist"];

                if (jArray != null && jArray.ToString() != "")
                {
                    // Each item is parsed inside its own try. A malformed item is logged together
                    // with its JSON and dropped, and the remaining items are still read.
                    for (int i = 0; i < jArray.Count(); i++)
                    {
                        ResumeInfoP resumeInfoP = new ResumeInfoP();
                        try
                        {
                            resumeInfoP.resumeId = jArray[i]["number"].AllowNullToString();
                            resumeInfoP.jobId = jArray[i]["positionid"].AllowNullToString();
                            // Any value other than "男", including a missing one, is stored as 2.
                            resumeInfoP.sex = jArray[i]["sex"].AllowNullToString() == "男" ? 1 : 2;

                            string wyear = jArray[i]["wyear"].AllowNullToString();
                            // "无经验" maps to 0 years; any other text goes through AllowNullToInt32.
                            resumeInfoP.job_year = wyear == "无经验" ? 0 : wyear.AllowNullToInt32();
                            resumeInfoP.age = jArray[i]["age"].AllowNullToInt32();
                            resumeInfoP.city = jArray[i]["city"].AllowNullToString();
                            resumeInfoP.education = jArray[i]["education"].AllowNullToString();
                            resumeInfoP.jobName = jArray[i]["jobname"].AllowNullToString();
                            var workexps = jArray[i]["workexps"];
                            // Only the first work-experience entry is used. For example, retime
                            // "2019.03" with reendtime "2021.06" gives "2019.03-2021.06", and "至今"
                            // is appended without a dash.
                            if (workexps != null && workexps.ToString() != "" && workexps.Count() > 0)
                            {
                                string retime = workexps[0]["retime"].AllowNullToString();
                                string reendtime = workexps[0]["reendtime"].AllowNullToString();
                                if (!string.IsNullOrEmpty(retime) && reendtime == "至今")
                                    resumeInfoP.re_jobtime = retime + "至今";
                                else if (!string.IsNullOrEmpty(retime))
                                    resumeInfoP.re_jobtime = retime + "-" + reendtime;
                                resumeInfoP.re_jobname = workexps[0]["rejobname"].AllowNullToString();
                                resumeInfoP.re_company = workexps[0]["recompanyname"].AllowNullToString();
                            }

                            string stime = jArray[i]["modifydate"].AllowNullToString();
                            if (!string.IsNullOrEmpty(stime))
                            {
                                // When modifydate is missing, the server's current time is used,
                                // and that timestamp also becomes lastModifyDate.
                                resumeInfoP.sendDate = CommonFunc.GetTimeStamp(stime);
                            }
                            else
                            {
                                resumeInfoP.sendDate = CommonFunc.GetTimeStamp(UserToken.ServerTimeNow);
                            }
                            resumeInfoP.name = jArray[i]["name"].AllowNullToString();
                            resumeInfoP.resume_address = jArray[i]["workSummary"].AllowNullToString();
                            resumeInfoP.pageTurnFlag = pageTurnFlag;
                            resumeInfoP.resumeType = 1;//智联类型为1 
                            resumeInfoP.lastModifyDate = resumeInfoP.sendDate;
                            resumeInfoP.uid = ui.uid;
                            resumeInfoP.gid = ui.gid;
                            resumeInfoP.account = ui.account;
                            int nowTimeStamp = CommonFunc.GetTimeStamp(UserToken.ServerTimeNow);
                            resumeInfoP.create_date = nowTimeStamp;
                            resumeInfoP.modify_date = nowTimeStamp;

                            //根据简历ID和简历来源获取简历上传记录对象，如果为空则说明为上传过
                            UploadFileInfoBLL uploadBLL = new UploadFileInfoBLL();
                            // A resume already recorded as uploaded for this user, team and
                            // account is marked with status 5 before being saved.
                            bool isupload = uploadBLL.IsUploaded(ui.uid, UserToken.TeamId, resumeInfoP.resumeId, resumeInfoP.account, 11, 0);
                            if (isupload)
                            {
                                resumeInfoP.status = 5;//表已经上传，在解析过程中进行判定，如果为此值则转入简历解析执行ResumeAnalyze的UpdateSourceStatus;
                            }

                        }
                        catch (Exception ex)
                        {
                            resumeInfoP = null;
                            LogWriter.Write("遍历返回简历列表的数据集合出错:" + ex.Message, null, ex.ToString() + Environment.NewLine + jArray[i].ToString(), true);
                        }
                        if (resumeInfoP != null)
                        {
                            resumeInfoPList.Add(resumeInfoP);
                        }
                    }
                }
            }

            #endregion

            //合并请求当前页的最后一条是否已在数据库中存在，若存在则合并当前请求页，不需要对数据全部进行爬取
            if (resumeInfoPList.Count > 0)
            {
                //1.获取数据库中存的最后一条简历的详情
                ResumeInfoP subResumeInfoP = resumeInfoPList[resumeInfoPList.Count - 1];
                // Looks up the last resume of this page among stored rows by resumeId.
                ResumeInfoP resumeInfoP = crawlerPBLL.GetSingleResumeInfoP(ui, subResumeInfoP.resumeId, 1);

                //若数据库中存有该简历，则判断两条简历的pageTurnFlag是否相同
                //若不相同则修改数据库中简历所有pageTurnFlag等于resumeInfoP参数的,判断条件为resumeId相同
                if (resumeInfoP != null && subResumeInfoP.pageTurnFlag != resumeInfoP.pageTurnFlag)
                {
                    //2.修改数据库中表中
                    crawlerPBLL.UpdateResumeInfoP(resumeInfoP.pageTurnFlag, subResumeInfoP.pageTurnFlag);
                    // When the last resume is already stored under another run's flag, every row
                    // carrying that old flag is relabelled to this run's flag. hasCombine then
                    // makes DealResponseData skip ahead to the pages already covered.
                    hasCombine = true;
                }
            }

            //3.批量插入数据
            count = crawlerPBLL.AddResumeInfoP(resumeInfoPList, ui);


            return resumeInfoPList;
        }

        /// <summary>
        /// Returns null instead of throwing when the text is not a JSON object; des only labels the
        /// log entry.
        /// </summary>
        private JObject GetJson(string html, string des = "")
        {
            JObject jObj = null;
            try
            {
                jObj = JObject.Parse(html);
            }
            catch (Exception ex)
            {
                LogWriter.Write("获取返回的简历处理前对象出错:" + ex.Message, null, des + ";" + html, true);
            }
            return jObj;
        }

        /// <summary>
        /// 处理页码
        /// </summary>
        /// <param name="downloaded"></param>
        public void Completed(DownloadedResume_HR_New downloaded)
        {
            try
            {
                if (this.miniBlink != null)
                {

                    DownloadParam dp = (DownloadParam)this.miniBlink.Tag;
                    // Advancing is allowed only while dp.page is below pageCount; otherwise the
                    // round ends at once.
                    if (dp.page < dp.pageCount)//判断是否已满了设定的页数
                    {
                        // The page is incremented before any checks, so the maxPage comparison
                        // tests the page that would be requested next.
                        dp.currentPage = dp.currentPage + 1;
                        // Only whether this list is empty is used, to decide whether another
                        // download pass is needed.
                        List<ResumeInfoP> list = crawlerPBLL.GetResumeInfoP(1, dp.ui, 20);
                        // Each next page is a fresh navigation to listUrl. InitBrowser hooks
                        // again, and the month switch and page typing repeat for that page.
                        if (dp.currentPage <= dp.maxPage)
                        {
                            LogWriter.Write("请求下一页。");
                            Task.Factory.StartNew(() =>
                            {
                                InitBrowser(this.listUrl, dp);
                            });
                        }
                        else if (list != null && list.Count > 0)
                        {
                            LogWriter.Write("需要继续处理一轮特殊请求。");
                            dp.download.Invoke(dp.ui);
                        }
                        else
                        {
                            LogWriter.Write("第一轮请求完成");
                            dp.currentPage = 1;
                            int category = dp.category;

                            // Categories advance in the order 0 → 1 → 3 → 2 → 4. Each new category
                            // restarts at page 1, and ChangetoThrMonth then raises ChangeTab for
                            // it.
                            switch (category)
                            {
                                case 0://应聘类型
                                    dp.category = 1;
                                    break;
                                case 1://TA看过
                                    dp.category = 3;
                                    break;
                                case 3://TA关注
                                    dp.category = 2;
                                    break;
                                case 2://还可看有标记
                                    dp.category = 4;
                                    break;
                                case 4:
                                    if (isFirstStart)
                                    {
                                        LogWriter.Write("请求下一轮。");
                                        isFirstStart = false;
                                        Task.Factory.StartNew(() =>
                                        {
                                        });
                                    }
                                    break;
                                default:
                                    break;
                            }
                            // Finishing category 4 ends the round; any other category reloads the
                            // list for the next category.
                            if (category == 4)
                            {
                                if (this.CurrentRoundCompleted != null)
                                {
                                    this.CurrentRoundCompleted();
                                }
                            }
                            else
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    InitBrowser(this.listUrl, dp);
                                });
                            }
                        }
                    }
                    else
                    {
                        // Reaching the pageCount limit ends the round without moving to another
                        // category.
                        if (this.CurrentRoundCompleted != null)
                        {
                            this.CurrentRoundCompleted();
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                LogWriter.Write("智联招聘简历下载模块完成下载方法错误:", null, ex.ToString(), true);
            }
        }

        /// <summary>
        /// 获取最新的页面设置
        /// </summary>
        public void GetPageSetting()
        {
            // Fetches the named settings entries for this page type. Each JsContent is
            // Base64-decoded and stored by its Name.
            string html = ServerAPI.GetAllJs("resume_HR_New");
            JObject jObj = GetJson(html, "获取最新的页面设置");
            // The response must report a true "status" and a non-empty "result" array; otherwise
            // every URL and script keeps its previous value.
            if (jObj != null && jObj["status"].Value<bool>() && jObj["result"] != null && jObj["result"].Count() > 0 && jObj["result"].ToString() != "")
            {
                var jArray = jObj["result"];
                if (jArray != null && jArray.ToString() != "")
                {
                    for (int i = 0; i < jArray.Count(); i++)
                    {
                        string js = jArray[i]["JsContent"].AllowNullToString();
                        js = CommonFunc.FromBase64String(js);
                        // An entry that decodes to empty, or has a name not listed below, leaves
                        // the matching field unchanged.
                        if (!string.IsNullOrEmpty(js))
                        {
                            switch (jArray[i]["Name"].AllowNullToString())
                            {
                                case "listUrl":
                                    this.listUrl = js;
                                    break;
                                case "dataUrl":
                                    this.dataUrl = js;
                                    break;
                                case "monthUrl":
                                    this.monthUrl = js;
                                    break;
                                case "changeMonthJs":
                                    this.changeMonthJs = js;
                                    break;
                                case "changePageJs":
                                    this.changePageJs = js;
                                    break;
                                case "clickBlankJs":
                                    this.clickBlankJs = js;
                                    break;
                                case "changeTab1Js":
                                    this.changeTab1Js = js;
                                    break;
                                case "changeTab3Js":
                                    this.changeTab3Js = js;
                                    break;
                                case "changeTab2Js":
                                    this.changeTab2Js = js;
                                    break;
                                case "changeTab4Js":
                                    this.changeTab4Js = js;
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }
            }
        }
    }
}
