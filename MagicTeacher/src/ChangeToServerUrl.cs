/// <summary>
/// Holds the client's server addresses and endpoint builders. Most endpoints are the base address
/// last passed to SetServerUrl plus a fixed path, built afresh on each call through GetServerUrl,
/// so SetServerUrl must run before they are used. Other endpoints are fixed addresses, or depend on
/// the publisher type, the test-server flag or the test-version flag. The PublisherType getter
/// returns TORRAVIO and isTorravioPublisher returns true; these decide the application name, the AR
/// card download and the publisher version object. In GetConstNewUrl, the MAGICTEACHER_SERVER
/// environment variable overrides the address returned.
/// </summary>
public class ChangeToServerUrl
{
    public static readonly string constUrl = "http://staging.coursehub.example/api/getApiOrg";
    //1934新增了一个服务器地址，用来发送 Rvb E_book2006 双击ID、查询 这三个URL地址
    readonly static string ConstNewUrl = "http://staging.coursehub.example/api/getApiOrgNew";
    /// <summary>
    /// Fixed at false with no setter, so the test-server branches in GetConstNewUrl and
    /// GetUrlForWeChatInfo are not taken.
    /// </summary>
    private static bool s_IsForTestServer = false;
    /// <summary>
    /// Starts true and changes only through SetIsTestVerson; GetUrlForPPT uses it to choose which
    /// book config path to return.
    /// </summary>
    private static bool s_IsTestVerson = true;
    /// <summary>
    /// Created lazily by getPublisherVersion and then reused.
    /// </summary>
    private static Publisher.BasePublisherVersion s_BasePublisherVersion = null;

    /// <summary>
    /// Holds the last GetServerUrl result; each call overwrites it from s_Url.
    /// </summary>
    private static string s_ServerUrl;
    /// <summary>
    /// Base server address, null until SetServerUrl runs; in that case the builders return only
    /// their path, because concatenating null in C# contributes nothing.
    /// </summary>
    private static string s_Url;
    /// <summary>
    /// Optional address for GetUrlForUploadTexData; while it is null or empty, the built-in address
    /// is used instead.
    /// </summary>
    private static string s_UrlForUploadTexData;

    public static readonly string AldaDexLoginURL = "https://www.partnerstore.example/partner-web-front/thirdLogin";
    public static readonly string AldaDexLoginHeadURL = "https://www.partnerstore.example";

    public static bool isTestVerson
    {
        get { return s_IsTestVerson; }
    }

    public static bool isForTestServer
    {
        get { return s_IsForTestServer; }
    }

    //所有出版社统一登陆，增加一个PublisherType出版社变量
    public static PublisherTypeEnum PublisherType
    {
        get
        {
            // Always TORRAVIO, so the other cases in GetApplicationName and GerUrlForARCard are
            // not reached.
            PublisherTypeEnum type = PublisherTypeEnum.TORRAVIO;
            type = PublisherTypeEnum.TORRAVIO;
            return type;
        }
    }

    /// <summary>
    /// Maps the publisher type to an application name string; with the current getter, the TORRAVIO
    /// entry is the one returned.
    /// </summary>
    public static string GetApplicationName()
    {
        string applicationName = "";
        switch (PublisherType)
        {
            case PublisherTypeEnum.TORRAVIO:
                applicationName = "MagicTeacher";
                break;
            case PublisherTypeEnum.PEP:
                applicationName = "MagicTeacherPEP";
                break;
            case PublisherTypeEnum.AldaDexTORRAVIO:
                applicationName = "MagicTeacherCED";
                break;
            case PublisherTypeEnum.AldaDexPEP:
                applicationName = "MagicTeacherPEPCE";
                break;
        }
        // A publisher type that has no case yields an empty name.
        return applicationName;
    }


    public static bool isTorravioPublisher
    {
        get
        {
            // Always true, so getPublisherVersion creates the TorravioPublisherMsg variant.
            bool bisTorravioPublisher = true;
            bisTorravioPublisher = true;

            return bisTorravioPublisher;
        }
    }


    public static Publisher.BasePublisherVersion getPublisherVersion
    {
        get
        {
            // Built on the first read only; later reads return the same object.
            if (s_BasePublisherVersion == null)
            {
                if (isTorravioPublisher)
                    s_BasePublisherVersion = new Publisher.TorravioPublisherMsg();
                else
                    s_BasePublisherVersion = new Publisher.PepPublisherMsg();
            }
            return s_BasePublisherVersion;
        }
    }

