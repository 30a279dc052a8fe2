using System;
using System.Text;
using System.Collections.Generic;

using BraneTor.UserData;

namespace BraneTor {
    /// <summary>
    /// userinfo类最完善版本
    /// </summary>
    public class UserInfo {
        public int app_user_is_internal { get; private set; }
        public int app_user_flag { get; private set; }

        public string nickName { get; private set; }
        public string mUrl { get; private set; }
        public string unionID { get; private set; }

        public string phoneNum { get; set; }
        public string password { get; set; }
        public string deviceID { get; private set; }
        public string points { get; set; }
        public string realName { get; private set; }
        public string sexStr { get; private set; }
        public string gradeInfoStr { get; private set; }
        public string schoolName { get; private set; }
        public string schoolInviteCode { get; private set; }
        public string deviceName { get; private set; }
        public string token { get; private set; }
        /// <summary>
        /// appUserID
        /// </summary>
        public string appUserID {
            get {
                return UserStaticData.userId;
            }
        }
        public bool isPaid {
            get { return UserStaticData.isPaid; }
        }
        public bool isBindPepOrder {
            get { return UserStaticData.isBindPepOrder; }
        }
        public bool isUsingPEPBook { get; private set; }

        public bool GetIsBindBook(string sBookId)
        {
            bool bHas = false;
            for (int i = 0; i < bindInfoList.Count; i++)
            {
                if(bindInfoList[i].ac_BookCode==sBookId)
                {
                    bHas = true;
                    break;
                }
            }

            return bHas;
        }

        public bool hasBinding { get; private set; }

        public void SetBindBookState(string sBind)
        {
            hasBinding = sBind.Equals("1");
        }

        public string GetBindBookName()
        {
            StringBuilder sb = new StringBuilder();
            int iCount = bindInfoList.Count;
            if (iCount > 3)
            {
                sb.Append(BookInfoHelper.GetBookBuidName(bindInfoList[0].ac_BookCode)+",");
                sb.Append(BookInfoHelper.GetBookBuidName(bindInfoList[1].ac_BookCode) + ",");
                sb.Append(BookInfoHelper.GetBookBuidName(bindInfoList[2].ac_BookCode) + "...");
            }
            else
            {
                for (int i = 0; i < iCount; i++)
                {
                    sb.Append(BookInfoHelper.GetBookBuidName(bindInfoList[i].ac_BookCode));
                    if (i != (iCount - 1))
                        sb.Append(",");
                }
            }

            return sb.ToString();
        }

        public List<BindInfo> bindInfoList = new List<BindInfo>();

        public string vipEndTime { get; private set; }
        public string vipStartTime { get; private set; }
        public void SetVipInfo(string sStartTime, string sEndTime)
        {
            vipEndTime = sEndTime;
            vipStartTime = sStartTime;
        }
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="sHeadUrl"></param>
        /// <param name="sUnionID"></param>
        /// <param name="s_PhoneNum"></param>
        /// <param name="s_Password"></param>
        /// <param name="s_appUserId"></param>
        /// <param name="oBindInfo"></param>
        public UserInfo(string userName, string sHeadUrl, string sUnionID, string s_PhoneNum="", string s_Password="", string s_appUserId="",List<BindInfo> oBindInfo=null)
        {
            if(string.IsNullOrEmpty(userName)&&!string.IsNullOrEmpty(s_PhoneNum))
            {
                nickName = "园丁"+s_PhoneNum.Substring(s_PhoneNum.Length - 4);
            }
            else
            {
                nickName = userName;
            }
            mUrl = sHeadUrl;
            unionID = sUnionID;
            deviceID = ApplicationInfo.deviceUniqueIdentifier;
#if WINDOWS_PHONE8
            deviceName = "WP" + ApplicationInfo.deviceName+"-Pad";
#else
            string s = ApplicationInfo.deviceName + "-PC";
            deviceName = s;
#endif
            password = s_Password;
            phoneNum = s_PhoneNum;

            SetUserID(s_appUserId);
            if (null != oBindInfo)
                bindInfoList = oBindInfo;
            if(gradeInfoStr==null)
            {
                gradeInfoStr = "";
                schoolName = "";
                schoolInviteCode = "";
            }
        }

        public void ChangeUserBaseInfo(string sNickName, string sRealName, string sSex, string sGrade, string sShoolName,string sSchInvitCode)
        {
            if (!string.IsNullOrEmpty(sNickName))
                nickName = sNickName;
            if (!string.IsNullOrEmpty(sRealName))
                realName = sRealName;
            else
            {
                realName = "";
            }
            if (!string.IsNullOrEmpty(sSex))
                sexStr = sSex;
            else
            {
                sexStr = "女";
            }
            if (!string.IsNullOrEmpty(sGrade))
                gradeInfoStr = sGrade;
            if (!string.IsNullOrEmpty(sShoolName))
                schoolName = sShoolName;
            if (!string.IsNullOrEmpty(sSchInvitCode))
                schoolInviteCode = sSchInvitCode;
        }


        /// <summary>
        /// 设置用户身份
        /// </summary>
        /// <param name="sflag"></param>
        /// <param name="sApp_user_is_internal"></param>
        public void SetAppUserType(string sflag, string sApp_user_is_internal)
        {
            if (!string.IsNullOrEmpty(sflag))
                app_user_flag = int.Parse(sflag);
            if (!string.IsNullOrEmpty(sApp_user_is_internal))
                app_user_is_internal = int.Parse(sApp_user_is_internal);
        }

        /// <summary>
        /// 获取最近的绑定结束时间
        /// </summary>
        /// <returns></returns>
        public string GetBindEarlyBindTime()
        {
            string sRes = "";
            DateTime oDateTime, oMaxTime;
            oMaxTime = DateTime.MaxValue;
            for (int i = 0; i < bindInfoList.Count; i++)
            {
                if (GetDateTime(bindInfoList[i].ac_endTime, out oDateTime))
                {
                    if (oDateTime < oMaxTime)
                    {
                        oMaxTime = oDateTime;
                        sRes = oMaxTime.ToString();
                    }
                }
            }
            return sRes;
        }
        /// <summary>
        /// 判断书籍是否被绑定
        /// </summary>
        /// <param name="sBookId"></param>
        /// <returns></returns>
        public bool BookIsBinded(string sBookId)
        {
            bool bHas = false;
            for (int i = 0; i < bindInfoList.Count; i++)
            {
                if (bindInfoList[i].ac_BookCode.Equals(sBookId))
                {
                    bHas = true;
                    break;
                }
            }

            return bHas;
        }

        public void SetPEPValue(bool bIsShowPEP)
        {
            isUsingPEPBook = bIsShowPEP;
        }

        /// <summary>
        /// 获取绑定时间
        /// </summary>
        /// <param name="sTime"></param>
        /// <param name="oDateTime"></param>
        /// <returns></returns>
        private bool GetDateTime(string sTime, out DateTime oDateTime)
        {
            bool bSucess = true;
            oDateTime = new DateTime();
            try
            {
                oDateTime = Convert.ToDateTime(sTime);
            }
            catch
            {
                bSucess = false;
            }
            return bSucess;
        }

        private void SetUserID(string sID)
        {
            if (!string.IsNullOrEmpty(sID))
                UserStaticData.userId = sID;
        }
    }

    public class BindInfo
    {
        public string ac_BookCode { get; private set; }
        public string ac_endTime { get; private set; }

        public BindInfo(string sAc_book_code, string sAc_endTime)
        {
            ac_BookCode = sAc_book_code;
            ac_endTime = sAc_endTime;
        }
    }
}
