/*
 * Collects per-courseware usage statistics (page visits, opens and seconds of use) into one
 * UserBehaviourData held by a lazily created singleton. It saves that record as JSON in a file
 * under persistentDataPath and hands it to UserBehaviourToServer for upload. DealLocalData uploads
 * whatever QuitSave last wrote, and InitNewData starts a fresh record that EnterCourseware,
 * EnterPage and LeaveCourseware then fill. Entries are kept one per courseware realID and merged
 * on each visit. Once the list holds two or more entries, every update uploads the whole record,
 * and Clear empties the list and the file after the server confirms.
 */
using System;
using System.Collections.Generic;

namespace BraneTor
{

    public class UserBehaviourDataCtr
    {

        private static UserBehaviourDataCtr s_Instence;
        /// <summary>
        /// A default DateTime means not set. GetintervalTime returns 0 while either timestamp is
        /// still default.
        /// </summary>
        private DateTime m_LeaveCTime = new DateTime();//离开
        private DateTime m_EnterCTime = new DateTime();//进入
        private string m_Path;
        /// <summary>
        /// The bean of the courseware entered last. LeaveCourseware compares its realID with the
        /// one being left.
        /// </summary>
        private CoursewareBean m_CoursewareBean;
        /// <summary>
        /// Counts pages entered since the last SetCoursewarePageData. EnterPage adds it and zeroes
        /// it on each call, so it is normally 0 or 1.
        /// </summary>
        private int m_CoursewarePageTime = 0;
        /// <summary>
        /// Counts opens since the last ResetData. It is added to playTimes when the courseware is
        /// left.
        /// </summary>
        private int m_CoursewarePlayTimes = 0;

        //最大缓存数据数量
        private int m_MaxNum = 2;
        public UserBehaviourToServer userBehaviourToServer { get; private set; }
        public UserBehaviourData userBehaviourData { get; private set; }

        public static UserBehaviourDataCtr Instence
        {
            get
            {
                if (s_Instence == null)
                {
                    s_Instence = new UserBehaviourDataCtr();
                }

                return s_Instence;
            }
        }

        private UserBehaviourDataCtr()
        {
            userBehaviourToServer = new UserBehaviourToServer();
            // This cache file path is shared by DealLocalData, QuitSave and Clear.
            m_Path = EnvironmentPath.persistentDataPath + "/DIYAnalytics/CoursewareUserD.m";
        }

        /// <summary>
        /// 启动检测数据，并且发送，每次开启都进行
        /// </summary>
        public void DealLocalData()
        {
            // A null or empty read leaves userBehaviourData unchanged and sends nothing.
            string sData = FileHelper.ReadText(m_Path);
            if (!string.IsNullOrEmpty(sData))
            {
                // Overwrites userBehaviourData with the saved record. A later InitNewData replaces
                // it again.
                userBehaviourData = Newtonsoft.Json.JsonConvert.DeserializeObject<UserBehaviourData>(sData, new Newtonsoft.Json.JsonSerializerSettings
                {
                    NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore
                });

                //发送给服务器
                if (userBehaviourData != null && userBehaviourData.sessionDataList != null)
                {
                    // If the upload fails, the file stays for the next start, because only a
                    // confirming reply leads to Clear.
                    userBehaviourToServer.SendUserData(userBehaviourData);
                }
            }
        }

        /// <summary>
        /// 每次启动的数据初始化
        /// </summary>
        public void InitNewData()
        {
            // Must run before EnterPage or LeaveCourseware, which index into sessionDataList.
            userBehaviourData = new UserBehaviourData();
            userBehaviourData.sessionDataList = new List<SessionCourseData>();
            // Device and user ids come from UserMsgToServer, so its userInfo must already be
            // loaded.
            UserInfo oUserInfo = UserMsgToServer.Instance.userInfo;
            // pressId is "1" when isTorravioPublisher is true, else "2". clientId and versionId are
            // always "2".
            userBehaviourData.pressId = ChangeToServerUrl.isTorravioPublisher ? "1" : "2";
            userBehaviourData.clientId = "2";
            userBehaviourData.deviceId = oUserInfo.deviceID;
            userBehaviourData.userId = oUserInfo.appUserID;
            userBehaviourData.versionId = "2";
        }

        public void EnterPage(CoursewareBean oCursewareBean)
        {
            // Counts one page, then SetCoursewarePageData adds it and zeroes the counter. Each
            // call therefore adds exactly 1 to the entry's pageClickTimes.
            m_CoursewarePageTime++;
            SetCoursewarePageData(oCursewareBean);
        }