    public static void SetServerUrl(string sUrl)
    {
        // Every endpoint built from GetServerUrl uses this value from the next call on, because no
        // builder caches a full URL.
        s_Url = sUrl;
        LogHelper.Log("SetServerUrl");
    }

    public static void SetIsTestVerson()
    {
        // Reads UserMsgToServer's current user, so it must be called after the user info is
        // available; the flag is true only when app_user_flag equals 2.
        s_IsTestVerson = BraneTor.UserMsgToServer.Instance.userInfo.app_user_flag == 2;
    }

    public static string GetConstNewUrl()
    {
        // 设置 MAGICTEACHER_SERVER 时向它请求服务器地址（例如本机测试服务器）
        string sSettingUrl = System.Environment.GetEnvironmentVariable("MAGICTEACHER_SERVER");
        // A non-empty environment value takes priority over both built-in addresses; an unset or
        // empty variable falls through to them.
        if (!string.IsNullOrEmpty(sSettingUrl))
            return sSettingUrl;
        if (s_IsForTestServer)
        {
            return "http://staging.coursehub.example:86/api/getApiOrgNew";
        }
        else
            return ConstNewUrl;
    }

    public static string GetServerUrl()
    {
        // Both branches take s_Url, so the base address is the same whatever the flag.
        if (s_IsForTestServer)
        {
            s_ServerUrl = s_Url;
        }
        else
            s_ServerUrl = s_Url;

        return s_ServerUrl;
    }

    public static string GetUrlForPPT()
    {
        string sUrl = GetServerUrl();
        // Test versions request the test book config; e.g. a base of B gives B/getPcBookConfigTest
        // when s_IsTestVerson is true and B/getPcBookConfig otherwise.
        if (s_IsTestVerson)
        {
            sUrl += "/getPcBookConfigTest";
        }
        else
        {
            sUrl += "/getPcBookConfig";
        }
        return sUrl;
    }

    public static string GetUrlForUser()
    {
        return GetServerUrl() + "/appUser/";
    }

    public static string GetNewUrl()
    {
        // ClientToServer.url reads this, and the trailing slash lets callers append an endpoint
        // name such as getDeviceList directly.
        return GetServerUrl() + "/api/";
    }

    public static string GetNewUrlForUser()
    {
        return GetServerUrl() + "/api/";
    }

    public static string GetUrlForWeb()
    {
        // CoursewareDetailsToServer posts its coursePagePc form field to this address.
        return GetServerUrl() + "/home/coursePagePc";
    }

    public static string GetUrlForUpdata()
    {
        // Ends with the query key, so the caller appends the version string directly.
        return GetServerUrl() + "/pcUpdate?appversion=";
    }

    public static string GetUrlForUpdateAfterLogin()
    {
        // A format string with two placeholders, the version then the user id, to be filled by
        // string.Format.
        return
            GetServerUrl() + "/pcUpdateAfterLogin?appversion={0}&userId={1}"; //formate： http://www.baidu.com/pcUpdateAfterLogin?appversion=2.1.1&userId=706
    }

    public static string GetUrlForBindSchool()
    {
        return GetServerUrl() + "/api/bindApiPc";
    }

    public static string GetUrlForWeChatLogon()
    {
        return GetServerUrl() + "/api/richScan?uuid=";
    }

    public static string GetUrlForWeChatInfo()
    {
        string sUrl = GetServerUrl() + "/api/scanLogin?uuid=";
        // On the test server the login path replaces the scan-login path instead of extending it.
        if (isForTestServer)
        {
            sUrl = GetServerUrl() + "/api/loginInByWechatPc";
        }
        return sUrl;
    }

    public static string GetUrlForQRCode()
    {
        return GetServerUrl() + "/home/share?courseCode=";
    }

    public static string GetUrlForCombinedWareSharePage()
    {
        // Format string: {0} is the user id and {1} is the combination id.
        return GetServerUrl() + "/home/combinationPage?userId={0}&combinationId={1}&from=singlemessage&isappinstalled=0";
    }

    public static string GetUrlForRewardPointsIntroductionPage()
    {
        return GetServerUrl() + "/home/userPoints/introduction?userId={0}";
    }

    public static string GetUrlForEvaluateTest()
    {
        return GetServerUrl() + "/test";
    }

    public static string GetUrlForEvaluate()
    {
        return GetServerUrl() + "/api/userFeedBugs";
    }

    public static string GetUrlForGetFavorite()
    {
        return GetServerUrl() + "/api/getPcFavorite";
    }

    public static string GetUrlForGetHistory()
    {
        return GetServerUrl() + "/api/getPcHistory";
    }

    public static string GetUrlForAddFavorite()
    {
        return GetServerUrl() + "/api/addPcFavorite";
    }

