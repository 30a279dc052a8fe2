/*
 * Drives the program's start-up, login, registration, password, SMS, keep-alive, device, WeChat,
 * platform-link and logout jobs against a loopback server, and checks both the requests it
 * receives, in arrival order, and the state left behind. Each public [Fact] only passes a private
 * static body to Isolated, which runs it by name in a new AppDomain through RunBody and rethrows
 * any failure as text. The bodies share a few helpers: Server prepares the online state and a
 * reply function keyed on request path and body, Json parses a captured request, and Reply and
 * UserInfoReply build answers. WatchMainWindow and NoRequest check what happens afterwards.
 * Answers that arrive on other threads are awaited with wait handles or short polls, each bounded
 * at about ten seconds.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using System.Threading;
using BraneTor;
using BraneTor.UserData;
using LitJson;
using Xunit;

namespace MagicTeacher.Tests
{
    /// <summary>
    /// Start-up and account jobs against a loopback content server.
    /// The login classes keep their state in singletons (server address, discovery result, offline flag, current user),
    /// so every test runs in an application domain of its own and leaves nothing behind for other tests.
    /// </summary>
    public class LoginTests
    {
        /// <summary>
        /// The phone number sent in every login, register, SMS and bind-free request and expected
        /// back in the user data; a fixed value lets requests be matched by plain equality.
        /// </summary>
        private const string Phone = "13800000000";

        /// <summary>
        /// Only the method name crosses into the new domain, as domain data, and RunBody looks it
        /// up again by reflection, so the body must be a private, static, parameterless method of
        /// LoginTests. The new domain uses this domain's base directory, so it loads the same test
        /// and program assemblies afresh, and their singletons start empty.
        /// </summary>
        private static void Isolated(CrossAppDomainDelegate oBody)
        {
            AppDomainSetup oSetup = new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory };
            AppDomain oDomain = AppDomain.CreateDomain(oBody.Method.Name, null, oSetup);
            try
            {
                // Must be set before DoCallBack, because RunBody reads "body" from its own
                // domain's data as soon as it starts.
                oDomain.SetData("body", oBody.Method.Name);
                oDomain.DoCallBack(RunBody);
                // RunBody sets "error" only when the body throws, so null means the body returned
                // normally.
                string sError = (string)oDomain.GetData("error");
                if (sError != null)
                    throw new Xunit.Sdk.XunitException(sError);
            }
            finally
            {
                // Runs on failure too. Unloading ends threads still inside the domain, including
                // any that a WatchMainWindow handler has parked forever.
                AppDomain.Unload(oDomain);
            }
        }

        /// <summary>
        /// Runs the named test body in the current domain and keeps its failure as text, which crosses domains.
        /// </summary>
        private static void RunBody()
        {
            // The name lets GetMethod find the body in this domain's copy of the type.
            string sBody = (string)AppDomain.CurrentDomain.GetData("body");
            try
            {
                // The [Fact] methods are public instance methods, so NonPublic | Static matches
                // only the private bodies.
                typeof(LoginTests).GetMethod(sBody, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            }
            catch (TargetInvocationException e)
            {
                // Invoke wraps whatever the body throws, assertion failures included.
                // InnerException.ToString keeps the type, message and stack, and Isolated puts
                // that text into the failure it reports.
                AppDomain.CurrentDomain.SetData("error", e.InnerException.ToString());
            }
        }

        /// <summary>
        /// A loopback server that the program takes as the discovered content server. (Discovery's own success path
        /// goes on into the login window, which Mono cannot load; so the found state is set here as ReadMsg sets it.)
        /// </summary>
        private static Loopback Server(Func<string, string, string> oReply)
        {
            TestData.Online();
            // The reply function receives the request path and body and returns the response text;
            // most tests switch on the path.
            return TestData.Serve(oReply);
        }

        /// <summary>
        /// The JSON of a request body; form posts ("type=" + json) lose their prefix.
        /// </summary>
        private static JsonData Json(Tuple<string, string> oRequest)
        {
            string sBody = oRequest.Item2;
            // A body starting with "{" is parsed whole. Otherwise everything after the first '='
            // is parsed, so "check={...}" yields "{...}". A body with no '=' gives IndexOf -1, and
            // Substring(0) keeps it whole.
            return JsonMapper.ToObject(sBody.StartsWith("{") ? sBody : sBody.Substring(sBody.IndexOf('=') + 1));
        }

        private static string Reply(string sType, string sCode, string sData)
        {
            // sData is inserted raw, so it must already be JSON text such as "{}". For example,
            // Reply("sendSms", "0", "{}") gives {"type":"sendSms","code":"0","msg":"","data":{}};
            // code is always sent as a string.
            return "{\"type\":\"" + sType + "\",\"code\":\"" + sCode + "\",\"msg\":\"\",\"data\":" + sData + "}";
        }

        private static string UserInfoReply(string sUserId)
        {
            // A successful getUserInfo answer for the given id, with Phone, a nickname,
            // app_user_flag "1", a bound flag, a VIP end time and one bound book "B1". PhoneLogin
            // checks each of these on the resulting UserInfo.
            return Reply("getUserInfo", "0", "{\"result\":{\"app_user_id\":\"" + sUserId + "\",\"app_user_phone\":\"" + Phone +
                "\",\"user_info_nickname\":\"王老师\",\"app_user_flag\":\"1\",\"app_user_isbind\":\"1\",\"vip_end_time\":\"2030-01-01 00:00:00\"," +
                "\"bindInfo\":[{\"ac_book_code\":\"B1\",\"ac_endTime\":\"2030-01-01\"}]}}");
        }

        /// <summary>
        /// Waits for OnToMainWindow. The raising thread stops there: what follows belongs to the main window's parts.
        /// </summary>
        private static ManualResetEvent WatchMainWindow()
        {
            // Manual reset keeps the handle signalled, so a WaitOne that starts after the event
            // was raised still succeeds.
            ManualResetEvent oReached = new ManualResetEvent(false);
            // Call before the action that raises the event, or it can be missed. The handler is
            // never removed, so it lasts for the rest of the domain.
            StartNetworkingSorting.Instance.OnToMainWindow += () =>
            {
                oReached.Set();
                // Parks whichever thread raised the event, so it never goes on into main-window
                // code. The thread is freed only when Isolated unloads the domain.
                Thread.Sleep(Timeout.Infinite);
            };
            return oReached;
        }

        private static void NoRequest(Loopback oServer)
        {
            Tuple<string, string> oRequest;
            // Waits one second. A request arriving in that time is taken and fails the test.
            Assert.False(oServer.Requests.TryTake(out oRequest, 1000), "unexpected request");
        }

        [Fact]
        public void StartUp_AsksTheDiscoveryServer_AndARefusalStopsEveryLaterRequest()
        {
            // Every [Fact] below has this same form: the real body runs only inside Isolated.
            Isolated(StartUpRefused);
        }

        private static void StartUpRefused()
        {
            // The time path gets an empty answer, and every other path gets a getApiOrgNew answer
            // with code "1", which this test treats as a refusal.
            using (Loopback oServer = new Loopback((sPath, sBody) => sPath == "/time" ? "" : Reply("getApiOrgNew", "1", "{}")))
            {
                // Environment variables belong to the process, not the AppDomain, so they are
                // cleared in the finally block, or they would reach tests run later in other
                // domains.
                Environment.SetEnvironmentVariable("MAGICTEACHER_TIME_SERVER", oServer.Url + "time");
                Environment.SetEnvironmentVariable("MAGICTEACHER_SERVER", oServer.Url + "api/getApiOrgNew");
                try
                {
                    StartNetworkingSorting.Instance.Start();
                }
                finally
                {
                    Environment.SetEnvironmentVariable("MAGICTEACHER_TIME_SERVER", null);
                    Environment.SetEnvironmentVariable("MAGICTEACHER_SERVER", null);
                }

                // Start is expected to contact the time server before it asks for discovery.
                Assert.Equal("/time", oServer.Next().Item1);
                Tuple<string, string> oAsk = oServer.Next();
                Assert.Equal("/api/getApiOrgNew", oAsk.Item1);
                JsonData oJD = Json(oAsk);
                Assert.Equal("getApiOrgNew", (string)oJD["type"]);
                // orgType must equal the publisher version's getOrgType; the signature is checked
                // only for presence.
                Assert.Equal(ChangeToServerUrl.getPublisherVersion.getOrgType, (string)oJD["orgType"]);
                Assert.True(oJD.ContainsKey("signature"));

                // The refusal is handled off this thread, so isSuccess is polled every 100 ms for
                // up to 100 rounds, about ten seconds, before the assertion.
                for (int i = 0; i < 100 && StartNetworkingSorting.Instance.isSuccess; i++)
                    Thread.Sleep(100);
                Assert.False(StartNetworkingSorting.Instance.isSuccess);

                // The server address is set directly, so the NoRequest check below shows that the
                // refusal, not a missing address, blocks the login.
                ChangeToServerUrl.SetServerUrl(oServer.Url.TrimEnd('/'));
                UserMsgToServer.Instance.PhoneNumLogonPost(new UserInfo(null, null, null, Phone, "secret1"));
                NoRequest(oServer);
            }
        }

        [Fact]
        public void PhoneLogin_ChecksTheAccount_SignsIn_LoadsAndSavesTheUser_AndOpensTheMainWindow()
        {
            Isolated(PhoneLogin);
        }

        private static void PhoneLogin()
        {
            using (Loopback oServer = Server((sPath, sBody) =>
            {
                // The default case answers the device list request that follows the main window.
                switch (sPath)
                {
                    case "/appUser/check": return "{\"type\":\"checkAppUserRes\",\"data\":{\"result\":\"True\"}}";
                    case "/api/loginInByPhoneV2": return Reply("loginInByPhoneV2", "0", "{\"userId\":\"706\",\"isPaid\":\"1\",\"isBindPepOrder\":\"0\",\"token\":\"tok-1\"}");
                    case "/api/getUserInfo": return UserInfoReply("706");
                    default: return Reply("getDeviceList", "0", "{\"list\":[]}");
                }
            }))
            {
                // Subscribed before the login so the event cannot be raised unseen.
                ManualResetEvent oMainWindow = WatchMainWindow();
                UserMsgToServer.Instance.PhoneNumLogonPost(new UserInfo(null, null, null, Phone, "secret1"));

                Tuple<string, string> oCheck = oServer.Next();
                Assert.Equal("/appUser/check", oCheck.Item1);
                // The check is a form post, "check=" followed by JSON with its fields under data.
                // The login below is plain JSON with phoneNum and password at the top level.
                Assert.StartsWith("check=", oCheck.Item2);
                Assert.Equal(Phone, (string)Json(oCheck)["data"]["phoneNum"]);
                Assert.Equal("secret1", (string)Json(oCheck)["data"]["pass"]);

                Tuple<string, string> oLogin = oServer.Next();
                Assert.Equal("/api/loginInByPhoneV2", oLogin.Item1);
                Assert.Equal(Phone, (string)Json(oLogin)["phoneNum"]);
                Assert.Equal("secret1", (string)Json(oLogin)["password"]);

                Tuple<string, string> oGetUser = oServer.Next();
                Assert.Equal("/api/getUserInfo", oGetUser.Item1);
                // "706" exists only in the login reply, so this shows getUserInfo is sent with the
                // id the login returned.
                Assert.Equal("706", (string)Json(oGetUser)["userId"]);

                Assert.True(oMainWindow.WaitOne(10000), "OnToMainWindow was not raised");
                // The fourth request, answered with an empty list by the default case.
                Assert.Equal("/api/getDeviceList", oServer.Next().Item1);

                UserInfo oUser = UserMsgToServer.Instance.userInfo;
                Assert.Equal("王老师", oUser.nickName);
                Assert.Equal("706", oUser.appUserID);
                Assert.Equal("secret1", oUser.password);
                // app_user_flag "1" from UserInfoReply is expected to map to utVIP.
                Assert.Equal((int)UserType.utVIP, oUser.app_user_flag);
                Assert.True(oUser.hasBinding);
                Assert.True(oUser.GetIsBindBook("B1"));
                Assert.Equal("2030-01-01 00:00:00", oUser.vipEndTime);
                // isPaid "1" and token "tok-1" come from the login reply. The last two checks show
                // the user was also saved locally.
                Assert.True(UserStaticData.isPaid);
                Assert.Equal("tok-1", DeviceTokenCtr.GetToken());
                Assert.True(LocalUserInfoController.Instance.hasUserData);
                Assert.Equal(Phone, LocalUserInfoController.Instance.localUserInfo.phoneNum);
            }
        }

        [Fact]
        public void PhoneLogin_RefusedByTheDeviceLimit_ReportsAFailedLogin_AndGoesNoFurther()
        {
            Isolated(PhoneLoginRefused);
        }

        private static void PhoneLoginRefused()
        {
            using (Loopback oServer = Server((sPath, sBody) => sPath == "/appUser/check"
                ? "{\"type\":\"checkAppUserRes\",\"data\":{\"result\":\"True\"}}"
                : Reply("loginInByPhoneV2", "4", "{}")))
            {
                ManualResetEvent oFailed = new ManualResetEvent(false);
                // Subscribed before posting, so a failure reported early is still seen.
                UserMsgToServer.Instance.userLogonToServer.OnLoginFailedEvent += () => oFailed.Set();
                UserMsgToServer.Instance.PhoneNumLogonPost(new UserInfo(null, null, null, Phone, "secret1"));

                Assert.Equal("/appUser/check", oServer.Next().Item1);
                Assert.Equal("/api/loginInByPhoneV2", oServer.Next().Item1);
                Assert.True(oFailed.WaitOne(10000), "OnLoginFailedEvent was not raised");
                // No getUserInfo or device request may follow the refused login.
                NoRequest(oServer);
            }
        }

        [Fact]
        public void Register_SendsTheNewAccount_ThenSignsInWithIt()
        {
            Isolated(Register);
        }

        private static void Register()
        {
            using (Loopback oServer = Server((sPath, sBody) => sPath == "/appUser/register"
                ? "{\"type\":\"registerRes\",\"data\":{\"result\":\"true\"}}"
                : Reply("loginInByPhoneV2", "3", "{}")))
            {
                UserMsgToServer.Instance.PhoneNumRegisterPost(new UserInfo(null, null, null, Phone, "secret1"));

                Tuple<string, string> oRegister = oServer.Next();
                Assert.Equal("/appUser/register", oRegister.Item1);
                JsonData oData = Json(oRegister)["data"];
                Assert.Equal(Phone, (string)oData["phoneNum"]);
                Assert.Equal("secret1", (string)oData["pass"]);
                // registerType travels as the string "1" inside data, next to the phone and
                // password.
                Assert.Equal("1", (string)oData["registerType"]);

                Tuple<string, string> oLogin = oServer.Next();
                Assert.Equal("/api/loginInByPhoneV2", oLogin.Item1);
                Assert.Equal(Phone, (string)Json(oLogin)["phoneNum"]);
                Assert.Equal("secret1", (string)Json(oLogin)["password"]);
            }
        }

        [Fact]
        public void ForgottenPassword_SendsTheNewPassword_AndReportsThePhoneOnSuccess()
        {
            Isolated(ForgottenPassword);
        }

        private static void ForgottenPassword()
        {
            // Every path gets the same answer, so the assertions on the path below are what pin
            // down the endpoint.
            using (Loopback oServer = Server((sPath, sBody) => "{\"type\":\"forgetPassRes\",\"data\":{\"result\":\"true\"}}"))
            {
                string sReported = null;
                ManualResetEvent oDone = new ManualResetEvent(false);
                // The handler receives the phone number once the reset succeeds, and sets the
                // handle last so sReported is filled before the wait ends.
                UserMsgToServer.Instance.userLogonToServer.OnForgetPassRes += sNumber => { sReported = sNumber; oDone.Set(); };
                UserMsgToServer.Instance.PhoneNumFindPassword(new UserInfo(null, null, null, Phone, "newpass1"));

                Tuple<string, string> oRequest = oServer.Next();
                Assert.Equal("/appUser/forgetPass", oRequest.Item1);
                Assert.Equal("newpass1", (string)Json(oRequest)["data"]["pass"]);
                Assert.True(oDone.WaitOne(10000), "OnForgetPassRes was not raised");
                Assert.Equal(Phone, sReported);
            }
        }

        [Fact]
        public void SmsCode_IsSent_ThenChecked_WithTheServersAnswerPassedOn()
        {
            Isolated(SmsCode);
        }

        private static void SmsCode()
        {
            using (Loopback oServer = Server((sPath, sBody) => sPath == "/api/sendSms"
                ? Reply("sendSms", "0", "{}")
                : Reply("checkSmsCode", "1", "{}")))
            {
                string sAnswer = null;
                // Auto reset clears the handle after each successful WaitOne, so the second wait
                // needs a second answer.
                AutoResetEvent oAnswered = new AutoResetEvent(false);
                SMSToServer.ReturnMsg oReturn = sMsg => { sAnswer = sMsg; oAnswered.Set(); };

                new SMSToServer().SendSMSToServer(Phone, oReturn);
                Tuple<string, string> oSend = oServer.Next();
                Assert.Equal("/api/sendSms", oSend.Item1);
                Assert.Equal(Phone, (string)Json(oSend)["phone"]);
                Assert.True(oAnswered.WaitOne(10000));
                // A sendSms answer with code "0" reaches the callback as "ok".
                Assert.Equal("ok", sAnswer);

                new SMSToServer().CheckSMSToServer(Phone, "123456", oReturn);
                Tuple<string, string> oCheck = oServer.Next();
                Assert.Equal("/api/checkSmsCode", oCheck.Item1);
                Assert.Equal("123456", (string)Json(oCheck)["smsCode"]);
                Assert.True(oAnswered.WaitOne(10000));
                // A checkSmsCode answer with code "1" reaches the callback as "false".
                Assert.Equal("false", sAnswer);
            }
        }

        [Fact]
        public void SmsCode_NotOfSixDigits_IsRefusedWithoutAsking()
        {
            Isolated(SmsCodeShort);
        }

        private static void SmsCodeShort()
        {
            // The server would accept any code with "0", so a "false" below can come only from the
            // local check, made before any request.
            using (Loopback oServer = Server((sPath, sBody) => Reply("checkSmsCode", "0", "{}")))
            {
                string sAnswer = null;
                // The callback is expected to run before the call returns, which is why the
                // assertion follows at once with no wait. Five digits are refused.
                new SMSToServer().CheckSMSToServer(Phone, "12345", sMsg => sAnswer = sMsg);
                Assert.Equal("false", sAnswer);
                // Six characters including a letter are refused too.
                new SMSToServer().CheckSMSToServer(Phone, "12a456", sMsg => sAnswer = sMsg);
                Assert.Equal("false", sAnswer);
                NoRequest(oServer);
            }
        }

        [Fact]
        public void OfflineLogin_StartsWithTheSavedUser_AndSendsNothing()
        {
            Isolated(OfflineLogin);
        }

        private static void OfflineLogin()
        {
            using (Loopback oServer = Server((sPath, sBody) => ""))
            {
                LocalUserInfoController.Instance.SaveUserData(new UserInfo("王老师", "", "", Phone, "secret1", "706"));
                // Clears the user id and the current user, so the phone and id asserted below can
                // come only from the saved local data.
                UserStaticData.userId = "";
                UserMsgToServer.Instance.SetUserInfo(null);

                LocalUserInfoController.Instance.SetLocalModeUserData();
                bool bMainWindow = false;
                StartNetworkingSorting.Instance.OnToMainWindow += () => bMainWindow = true;
                // The flag is read straight after this call with no wait, so the event must be
                // raised on this thread before it returns.
                StartNetworkingSorting.Instance.LocalUserToMainWindow();

                Assert.True(bMainWindow, "OnToMainWindow was not raised");
                Assert.True(StartNetworkingSorting.Instance.isLocalMode);
                Assert.Equal(Phone, UserMsgToServer.Instance.userInfo.phoneNum);
                Assert.Equal("706", UserMsgToServer.Instance.userInfo.appUserID);

                // In local mode a phone login must send nothing.
                UserMsgToServer.Instance.PhoneNumLogonPost(new UserInfo(null, null, null, Phone, "secret1"));
                NoRequest(oServer);
            }
        }

        /// <summary>
        /// A synchronization context that keeps what is posted to it, as a UI thread's queue does.
        /// </summary>
        private class QueuedContext : SynchronizationContext
        {
            /// <summary>
            /// Unbounded and blocking, so the test thread can wait with TryTake for a post from
            /// another thread.
            /// </summary>
            public readonly BlockingCollection<Action> Posted = new BlockingCollection<Action>();

            public override void Post(SendOrPostCallback oCallback, object oState)
            {
                // Post only queues the callback, and nothing runs until the test takes the action
                // and invokes it. Send is not overridden, so the base class runs it at once on the
                // caller's thread.
                Posted.Add(() => oCallback(oState));
            }
        }

        [Fact]
        public void KeepAlive_TakesTheNewToken_AndAsksAtMostOnceInFiveSeconds()
        {
            Isolated(KeepAlive);
        }

        private static void KeepAlive()
        {
            // Every path returns a token, so each ask that goes out would replace the stored token
            // with "tok-2".
            using (Loopback oServer = Server((sPath, sBody) => Reply("getUserOnlineStatus", "0", "{\"token\":\"tok-2\"}")))
            {
                UserMsgToServer.Instance.SetUserInfo(new UserInfo("王老师", "", "", Phone, "secret1", "706"));
                QueuedContext oContext = new QueuedContext();
                // Installed on the test thread before the first ask, since the test expects the
                // end of the wait to be posted to the asking thread's context.
                SynchronizationContext.SetSynchronizationContext(oContext);
                ClientToServer.Instance.GetUserStatePost();

                Tuple<string, string> oAsk = oServer.Next();
                Assert.Equal("/api/getUserOnlineStatus", oAsk.Item1);
                Assert.Equal("706", (string)Json(oAsk)["userId"]);
                // deviceID is expected to be this machine's MAC address as MachineInfo reports it.
                Assert.Equal(MachineInfo.GetLocalMac(), (string)Json(oAsk)["deviceID"]);
                // The token is stored off this thread, so it is polled every 100 ms for up to
                // about ten seconds.
                for (int i = 0; i < 100 && DeviceTokenCtr.GetToken() != "tok-2"; i++)
                    Thread.Sleep(100);
                Assert.Equal("tok-2", DeviceTokenCtr.GetToken());

                // Asked again within the five seconds, this must send nothing.
                ClientToServer.Instance.GetUserStatePost();
                NoRequest(oServer);

                // The five seconds end on the thread that asked (through its context), and then it may ask again.
                Action oWaitEnd;
                // The ten-second limit leaves room for the five-second wait. Running the posted
                // action on the test thread plays the part of a UI thread draining its queue.
                Assert.True(oContext.Posted.TryTake(out oWaitEnd, 10000), "the wait did not end on the asking thread");
                oWaitEnd();
                ClientToServer.Instance.GetUserStatePost();
                Assert.Equal("/api/getUserOnlineStatus", oServer.Next().Item1);
            }
        }

        private class DeviceAnswers : IClientPost
        {
            /// <summary>
            /// The last result string; the tests expect it to be the request's type name.
            /// </summary>
            public string Last;
            /// <summary>
            /// Auto reset matches each WaitOne to one answer, so the list and the removal are each
            /// awaited separately.
            /// </summary>
            public readonly AutoResetEvent Answered = new AutoResetEvent(false);

            public void ClientPostResult(string sRes)
            {
                Last = sRes;
                Answered.Set();
            }
        }

        [Fact]
        public void Devices_AreListed_AndRemovedByTheirIds()
        {
            Isolated(Devices);
        }

        private static void Devices()
        {
            using (Loopback oServer = Server((sPath, sBody) => sPath == "/api/getDeviceList"
                ? Reply("getDeviceList", "0", "{\"list\":[{\"sadId\":\"3\",\"deviceID\":\"AA\",\"loginTime\":\"2026-12-01 08:00:00\",\"deviceName\":\"PC-1\"}," +
                                                       "{\"sadId\":\"5\",\"deviceID\":\"BB\",\"loginTime\":\"2026-12-02 09:00:00\",\"deviceName\":\"PC-2\"}]}")
                : Reply("removeDevices", "0", "{}")))
            {
                UserMsgToServer.Instance.SetUserInfo(new UserInfo("王老师", "", "", Phone, "secret1", "706"));
                DeviceAnswers oAnswers = new DeviceAnswers();

                ClientToServer.Instance.deviceToServer.GetDeviceListPost(oAnswers);
                Assert.Equal("706", (string)Json(oServer.Next())["userId"]);
                Assert.True(oAnswers.Answered.WaitOne(10000));
                Assert.Equal("getDeviceList", oAnswers.Last);
                Assert.Equal(2, DeviceToServer.deviceMsg.Count);
                // The second entry's sadId arrives as the string "5" and is read back as the int
                // 5.
                Assert.Equal(5, DeviceToServer.deviceMsg[1].sadId);
                Assert.Equal("PC-2", DeviceToServer.deviceMsg[1].deviceName);

                ClientToServer.Instance.deviceToServer.RemoveDevicesPost(new[] { "3", "5" }, oAnswers);
                Tuple<string, string> oRemove = oServer.Next();
                Assert.Equal("/api/removeDevices", oRemove.Item1);
                // The ids are joined with commas into one field: { "3", "5" } becomes "3,5".
                Assert.Equal("3,5", (string)Json(oRemove)["sadIds"]);
                Assert.True(oAnswers.Answered.WaitOne(10000));
                Assert.Equal("removeDevices", oAnswers.Last);
            }
        }

        [Fact]
        public void WechatLogin_OfAnAccountWithoutPhone_AsksForBinding_ThenBindsAndOpensTheMainWindow()
        {
            Isolated(WechatLoginAndBind);
        }

        private static void WechatLoginAndBind()
        {
            using (Loopback oServer = Server((sPath, sBody) =>
            {
                switch (sPath)
                {
                    // isBindPhone "2" marks an account with no phone bound; getUserInfo for "808"
                    // is still expected after the login.
                    case "/api/loginInByWechatPcV2": return Reply("loginInByWechatPcV2", "0", "{\"userId\":\"808\",\"isPaid\":\"0\",\"isBindPepOrder\":\"0\",\"isBindPhone\":\"2\"}");
                    case "/api/getUserInfo": return UserInfoReply("808");
                    case "/appUser/bindPhone": return "{\"type\":\"bindPhoneRes\",\"data\":{\"result\":\"true\"}}";
                    default: return Reply("getDeviceList", "0", "{\"list\":[]}");
                }
            }))
            {
                bool? bHasBind = null;
                ManualResetEvent oAnswered = new ManualResetEvent(false);
                // The handler receives whether a phone is bound; null before the event lets the
                // false check below tell "not raised" apart from false.
                UserMsgToServer.Instance.wechatToServer.OnWeChatLoginSuccess += b => { bHasBind = b; oAnswered.Set(); };
                UserMsgToServer.Instance.wechatToServer.LoginInByWechatPcPost("uuid-1");

                Tuple<string, string> oPoll = oServer.Next();
                Assert.Equal("/api/loginInByWechatPcV2", oPoll.Item1);
                Assert.Equal("uuid-1", (string)Json(oPoll)["uuid"]);
                Assert.Equal("/api/getUserInfo", oServer.Next().Item1);
                Assert.True(oAnswered.WaitOne(10000), "OnWeChatLoginSuccess was not raised");
                Assert.False(bHasBind);
                Assert.Equal("王老师", UserMsgToServer.Instance.userInfo.nickName);

                // Subscribed only now, since the main window is expected after binding, not after
                // the WeChat login.
                ManualResetEvent oMainWindow = WatchMainWindow();
                UserMsgToServer.Instance.WeChatAddPhoneNum("13900000000", "secret2");
                Tuple<string, string> oBind = oServer.Next();
                Assert.Equal("/appUser/bindPhone", oBind.Item1);
                Assert.Equal("13900000000", (string)Json(oBind)["data"]["phoneNum"]);
                // The bind carries the new phone and the user id from the WeChat login, then a
                // fresh getUserInfo is expected before the main window.
                Assert.Equal("808", (string)Json(oBind)["data"]["userId"]);
                Assert.Equal("/api/getUserInfo", oServer.Next().Item1);
                Assert.True(oMainWindow.WaitOne(10000), "OnToMainWindow was not raised");
            }
        }

        [Fact]
        public void PlatformRecord_OfThreeFieldsLogsIn_AndTheFirstLinkLogsInWithTheReturnedPassword()
        {
            Isolated(PlatformFirstLink);
        }

        private static void PlatformFirstLink()
        {
            // Every path gets a connectAction answer whose backData.pass is "platform1". The check
            // sent at start-up gets the same answer; only its path is asserted.
            using (Loopback oServer = Server((sPath, sBody) => "{\"type\":\"connectAction\",\"code\":\"0\",\"backData\":{\"pass\":\"platform1\"}}"))
            {
                string[] arrLogin = null;
                ManualResetEvent oLinked = new ManualResetEvent(false);
                // WebDataLogin hands the login fields through this event, and arrLogin is read on
                // the next lines with no wait, so the event must be raised on the calling thread.
                StartNetworkingSorting.Instance.OnDoSomething += arrMsg => arrLogin = arrMsg;

                // A record of three fields (no phone, no password) is logged in at start-up as AccountLoginWidget.LoginPhone does.
                File.WriteAllText(EnvironmentPath.getStartConfig, "message/" + WebLoadCtr.EncodeBase64("utf-8", "p1,no,王老师"));
                WebLoadCtr.LoadWebLoadCtr();
                // Loading a record of three fields must leave hasData true and isFirst false.
                Assert.True(WebLoadCtr.hasData && !WebLoadCtr.isFirst);
                StartNetworkingSorting.Instance.WebDataLogin();
                // The fields from the event are passed on as phone and password, as the login
                // widget does at start-up.
                UserMsgToServer.Instance.PhoneNumLogonPost(new UserInfo(null, null, null, arrLogin[0], arrLogin[1], "", null));
                Assert.Equal("/appUser/check", oServer.Next().Item1);

                // The link request reads the phone from WebLoadCtr, while the nickname it sends
                // comes from the loaded record.
                WebLoadCtr.phoneNum = Phone;
                PlatformFirstToServer oLink = new PlatformFirstToServer();
                // On success WebDataLogin runs again, so arrLogin is refilled before the handle is
                // set.
                oLink.OnChangeResultSuccessEvent += () => { StartNetworkingSorting.Instance.WebDataLogin(); oLinked.Set(); };
                oLink.ChangePasswordPost();

                Tuple<string, string> oRequest = oServer.Next();
                Assert.Equal("/eduyun/connectAction", oRequest.Item1);
                Assert.Equal(Phone, (string)Json(oRequest)["userPhone"]);
                Assert.Equal("王老师", (string)Json(oRequest)["userName"]);
                Assert.True(oLinked.WaitOne(10000), "the link was not confirmed");
                // The second login uses Phone and the password returned by connectAction in place
                // of the record's fields.
                Assert.Equal(new[] { Phone, "platform1" }, arrLogin);
            }
        }

        [Fact]
        public void Logout_TellsTheServerWhichUserAndDevice()
        {
            Isolated(Logout);
        }

        private static void Logout()
        {
            using (Loopback oServer = Server((sPath, sBody) => Reply("logout", "0", "{}")))
            {
                // Set directly, so the logout needs no earlier login.
                UserStaticData.userId = "706";
                StartNetworkingSorting.Instance.UserQuitPost();

                Tuple<string, string> oLogout = oServer.Next();
                Assert.Equal("/api/logout", oLogout.Item1);
                Assert.Equal("706", (string)Json(oLogout)["userId"]);
                // The logout names both the user and this machine's MAC address as its device.
                Assert.Equal(MachineInfo.GetLocalMac(), (string)Json(oLogout)["deviceID"]);
            }
        }
    }
}