        /// <summary>
        /// 进入课件
        /// </summary>
        /// <param name="oCoursewareBean"></param>
        public void EnterCourseware(CoursewareBean oCoursewareBean)
        {   
            // Overwrites any previous bean. If a second courseware is entered before the first is
            // left, a later leave of the first no longer matches.
            m_CoursewareBean = oCoursewareBean;

            //记录进入时间
            m_EnterCTime = DateTime.Now;
            //课件play
            m_CoursewarePlayTimes++;
        }

        /// <summary>
        /// 离开课件，统计本次的数据，开始发送
        /// </summary>
        /// <param name="oCoursewareBean"></param>
        public void LeaveCourseware(CoursewareBean oCoursewareBean)
        {
            // Only a leave that matches the last entered realID is counted. On a mismatch the
            // event is logged, and the pending times and counters stay for the next matching
            // leave.
            if (oCoursewareBean.realID == m_CoursewareBean.realID)
            {
                //记录离开时间
                m_LeaveCTime = DateTime.Now;                
                // The leave time is recorded just before this call, so GetintervalTime sees both
                // timestamps.
                PrepareData(oCoursewareBean);
            }
            else
            {
                LogHelper.Log("错误数据不处理");
            }
        }

        /// <summary>
        /// 清除缓存
        /// </summary>
        public void Clear()
        {   
            // Takes the same lock as QuitSave, so a save never interleaves with this reset.
            lock (this)
            {
                //解决不连续的清除本地文件bug
                userBehaviourData.sessionDataList.Clear();
                userBehaviourData.sessionDataList = new List<SessionCourseData>();
            }           

            // The file is deleted outside the lock, after the in-memory list is already empty.
            FileHelper.DeleteFile(m_Path); 
        }

        /// <summary>
        /// 退出时，保存数据
        /// </summary>
        public void QuitSave()
        {
            lock (this)
            {
                string sData = Newtonsoft.Json.JsonConvert.SerializeObject(userBehaviourData, new Newtonsoft.Json.JsonSerializerSettings
                {
                    StringEscapeHandling = Newtonsoft.Json.StringEscapeHandling.EscapeNonAscii
                });

                if (!string.IsNullOrEmpty(sData))
                {
                    FileHelper.WriteText(m_Path, sData);
                }
            }
            
        }

        /// <summary>
        /// 设置页面进入数据
        /// </summary>
        /// <param name="oCoursewareBean"></param>
        private void SetCoursewarePageData(CoursewareBean oCoursewareBean)
        {
            // Finds or creates the entry for this courseware, then refreshes its descriptive
            // fields from the bean.
            SessionCourseData oSessionCourseData = GetSessionCourseData(oCoursewareBean.realID);
            oSessionCourseData.book = oCoursewareBean.thisBookID;
            oSessionCourseData.chapter = oCoursewareBean.getCapterNum;
            oSessionCourseData.courseCode = oCoursewareBean.realID;
            oSessionCourseData.courseTitle = oCoursewareBean.name;
            // Adds the page counter set by EnterPage. The counter is zeroed only after CheckSend.
            oSessionCourseData.pageClickTimes += this.m_CoursewarePageTime;
            // Takes only the date part of now and formats it with the current culture's
            // DateTime.ToString, so the time shows as midnight. Every update overwrites the
            // entry's date.
            oSessionCourseData.date = DateTime.Now.Date.ToString();

            // A page visit alone can trigger an upload once two or more entries exist.
            CheckSend();

            m_CoursewarePageTime = 0;
        }

        /// <summary>
        /// 数据重置
        /// </summary>
        private void ResetData()
        {
            // Resetting the enter time makes GetintervalTime return 0 until EnterCourseware runs
            // again, so a repeated leave adds no time.
            m_LeaveCTime = new DateTime();
            m_EnterCTime = new DateTime();
            m_CoursewarePageTime = 0;
            m_CoursewarePlayTimes = 0;
        }

        /// <summary>
        /// 获取使用时间
        /// </summary>
        /// <returns></returns>
        private int GetintervalTime()
        {
            int nTotalSecond = 0;
            // Example: enter at 10:00:00 and leave at 10:02:30 gives 150. The int cast truncates
            // fractions, so 150.9 seconds becomes 150.
            if (m_EnterCTime != new DateTime())
            {
                if (m_LeaveCTime != new DateTime())
                {
                    nTotalSecond = (int)(m_LeaveCTime - m_EnterCTime).TotalSeconds;
                }
            }          

            return nTotalSecond;
        }


