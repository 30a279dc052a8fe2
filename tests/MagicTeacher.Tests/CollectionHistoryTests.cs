/*
 * Exercises the favourites, history, last-book record, messages, analytics, usage, profile,
 * activation, school and exception-report paths against canned replies. Each test first logs in
 * through TestData and reloads the favourites and history stores. Where a server takes part,
 * TestData.Serve opens a Loopback whose lambda answers every request with a fixed body.
 * Loopback.Next hands back the path and body of the next request, so a test checks both what was
 * sent and what the program made of the reply. Asynchronous paths are awaited through events, a
 * ManualResetEvent or WaitFor, always with a bounded timeout, so a hang fails an assertion instead
 * of stalling the run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using BraneTor;
using BraneTor.UserData;
using LitJson;
using MagicTeacher.Src.Business.Collection;
using MagicTeacher.Src.Business.History;
using MagicTeacher.Src.Business.Other.Beans;
using MagicTeacher.Src.Networks.ToServer.PersonalCenterToServer;
using Xunit;

namespace MagicTeacher.Tests
{
    /// <summary>
    /// Favourites, history, the last book per tab, messages, the usage and analytics files, profile edit,
    /// activation code, school and exception report, with a logged-in user, the server replies coming
    /// from a loopback listener.
    /// </summary>
    public class CollectionHistoryTests
    {
        /// <summary>
        /// xUnit builds a new instance for every [Fact], so this login and reload run before each
        /// test and no test depends on what an earlier one left in these stores.
        /// </summary>
        public CollectionHistoryTests()
        {
            // The stores are loaded for the logged-in user, as after a login.
            TestData.LogIn();
            CollectionManager.Instance.Init();
            HistoryManager.Instance.Init();
        }

        /// <summary>
        /// Times are taken relative to the run, in the same 24-hour form the replies carry, so the
        /// tests never age. Stamp(9) is older than Stamp(8), and both sort before Stamp(0), even as
        /// plain strings.
        /// </summary>
        private static string Stamp(int nDaysAgo)
        {
            return DateTime.Now.AddDays(-nDaysAgo).ToString("yyyy-MM-dd HH:mm:ss");
        }

        /// <summary>
        /// Polls up to 100 times with 100 ms sleeps, about ten seconds at most, and stops as soon
        /// as the condition holds. The final assert checks again, so a timeout fails the test
        /// instead of passing silently.
        /// </summary>
        private static void WaitFor(Func<bool> oDone)
        {
            for (int i = 0; i < 100 && !oDone(); i++)
                Thread.Sleep(100);
            Assert.True(oDone());
        }

        [Fact]
        public void Favourites_ToggleThenSyncKeepsTheNewerSideOfEachChange()
        {
            // A first click on an uncollected item returns false and collects it. A second click
            // returns true and uncollects it. r2 is then left collected locally.
            Assert.False(CollectionManager.Instance.ClickCollectionBtn("course", "b1", "r1"));
            Assert.True(CollectionManager.Instance.IsCollected("course", "b1", "r1"));
            Assert.True(CollectionManager.Instance.ClickCollectionBtn("course", "b1", "r1"));
            Assert.False(CollectionManager.Instance.IsCollected("course", "b1", "r1"));
            CollectionManager.Instance.ClickCollectionBtn("course", "b1", "r2");

            // The server still holds r1 from long ago, and r3 added on another machine.
            string sReply = "{\"code\":\"0\",\"data\":{\"isUpdate\":\"1\",\"update\":\"" + Stamp(0) + "\",\"course\":["
                + "{\"bookCode\":\"b1\",\"resId\":\"r1\",\"create\":\"" + Stamp(9) + "\",\"status\":\"1\"},"
                + "{\"bookCode\":\"b1\",\"resId\":\"r3\",\"create\":\"" + Stamp(8) + "\",\"status\":\"1\"}],"
                + "\"microCourse\":[],\"ppt\":[],\"userResources\":[]}}";
            // The server's r1 dates from nine days ago, while the local uncollect is from now, so
            // the newer local removal must win. r3 exists only on the server and should be added.
            // r2 exists only locally and should stay.
            using (Loopback oServer = TestData.Serve((p, b) => sReply))
            {
                ManualResetEvent oEnd = new ManualResetEvent(false);
                // The end callback is set before GetInformation starts, so a fast reply cannot
                // finish unseen. WaitOne caps the wait at ten seconds.
                GetCollectionToServer.Instance.OnLoadEnd = () => oEnd.Set();
                GetCollectionToServer.Instance.GetInformation();
                Assert.True(oEnd.WaitOne(10000));
                Tuple<string, string> oRequest = oServer.Next();
                Assert.Equal("/api/getPcFavorite", oRequest.Item1);
                // The request body carries the logged-in user's id as a JSON string.
                Assert.Contains("\"userId\":\"7\"", oRequest.Item2);
            }

            Assert.False(CollectionManager.Instance.IsCollected("course", "b1", "r1"));
            Assert.True(CollectionManager.Instance.IsCollected("course", "b1", "r2"));
            Assert.True(CollectionManager.Instance.IsCollected("course", "b1", "r3"));
            // Only r2 and r3 count under course, so the removed r1 does not linger as an entry.
            Assert.Equal(2, CollectionManager.Instance.GetAllBook()["course"].Count);

            // The same resource is collected once more under another book.
            CollectionManager.Instance.ClickCollectionBtn("course", "b2", "r2");
            // Entries are keyed by book as well as by resource, so b2/r2 is collected apart from
            // b1/r2.
            Assert.True(CollectionManager.Instance.IsCollected("course", "b2", "r2"));
        }

        [Fact]
        public void FavouritesMerge_AnOlderLocalChangeLosesToTheServer()
        {
            // Both sides hold the same b1/r1 entry. The server copy is dated one day ago with
            // status 1, and the local copy is dated five days ago with status 2.
            List<CollectionBean> oServer = new List<CollectionBean> { new CollectionBean("b1", "r1", Stamp(1), "1") };
            List<CollectionBean> oLocal = new List<CollectionBean> { new CollectionBean("b1", "r1", Stamp(5), "2") };
            // MergeAndSort writes its result into oServer through ref. Here the newer server entry
            // is kept, once, with its status.
            GetCollectionToServer.Instance.MergeAndSort(oLocal, ref oServer);
            Assert.Single(oServer);
            Assert.Equal("1", oServer[0].status);
        }

        [Fact]
        public void FavouriteAndHistoryChanges_AreUploadedAndTheChangeFilesDropped()
        {
            // Each local change leaves a pending change file behind. The two upload calls below
            // send them.
            CollectionManager.Instance.ClickCollectionBtn("ppt", "b2", "p1");
            HistoryManager.Instance.AddHistory(HistoryType.ppt, "b2", "p1");
            using (Loopback oServer = TestData.Serve((p, b) => "{\"code\":\"0\"}"))
            {
                AddCollectionToServer.Instance.AddCollectionInfoToServer();
                AddHistoryToServer.Instance.AddHistoryInfoToServer();
                // Two requests are read and then picked by path, because the two uploads may reach
                // the listener in either order.
                List<Tuple<string, string>> oRequests = new List<Tuple<string, string>> { oServer.Next(), oServer.Next() };
                Tuple<string, string> oFavourite = oRequests.Single(r => r.Item1 == "/api/addPcFavorite");
                Assert.Contains("\"resId\":\"p1\"", oFavourite.Item2);
                Assert.Contains(oRequests, r => r.Item1 == "/api/addPcHistory" && r.Item2.Contains("\"resId\":\"p1\""));
                // The change files are dropped only after each reply is handled, possibly on
                // another thread, hence the poll instead of a direct File.Exists check.
                WaitFor(() => !File.Exists(CollectionManager.m_IncrementInfoFile) && !File.Exists(HistoryManager.m_IncrementInfoFile));
            }
        }

        [Fact]
        public void History_RecordsOnceNewestLastAndMergesWithTheServerWithoutDuplicates()
        {
            HistoryManager.Instance.AddHistory(HistoryType.course, "b1", "c1");
            HistoryManager.Instance.AddHistory(HistoryType.course, "b1", "c2");
            HistoryManager.Instance.AddHistory(HistoryType.course, "b1", "c1");
            List<HistoryTypeBean> oCourse = HistoryManager.Instance.GetHistoryDic()[HistoryType.course];
            // Adding c1 again moves it instead of duplicating it, giving c2 then c1, with the
            // latest add last.
            Assert.Equal(new[] { "c2", "c1" }, oCourse.Select(b => b.resId).ToArray());
            // c1's local create stamp is kept, to check which side wins once the server copy is
            // merged in.
            string sLocalCreate = oCourse[1].create;

            // The server holds c1 from three days ago, which duplicates a local entry, and c9 from
            // two days ago, which is new.
            string sReply = "{\"code\":\"0\",\"data\":{\"isUpdate\":\"1\",\"update\":\"" + Stamp(0) + "\",\"course\":["
                + "{\"bookCode\":\"b1\",\"resId\":\"c1\",\"create\":\"" + Stamp(3) + "\"},"
                + "{\"bookCode\":\"b1\",\"resId\":\"c9\",\"create\":\"" + Stamp(2) + "\"}],"
                + "\"microCourse\":[],\"ppt\":[],\"userResources\":[]}}";
            using (Loopback oServer = TestData.Serve((p, b) => sReply))
            {
                ManualResetEvent oEnd = new ManualResetEvent(false);
                GetHistroyToServer.Instance.OnLoadEnd = () => oEnd.Set();
                GetHistroyToServer.Instance.GetInformation();
                Assert.True(oEnd.WaitOne(10000));
                Assert.Equal("/api/getPcHistory", oServer.Next().Item1);
            }

            oCourse = HistoryManager.Instance.GetHistoryDic()[HistoryType.course];
            // After the merge c1 appears once and c9 is added, with no duplicate of the shared
            // resource.
            Assert.Equal(new[] { "c1", "c2", "c9" }, oCourse.Select(b => b.resId).ToArray());
            // The merged c1 keeps the local create stamp rather than the server's three-day-old
            // one.
            Assert.Equal(sLocalCreate, oCourse[0].create);
        }

        [Fact]
        public void LastBookPerTab_StartsEmptyOnTheFirstRunAndIsReadBackAfterASave()
        {
            // The record's constructor is non-public, so it is called through reflection. Each
            // call yields a fresh instance that loads whatever Save2File last wrote, as a new run
            // would.
            ConstructorInfo oCtor = typeof(UserRecordBeans).GetConstructor(BindingFlags.NonPublic | BindingFlags.Instance, null, Type.EmptyTypes, null);
            UserRecordBeans oFirst = (UserRecordBeans)oCtor.Invoke(null);
            // With nothing saved, a book id reads back as an empty string, not null.
            Assert.Equal("", oFirst.GetBookID(UserRecordBeans.CoursewareType));
            oFirst.Save2File();
            UserRecordBeans oEmpty = (UserRecordBeans)oCtor.Invoke(null);
            // Saving the empty record and loading it again still yields empty strings, here for a
            // unit id under the PPT tab.
            Assert.Equal("", oEmpty.GetUnitID(UserRecordBeans.PPTType));

            oEmpty.SetBookID(UserRecordBeans.CoursewareType, "b5");
            oEmpty.SetUnitID(UserRecordBeans.CoursewareType, "u3");
            oEmpty.Save2File();
            // A third instance reads back the book and unit set on the courseware tab.
            UserRecordBeans oNext = (UserRecordBeans)oCtor.Invoke(null);
            Assert.Equal("b5", oNext.GetBookID(UserRecordBeans.CoursewareType));
            Assert.Equal("u3", oNext.GetUnitID(UserRecordBeans.CoursewareType));
        }

        [Fact]
        public void Messages_TheFetchedListKeepsTheLastThirtyDaysAndRaisesNew()
        {
            // The reply lists t1 from one day ago and t2 from forty days ago. Only t1 falls within
            // the thirty-day window.
            string sReply = "{\"data\":{\"count\":2,\"maxDate\":\"" + Stamp(1) + "\",\"list\":["
                + "{\"title\":\"t1\",\"content\":\"c\",\"picUrl\":\"\",\"linkUrl\":\"\",\"sendTime\":\"" + Stamp(1) + "\"},"
                + "{\"title\":\"t2\",\"content\":\"c\",\"picUrl\":\"\",\"linkUrl\":\"\",\"sendTime\":\"" + Stamp(40) + "\"}]}}";
            string sRes = null;
            ManualResetEvent oEnd = new ManualResetEvent(false);
            InformationToServer oInformation = ClientToServer.Instance.informationToServer;
            // informationToServer is a shared instance, so the handler is removed after the
            // request. Otherwise later tests would still fire this closure.
            InformationToServer.InformationServerRes oHandler = s => { sRes = s; oEnd.Set(); };
            oInformation.OnInformationServerRes += oHandler;
            using (Loopback oServer = TestData.Serve((p, b) => sReply))
            {
                oInformation.GetUserMsgList();
                Assert.True(oEnd.WaitOne(10000));
            }
            oInformation.OnInformationServerRes -= oHandler;

            Assert.Equal("1", sRes);
            // The stored list keeps t1 only, and it counts as unread.
            Assert.Equal(new[] { "t1" }, InformationManager.serverMsg.Select(m => m.title).ToArray());
            Assert.True(InformationManager.HasUnreadMsg());
        }

        [Fact]
        public void AnalyticsBatch_UnsentHitsAreSavedAndSentAtTheNextStart()
        {
            // Built with an empty endpoint, the hit cannot be sent and is written to GAMsg.txt
            // under the GA folder.
            new GAMsgNotReachable("").WriteMsg("v=1&t=event&ea=click");
            string sFile = Path.Combine(TestData.Root + "/GA/", "GAMsg.txt");
            Assert.True(File.Exists(sFile));
            // A plain Loopback is enough here: the batch URL is passed straight to the
            // constructor, not taken from the program's server address.
            using (Loopback oServer = new Loopback((p, b) => ""))
            {
                // Building the object with a reachable batch URL sends the saved hits at once as
                // the body of a /batch request. The file is then deleted.
                new GAMsgNotReachable(oServer.Url + "batch");
                Tuple<string, string> oRequest = oServer.Next();
                Assert.Equal("/batch", oRequest.Item1);
                Assert.Equal("v=1&t=event&ea=click", oRequest.Item2.Trim());
            }
            Assert.False(File.Exists(sFile));
        }

        [Fact]
        public void UsageStats_AreSavedAtQuitAndDroppedWhenTheServerTakesThem()
        {
            UserBehaviourDataCtr oCtr = UserBehaviourDataCtr.Instence;
            // InitNewData starts fresh session data. One enter, one page and one leave then give a
            // single play and a single page click.
            oCtr.InitNewData();
            CoursewareBean oBean = new CoursewareBean("n1", "s1", false, false, false, "", "", 1, 1, false, true, "01-1101-2-1");
            oBean.SetInitValue("b1");
            oCtr.EnterCourseware(oBean);
            oCtr.EnterPage(oBean);
            oCtr.LeaveCourseware(oBean);
            // QuitSave writes the session data to CoursewareUserD.m under the DIYAnalytics folder.
            oCtr.QuitSave();

            string sFile = TestData.Root + "/DIYAnalytics/CoursewareUserD.m";
            string sSaved = File.ReadAllText(sFile);
            Assert.Contains("\"courseCode\":\"01-1101-2-1\"", sSaved);
            Assert.Contains("\"playTimes\":1", sSaved);
            Assert.Contains("\"pageClickTimes\":1", sSaved);

            // A success reply fed straight to ClientPostResult, with no request made, deletes the
            // saved file and empties the session list.
            oCtr.userBehaviourToServer.ClientPostResult("{\"type\":\"addUserBehavior\",\"code\":\"0\"}");
            Assert.False(File.Exists(sFile));
            Assert.Empty(oCtr.userBehaviourData.sessionDataList);
        }
        [Fact]
        public void ProfileEdit_SendsTheChangedInfo_AndPassesOnTheServersResult()
        {
            string sResult = null;
            ManualResetEvent oEnd = new ManualResetEvent(false);
            UserInfoToServer oToServer = UserMsgToServer.Instance.userInfoToServer;
            UserInfoToServer.UpUserInfoEnd oHandler = s => { sResult = s; oEnd.Set(); };
            oToServer.OnUpUserInfoEnd += oHandler;
            using (Loopback oServer = TestData.Serve((p, b) => "{\"type\":\"addAppUserInfoRes\",\"data\":{\"result\":\"True\"}}"))
            {
                // The profile is first changed locally, then sent. The three null arguments are
                // left unset.
                UserMsgToServer.Instance.userInfo.ChangeUserBaseInfo("小王", "王明", "男", null, null, null);
                oToServer.UpdateUserBaseInfoToServer();
                Tuple<string, string> oRequest = oServer.Next();
                Assert.Equal("/appUser/addAppUserInfo", oRequest.Item1);
                // The body is form style: the JSON follows an addAppUserInfo= prefix, which is cut
                // off before parsing.
                JsonData oData = JsonMapper.ToObject(oRequest.Item2.Substring("addAppUserInfo=".Length))["data"];
                Assert.Equal(TestData.UserId, (string)oData["userId"]);
                Assert.Equal("小王", (string)oData["nickName"]);
                Assert.Equal("王明", (string)oData["realName"]);
                Assert.Equal("男", (string)oData["sex"]);
                Assert.True(oEnd.WaitOne(10000));
            }
            oToServer.OnUpUserInfoEnd -= oHandler;
            // The end event receives the reply's data.result value as a string.
            Assert.Equal("True", sResult);
        }

        [Fact]
        public void ActivationCode_AsksForTheUsersBindingPage_AndShowsIt()
        {
            string sUrl = null;
            ManualResetEvent oShown = new ManualResetEvent(false);
            using (Loopback oServer = TestData.Serve((p, b) => "{\"type\":\"getBindBookUrl\",\"code\":\"0\",\"data\":{\"url\":\"bind.html\"}}"))
            {
                // The callback is passed in with the request and later receives the url field of
                // the reply.
                UserMsgToServer.Instance.userBindBook.SendPost(s => { sUrl = s; oShown.Set(); });
                Assert.Equal(TestData.UserId, (string)TestData.NextRequest(oServer, "getBindBookUrl")["userId"]);
                Assert.True(oShown.WaitOne(10000));
            }
            Assert.Equal("bind.html", sUrl);
        }

        [Fact]
        public void SetSchool_SendsThePickedSchoolForTheUser()
        {
            using (Loopback oServer = TestData.Serve((p, b) => "{\"code\":\"0\"}"))
            {
                // Four place names are passed. The third and fourth are expected to arrive as area
                // and school.
                new SelectSchoolToServer().SendSchoolMsg("北京市", "北京市", "海淀区", "第一小学");
                JsonData oRequest = TestData.NextRequest(oServer, "bindApiPc");
                Assert.Equal(TestData.UserId, (string)oRequest["userId"]);
                Assert.Equal("海淀区", (string)oRequest["area"]);
                Assert.Equal("第一小学", (string)oRequest["school"]);
            }
        }

        [Fact]
        public void ExceptionReport_IsSentBeforeAnyLogin_AndWithTheUserAfterIt()
        {
            using (Loopback oServer = TestData.Serve((p, b) => "{\"type\":\"addException\",\"code\":\"0\"}"))
            {
                // Clearing both the static user id and the held user info gives the state before
                // any login. The report must still be sent.
                UserStaticData.userId = null;
                UserMsgToServer.Instance.SetUserInfo(null);
                ExceptionToServer.Instance.SendExceptionMsgToServer("boom", "at Main()");
                Tuple<string, string> oRequest = oServer.Next();
                Assert.Equal("/api/clientEx/addEx", oRequest.Item1);
                // Unlike the profile update, this body is plain JSON with no prefix, and it
                // carries the stack under exStack.
                Assert.Equal("at Main()", (string)JsonMapper.ToObject(oRequest.Item2)["exStack"]);

                // After logging in again, the same report also carries the user's id and the
                // message under exMessage.
                TestData.LogIn();
                ExceptionToServer.Instance.SendExceptionMsgToServer("boom", "at Main()");
                JsonData oReport = JsonMapper.ToObject(oServer.Next().Item2);
                Assert.Equal(TestData.UserId, (string)oReport["userId"]);
                Assert.Equal("boom", (string)oReport["exMessage"]);
            }
        }
    }
}