    public static string GetUrlForAddHistory()
    {
        return GetServerUrl() + "/api/addPcHistory";
    }

    public static string GetUrlForUpUserBaseInfo()
    {
        return GetServerUrl() + "/appUser/addAppUserInfo";
    }



    public static string GetUrlForSearch()
    {

        return GetServerUrl() + "/home/search";
    }

    /// <summary>
    /// 新增的获取楷体窗口传过来的数据 发送的地址
    /// </summary>
    /// <returns></returns>
    public static string GetUrlForUploadTexData()
    {
        // The built-in address is returned until SetUrlForUploadTexData stores a non-empty value.
        if (string.IsNullOrEmpty(s_UrlForUploadTexData))
        {
            string url = "http://203.0.113.10:8890/uploadImg/";
            return url;
        }
        else
            return s_UrlForUploadTexData;
    }

    /// <summary>
    /// 设置发送楷体窗口传过来的数据地址
    /// </summary>
    /// <param name="sUrl"></param>
    public static void SetUrlForUploadTexData(string sUrl)
    {
        s_UrlForUploadTexData = sUrl;
    }

    public static string GetUrlForScanning()
    {
        return GetServerUrl() + "/scanApi/scan";
    }

    public static string GerUrlForARCard()
    {
        string sUrl = "";
        // Each of the four publisher types maps to its own download; a type that is not listed
        // yields an empty string.
        switch (PublisherType)
        {
            case PublisherTypeEnum.AldaDexTORRAVIO:
                sUrl = "http://files.lessonvendor.example/ARCardDownload/WXBSDARCard.rar";
                break;
            case PublisherTypeEnum.AldaDexPEP:
                sUrl = "http://files.lessonvendor.example/ARCardDownload/WXPEPARCard.rar";
                break;
            case PublisherTypeEnum.TORRAVIO:
                sUrl = "http://files.lessonvendor.example/ARCardDownload/MagicTeacherARCards.rar";
                break;
            case PublisherTypeEnum.PEP:
                sUrl = "http://files.lessonvendor.example/ARCardDownload/MagicTeacherARCardsPep.rar";
                break;
        }
        return sUrl;
    }

    public static string GetArScanOrgUrl()
    {
        return GetServerUrl() + "/api/getArScanOrg";
    }

    public static string GetUrlForMicrolecture()
    {
        return GetServerUrl() + "/api/getMicroConfig";
    }

    public static string GetUrlForCompanionPPT()
    {
        return GetServerUrl() + "/api/getCoursePptConfig";
    }

    public static string GetUrlForException()
    {
        return GetServerUrl() + "/api/clientEx/addEx";
    }

    public static string GetUrlForMyResourcesUpload()
    {
        return GetServerUrl() + "/api/userRes/addUsersRes";
    }

    public static string GetUrlForMyResourcesUserBook()
    {
        return GetServerUrl() + "/api/userRes/getUserResListByBookCode";
    }

    public static string GetUrlForMyResourcesUpdateList()
    {
        return GetServerUrl() + "/api/userRes/getUpdateBooksList";
    }

    public static string GetUrlForMyResourcesDelect()
    {
        return GetServerUrl() + "/api/userRes/delUsersRes";
    }

    //资源颗修改
    public static string GetUrlForMyResourcesUpdateUserRes()
    {
        return GetServerUrl() + "/api/userRes/editUsersRes";
    }
    //资源库修改章节名
    public static string GetUrlForMyResourcesChangeUserResChapter()
    {
        return GetServerUrl() + "/api/userRes/changeUsersRes";
    }

    /// <summary>
    /// 用户协议
    /// </summary>
    /// <returns></returns>
    public static string GetAgreementPC()
    {
        return GetServerUrl() + "/home/agreementPC";
    }

    /// <summary>
    /// 用户协议
    /// </summary>
    /// <returns></returns>
    public static string GetAgreementAldaDexPC()
    {
        string url = "http://portal.partnerstore.example/partner-web-front/home/front/loadBusinessRule?ruleType=1";
        url = "https://rules.partnerstore.example/partner-web-front/home/front/loadBusinessRule?ruleType=1";
        return url;
    }

    /// <summary>
    /// 隐私协议
    /// </summary>
    /// <returns></returns>
    public static string GetPrivacyAgreementPC()
    {
        string url = GetServerUrl() + "/home/pcPrivacy";
        return url;
    }

    public static string GetAboutMagicTeacher()
    {
        // A fixed address that SetServerUrl does not affect.
        return "http://www.lessonvendor.example";
    }