        /// <summary>
        /// Folds the counters and elapsed time of one enter/leave cycle into the courseware's
        /// entry, then clears them.
        /// </summary>
        private void PrepareData(CoursewareBean oCoursewareBean)
        {
            //查找当前课件的相关数据进行添加
            SessionCourseData oSessionCourseData = GetSessionCourseData(oCoursewareBean.realID);
            oSessionCourseData.book = oCoursewareBean.thisBookID;
            oSessionCourseData.chapter = oCoursewareBean.getCapterNum;
            oSessionCourseData.courseCode = oCoursewareBean.realID;
            oSessionCourseData.courseTitle = oCoursewareBean.name;
            oSessionCourseData.pageClickTimes += this.m_CoursewarePageTime;
            // Adds the opens counted since the last reset, normally 1 per enter/leave pair.
            oSessionCourseData.playTimes += this.m_CoursewarePlayTimes;
            int nCumulativeUsageTimeS = oSessionCourseData.cumulativeUsageTime;
            // Example: an entry already at 300 seconds plus a 150-second visit becomes 450.
            oSessionCourseData.cumulativeUsageTime  = nCumulativeUsageTimeS+ GetintervalTime();
            //使用记录的日期
            oSessionCourseData.date = DateTime.Now.Date.ToString();

            //数据重置
            ResetData();
            //离开课件时，检测是否满足发送条件
            CheckSend();
        }

        /// <summary>
        /// 检测发送
        /// </summary>
        private void CheckSend()
        {
            // m_MaxNum is 2. The first courseware's entry alone sends nothing, and the second
            // distinct one triggers a send. Every later update sends the whole list again until a
            // confirmed upload calls Clear.
            if (userBehaviourData.sessionDataList.Count >= m_MaxNum)
            {
                userBehaviourToServer.SendUserData(userBehaviourData);
            }
        }

        private SessionCourseData GetSessionCourseData(string sRealID)
        {
            // A fresh entry has a null courseCode, which marks it as new below.
            SessionCourseData oSCD = new SessionCourseData();
            //查找当前课件的相关数据进行添加
            for (int i = 0; i < userBehaviourData.sessionDataList.Count; i++)
            {
                if (userBehaviourData.sessionDataList[i].courseCode == sRealID)
                {
                    oSCD = userBehaviourData.sessionDataList[i];
                    break;
                }
            }
            //如果是新数据则添加到list里
            if (string.IsNullOrEmpty(oSCD.courseCode))
            {
                // The new entry is added before the caller fills courseCode. Since the caller sets
                // it right after, the next lookup for this realID finds it.
                userBehaviourData.sessionDataList.Add(oSCD);
            }
            return oSCD;
        }
    } //UserBehaviourDataCtr

    /// <summary>
    /// 用户行为数据类型
    /// </summary>
    [Serializable]
    public class UserBehaviourData
    {
        /// <summary>
        /// userId and deviceId are filled from UserMsgToServer's userInfo by InitNewData.
        /// </summary>
        public string userId { get; set; }

        public string deviceId { get; set; }

        public string clientId { get; set; }

        public string pressId { get; set; }

        public string versionId { get; set; }

        /// <summary>
        /// Holds one entry per courseware realID, built by GetSessionCourseData.
        /// </summary>
        public List<SessionCourseData> sessionDataList { get; set; }
    } //UserBehaviourData

    /// <summary>
    /// 课程数据
    /// </summary>
    [Serializable]
    public class SessionCourseData
    {
        /// <summary>
        /// 教材ID
        /// </summary>
        public string book { get; set; }

        /// <summary>
        /// 文选ID
        /// </summary>
        public string chapter { get; set; }

        /// <summary>
        /// 课程code，为未来扩展预留
        /// </summary>
        public string courseCode { get; set; }

        /// <summary>
        /// 课程名称
        /// </summary>
        public string courseTitle { get; set; }

        /// <summary>
        /// 访问课程页数，用以标记许可情况下的页面整体点击行为
        /// </summary>
        public int pageClickTimes { get; set; }

        /// <summary>
        /// 打开课件次数，用以标记定制课程的再利用覆盖值
        /// </summary>
        public int playTimes { get; set; }

        /// <summary>
        /// 累计使用时常，与教材选择数据需在相同非空锚点情况下产生
        /// </summary>
        public int cumulativeUsageTime { get; set; }

        /// <summary>
        /// Holds DateTime.Now.Date.ToString() and is sent as using_date.
        /// </summary>
        public string date { get; set; }
    } //SessionCourseData

}//名字空间