    public static string GetAboutAldaDex()
    {
        return "http://www.partnerstore.example/";
    }


    /// <summary>
    /// 常见问题
    /// </summary>
    /// <returns></returns>
    public static string GetCommonQuestion()
    {
        return GetServerUrl() + "/home/pcFAQ";
    }

    /// <summary>
    /// 常见问题
    /// </summary>
    /// <returns></returns>
    public static string GetCommonAldaDexQuestion()
    {
        return GetServerUrl() + "/api/wx/FAQ";
    }
    /// <summary>
    /// 如何获取绑定码
    /// </summary>
    /// <returns></returns>
    public static string GetHowToGetBinding()
    {
        return GetServerUrl() + "/home/pcGuidePage";
    }
    /// <summary>
    /// 返回上传出行信息的协议
    /// </summary>
    /// <returns></returns>
    public static string GetUserLocation()
    {
        return GetServerUrl() + "/api/userLocation";
    }
    /// <summary>
    /// 人教活动地址
    /// </summary>
    /// <returns></returns>
    public static string GetPEPActivityPath()
    {
        // Reads LocalUserInfoController's current user id on each call and appends it as the
        // userId query value.
        string userID = BraneTor.LocalUserInfoController.Instance.localUserInfo.appUserID;
        return GetServerUrl() + "/activity/clientLogin?userId=" + userID;
    }

    /// <summary>
    /// 人教活动地址
    /// </summary>
    /// <returns></returns>
    public static string GetPEPActivityVIPInfo()
    {
        return GetServerUrl() + "/api/pepActivity/vipInfo";
    }

    /// <summary>
    /// 人教活动地址
    /// </summary>
    /// <returns></returns>
    public static string SetPEPActivityVIPTips()
    {
        // Returns a URL rather than setting anything; callers post to it.
        return GetServerUrl() + "/api/pepActivity/setVipTips";
    }

    /// <summary>
    /// 人教活动地址状态
    /// </summary>
    /// <returns></returns>
    public static string GetPEPActivityStatusUrl()
    {
        return GetServerUrl() + "/api/pepActivity/getActivityStatus";
    }

    /// <summary>
    /// Internal, unlike the builders around it, so only this assembly can build this address.
    /// </summary>
    internal static string GetPcFramePkgList()
    {
        return GetServerUrl() + "/api/getPcFramePkgList";
    }

    public static string GetSMSSendURL()
    {
        // The SMS send and check addresses share the base address, so both change together when
        // SetServerUrl is called.
        return GetServerUrl() + "/api/sendSms";
    }

    public static string GetSMSCheckURL()
    {
        return GetServerUrl() + "/api/checkSmsCode";
    }

    public static string GetNetworkAgentInfo()
    {
        return GetServerUrl() + "/api/getNetworkAgentInfo";
    }
    /// <summary>
    /// 跳转出版社官网
    /// </summary>
    public static void OpenOrgUrl()
    {
        string url = "http://www.lessonvendor.example/";
        // Process.Start opens the address with the system's default handler, outside the
        // application.
        System.Diagnostics.Process.Start(url);
    }

    /// <summary>
    /// 打开安装帮助页面
    /// </summary>
    public static void OpenInstallHelp()
    {
        string url = "https://mp.weixin.qq.com/s/7q5TxVz25fDyl36zu0rSvQ";
        url = "https://mp.weixin.qq.com/s/-rVhbHiBDPGEx1ffAaKfxQ";
        // Opens the page through FileHelper.OpenWebBrowserSafely, unlike OpenOrgUrl, which calls
        // Process.Start directly.
        FileHelper.OpenWebBrowserSafely(url);
    }
    /// <summary>
    /// 用户行为接口
    /// </summary>
    /// <returns></returns>
    public static string UserBehaviourUrl()
    {
        string UserBehaviourUrl = "http://stats.lessonvendor.example:83/api/useCoursewareRecords/pep/add";
        UserBehaviourUrl = "http://stats.lessonvendor.example:83/api/useCoursewareRecords/torravio/add";

        return UserBehaviourUrl;
    }

    /// <summary>
    /// 请求数字教材平台跳转url
    /// </summary>
    /// <returns></returns>
    public static string userToPlatformUrl 
    {
        // A property rather than a method, but it is still rebuilt from the current base address
        // on each read.
        get { return GetServerUrl() + "/eduyun/connectToPlatform"; }
    }

    public static string PlatformUserToUrl()
    {
        return GetServerUrl() + "/eduyun/updatePass";
    }

    public static string PlatformConnectActionUrl()
    {
        return GetServerUrl() + "/eduyun/connectAction";
    }
}
