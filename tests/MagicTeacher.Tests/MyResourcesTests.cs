using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using BraneTor;
using BraneTor.UserData;
using LitJson;
using MagicTeacher.MyResources;
using Xunit;

namespace MagicTeacher.Tests
{
    /// <summary>
    /// My Resources: the sync at login, the add/overwrite/move/delete requests, and the store they fill.
    /// </summary>
    public class MyResourcesTests
    {
        /// <summary>
        /// The store, with user 7 logged in and the server reachable.
        /// </summary>
        private static MyResourcesContainer Store()
        {
            TestData.LogIn();
            return MyResourcesContainer.Instance;
        }

        private static string IndexFile()
        {
            return (string)typeof(MyResourcesContainer).GetField("m_ConfigFile", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Store());
        }

        /// <summary>
        /// The book index a previous start saved, read back into the store.
        /// </summary>
        private static MyResourcesContainer SavedIndex(string sBooks)
        {
            FileHelper.WriteJson(IndexFile(), "{\"bookInfo\":[" + sBooks + "]}");
            Store().LoadAllLocalCachedData();
            return Store();
        }

        private static string Book(string sId, string sTime)
        {
            return "{\"bookId\":\"" + sId + "\",\"maxUpdateTime\":\"" + sTime + "\"}";
        }

        private static string Res(int nId, string sTitle, int nType, int nUnit, string sSize = "\"2048\"")
        {
            return "\"" + nId + "\":{\"userResId\":" + nId + ",\"userResTitle\":\"" + sTitle + "\",\"userResUpdateTime\":\"2026-03-01 08:00:00\","
                + "\"userResUrl\":\"http://res.example/7/" + sTitle + "\",\"userId\":7,\"scuId\":" + nUnit + ",\"userResSize\":" + sSize
                + ",\"userResBookCode\":\"B1\",\"userResType\":" + nType + ",\"userResDuration\":12.5,\"userResIsOpen\":2}";
        }

        private static string Unit(int nId, string sName, params string[] arrRes)
        {
            return "\"" + nId + "\":{\"unitName\":\"" + sName + "\"" + (arrRes.Length > 0 ? "," : "") + string.Join(",", arrRes) + "}";
        }

        private static string BookList(string sTime, params string[] arrUnits)
        {
            return "{\"code\":0,\"msg\":\"\",\"data\":{\"bookId\":\"B1\",\"maxUpdateTime\":\"" + sTime + "\",\"unitIds\":{" + string.Join(",", arrUnits) + "}}}";
        }

        private static string TwoResources()
        {
            return BookList("2026-02-02 10:00:00", Unit(11, "Unit 1", Res(501, "a.mp4", 1, 11), Res(502, "b.pptx", 2, 11)), Unit(12, "Unit 2"));
        }

        [Fact]
        public void SyncAtLogin_SendsTheSavedUpdateTimes_ThenLoadsAndCachesTheChangedBook()
        {
            MyResourcesContainer oStore = SavedIndex(Book("B1", "2026-01-01 00:00:00") + "," + Book("B2", "2026-01-05 00:00:00"));
            using (Loopback oServer = TestData.Serve((sPath, sBody) => sPath.EndsWith("getUpdateBooksList")
                ? "{\"code\":0,\"msg\":\"\",\"data\":{\"updatedBookList\":[" + Book("B1", "2026-02-02 10:00:00") + "]}}"
                : TwoResources()))
            {
                AutoResetEvent oEnd = new AutoResetEvent(false);
                GetBookResourceToServer.MyResourcesDataEnd oOnEnd = () => oEnd.Set();
                GetBookResourceToServer.Instance.OnMyResourcesDataEnd += oOnEnd;
                GetMyResourcesToServer.Instance.PrepareData();
                bool bEnded = oEnd.WaitOne(10000);
                GetBookResourceToServer.Instance.OnMyResourcesDataEnd -= oOnEnd;

                JsonData oSent = TestData.NextRequest(oServer, "userRes/getUpdateBooksList");
                Assert.Equal("getUpdateBooksList", (string)oSent["type"]);
                Assert.Equal("7", (string)oSent["userId"]);
                Assert.Equal("B1", (string)oSent["bookInfo"][0]["bookId"]);
                Assert.Equal("2026-01-01 00:00:00", (string)oSent["bookInfo"][0]["maxUpdateTime"]);
                Assert.Equal("2026-01-05 00:00:00", (string)oSent["bookInfo"][1]["maxUpdateTime"]);
                Tuple<string, string> oFetch = oServer.Next();
                Assert.Equal("/api/userRes/getUserResListByBookCode", oFetch.Item1);
                Assert.Equal("B1", (string)JsonMapper.ToObject(oFetch.Item2)["bookId"]);

                Assert.True(bEnded);
                Assert.Equal("2026-02-02 10:00:00", oStore.GetBook("B1").maxUpdateTime);
                Assert.Equal("Unit 1", oStore.GetBook("B1").chapterBeans[0].name);
                Assert.Equal("b.pptx", oStore.GetResBean(502).title);
                Assert.Equal("2026-02-02 10:00:00", (string)oStore.GetBookInfoJson()["bookInfo"][0]["maxUpdateTime"]);
                Assert.True(File.Exists(oStore.GetResourcesDic("B1", "").TrimEnd('/') + ".json"));
            }
        }

        [Fact]
        public void SyncAtLogin_EndsTheRoundWhenTheServerRefuses()
        {
            SavedIndex(Book("B1", "2026-01-01 00:00:00"));
            using (Loopback oServer = TestData.Serve((sPath, sBody) => "{\"code\":1,\"msg\":\"busy\"}"))
            {
                AutoResetEvent oEnd = new AutoResetEvent(false);
                GetBookResourceToServer.MyResourcesDataEnd oOnEnd = () => oEnd.Set();
                GetBookResourceToServer.Instance.OnMyResourcesDataEnd += oOnEnd;
                GetMyResourcesToServer.Instance.PrepareData();
                bool bEnded = oEnd.WaitOne(10000);
                GetBookResourceToServer.Instance.OnMyResourcesDataEnd -= oOnEnd;

                Assert.True(bEnded);
                Assert.Single(oServer.Requests);
            }
        }

        [Fact]
        public void AddUsersRes_RegistersTheUploadedFile_AndTakesTheServersList()
        {
            MyResourcesContainer oStore = SavedIndex(Book("B1", "2026-01-01 00:00:00"));
            using (Loopback oServer = TestData.Serve((sPath, sBody) => BookList("2026-02-03 09:00:00", Unit(11, "Unit 1", Res(503, "c.mp4", 1, 11)))))
            {
                UpLoadInfo oInfo = new UpLoadInfo { sTitle = "c.mp4", sUrl = "http://res.example/7/c.mp4", sSize = "2048", sIsOpen = "2", sResType = "1" };
                AutoResetEvent oDone = new AutoResetEvent(false);
                AdditionMyResourceToServer.AddResourceSuccess oOnSuccess = () => oDone.Set();
                AdditionMyResourceToServer.Instance.OnSuccess += oOnSuccess;
                AdditionMyResourceToServer.Instance.AddResourceInfoFromServer(new List<UpLoadInfo> { oInfo }, "B1", "11");
                bool bDone = oDone.WaitOne(10000);
                AdditionMyResourceToServer.Instance.OnSuccess -= oOnSuccess;

                JsonData oSent = TestData.NextRequest(oServer, "userRes/addUsersRes");
                Assert.Equal("B1", (string)oSent["bookId"]);
                Assert.Equal("c.mp4", (string)oSent["jsonData"][0]["title"]);
                Assert.Equal("http://res.example/7/c.mp4", (string)oSent["jsonData"][0]["url"]);
                Assert.Equal("11", (string)oSent["jsonData"][0]["unitId"]);
                Assert.Equal("1", (string)oSent["jsonData"][0]["resType"]);
                Assert.True(bDone);
                Assert.Equal(11, oStore.GetResBean(503).chapter.id);
                Assert.Equal("2026-02-03 09:00:00", oStore.GetBook("B1").maxUpdateTime);
            }
        }

        [Fact]
        public void AddUsersRes_Refused_ReportsFailureAndKeepsTheStore()
        {
            MyResourcesContainer oStore = SavedIndex(Book("B1", "2026-01-01 00:00:00"));
            oStore.LoadOneBookList("B1", JsonMapper.ToObject(TwoResources()));
            using (Loopback oServer = TestData.Serve((sPath, sBody) => "{\"code\":3,\"msg\":\"full\"}"))
            {
                AutoResetEvent oFailed = new AutoResetEvent(false);
                AdditionMyResourceToServer.AddResourceFail oOnFailure = () => oFailed.Set();
                AdditionMyResourceToServer.Instance.OnFailure += oOnFailure;
                AdditionMyResourceToServer.Instance.AddResourceInfoFromServer(new List<UpLoadInfo> { new UpLoadInfo { sTitle = "c.mp4" } }, "B1", "11");
                bool bFailed = oFailed.WaitOne(10000);
                AdditionMyResourceToServer.Instance.OnFailure -= oOnFailure;

                Assert.True(bFailed);
                Assert.Equal("2026-01-01 00:00:00", oStore.GetBook("B1").maxUpdateTime);
                Assert.NotNull(oStore.GetResBean(501));
            }
        }

        [Fact]
        public void EditUsersRes_GivesTheOverwrittenResourceItsNewUrl()
        {
            MyResourcesContainer oStore = SavedIndex(Book("B1", "2026-01-01 00:00:00"));
            string sReply = BookList("2026-02-04 09:00:00", Unit(11, "Unit 1", Res(501, "a.mp4", 1, 11).Replace("/7/a.mp4", "/7/new/a.mp4")));
            using (Loopback oServer = TestData.Serve((sPath, sBody) => sReply))
            {
                UpLoadInfo oInfo = new UpLoadInfo { sResId = "501", sUrl = "http://res.example/7/new/a.mp4", sSize = "4096", sResType = "1", bIsCover = true };
                AutoResetEvent oDone = new AutoResetEvent(false);
                RenewalBooksToServer.RenewSuccess oOnSuccess = () => oDone.Set();
                RenewalBooksToServer.Instance.OnSuccess += oOnSuccess;
                RenewalBooksToServer.Instance.GetUpdateInfoFromServer(new List<UpLoadInfo> { oInfo }, "B1");
                bool bDone = oDone.WaitOne(10000);
                RenewalBooksToServer.Instance.OnSuccess -= oOnSuccess;

                JsonData oSent = TestData.NextRequest(oServer, "userRes/editUsersRes");
                Assert.Equal("501", (string)oSent["jsonData"][0]["resId"]);
                Assert.Equal("http://res.example/7/new/a.mp4", (string)oSent["jsonData"][0]["url"]);
                Assert.True(bDone);
                Assert.Equal("http://res.example/7/new/a.mp4", oStore.GetResBean(501).sourceUrl);
            }
        }

        [Fact]
        public void ChangeUsersRes_MovesTheResourceToTheChosenUnit()
        {
            MyResourcesContainer oStore = SavedIndex(Book("B1", "2026-01-01 00:00:00"));
            oStore.LoadOneBookList("B1", JsonMapper.ToObject(TwoResources()));
            string sReply = BookList("2026-02-05 09:00:00", Unit(11, "Unit 1", Res(502, "b.pptx", 2, 11)), Unit(12, "Unit 2", Res(501, "a.mp4", 1, 12)));
            using (Loopback oServer = TestData.Serve((sPath, sBody) => sReply))
            {
                AutoResetEvent oDone = new AutoResetEvent(false);
                ChangeMyResourceToServer.ChangeMyResourceSuccess oOnSuccess = () => oDone.Set();
                ChangeMyResourceToServer.Instance.OnSuccess += oOnSuccess;
                ChangeMyResourceToServer.Instance.ChangeInfoFromServer(new List<ChangeInfo> { new ChangeInfo { sResId = "501", sBookId = "B1", sUnitId = "12" } }, "B1");
                bool bDone = oDone.WaitOne(10000);
                ChangeMyResourceToServer.Instance.OnSuccess -= oOnSuccess;

                JsonData oSent = TestData.NextRequest(oServer, "userRes/changeUsersRes");
                Assert.Equal("B1", (string)oSent["bookId"]);
                Assert.Equal("501", (string)oSent["jsonData"][0]["resId"]);
                Assert.Equal("12", (string)oSent["jsonData"][0]["unitId"]);
                Assert.True(bDone);
                Assert.Equal(12, oStore.GetResBean(501).chapter.id);
                Assert.Equal(oStore.GetResourcesDic("B1", "12") + "a.mp4", oStore.GetResourceFile(oStore.GetResBean(501)));
                Assert.Empty(oServer.Requests);
            }
        }

        [Fact]
        public void DelUsersRes_DropsTheResourceFromTheStore()
        {
            MyResourcesContainer oStore = SavedIndex(Book("B1", "2026-01-01 00:00:00"));
            oStore.LoadOneBookList("B1", JsonMapper.ToObject(TwoResources()));
            using (Loopback oServer = TestData.Serve((sPath, sBody) => BookList("2026-02-06 09:00:00", Unit(11, "Unit 1", Res(501, "a.mp4", 1, 11)))))
            {
                AutoResetEvent oDone = new AutoResetEvent(false);
                RemoveMyResourceToServer.RemoveMyResourceSuccess oOnSuccess = () => oDone.Set();
                RemoveMyResourceToServer.Instance.OnSuccess += oOnSuccess;
                RemoveMyResourceToServer.Instance.DeleteUpdateInfoFromServer("502", "B1");
                bool bDone = oDone.WaitOne(10000);
                RemoveMyResourceToServer.Instance.OnSuccess -= oOnSuccess;

                Assert.Equal("502", (string)TestData.NextRequest(oServer, "userRes/delUsersRes")["userResIds"]);
                Assert.True(bDone);
                Assert.Null(oStore.GetResBean(502));
                Assert.NotNull(oStore.GetResBean(501));
            }
        }

        [Fact]
        public void Store_ParsesABookList_AndAReloadReplacesIt()
        {
            MyResourcesContainer oStore = SavedIndex(Book("B1", "2026-01-01 00:00:00"));
            oStore.LoadOneBookList("B1", JsonMapper.ToObject(TwoResources()));
            oStore.LoadOneBookList("B1", JsonMapper.ToObject(BookList("2026-02-07 09:00:00", Unit(11, "Unit 1", Res(501, "a.mp4", 1, 11, "3072.5")))));

            MyResourcesBookBean oBook = oStore.GetBook("B1");
            Assert.Single(oBook.chapterBeans);
            MyResourcesBean oRes = oStore.GetChapterById(11).resourcesBeanBeans[0];
            Assert.Equal(501, oRes.resourcesId);
            Assert.Equal(3072.5, oRes.size);
            Assert.Equal(12.5, oRes.videoDuration);
            Assert.Equal(MyResourcesElementType.Microlecture, oStore.GetResourcesType(oRes.type));
            Assert.Equal(MyResourcesElementType.CompanionPPT, oStore.GetResourcesType(2));
            Assert.Equal(MyResourcesElementType.None, oStore.GetResourcesType(3));
            Assert.Null(oStore.GetResBean(502));
            Assert.Equal(oStore.GetResourcesDic("B1", "11") + "a.stmp", MyResourcesContainer.GetResourceStampFile(oRes));
            Assert.Null(oStore.GetBook("B9"));
        }

        [Fact]
        public void Store_Index_KeepsSavedTimes_AndTakesUpdatesOnlyForKnownBooks()
        {
            MyResourcesContainer oStore = SavedIndex(Book("B1", "2026-01-01 00:00:00"));
            Assert.Equal("2026-01-01 00:00:00", oStore.GetBook("B1").maxUpdateTime);

            oStore.UpdateBookInfoFromServer(JsonMapper.ToObject("[" + Book("B1", "2026-02-08 09:00:00") + "," + Book("B9", "2026-02-08 09:00:00") + "]"));
            Assert.Equal(new List<string> { "B1" }, oStore.GetUpdateBookIds());
            Assert.Null(oStore.GetBook("B9"));

            oStore.LoadAllLocalCachedData();
            Assert.Equal("2026-02-08 09:00:00", oStore.GetBook("B1").maxUpdateTime);
            Assert.Empty(oStore.GetUpdateBookIds());
        }

        [Fact]
        public void ElementType_TakesLowerCaseExtensionsWithoutTheDot()
        {
            MyResourcesContainer oStore = Store();
            Assert.Equal(MyResourcesElementType.CompanionPPT, oStore.GetElementType("ppt"));
            Assert.Equal(MyResourcesElementType.CompanionPPT, oStore.GetElementType("pptx"));
            Assert.Equal(MyResourcesElementType.Microlecture, oStore.GetElementType("mp4"));
            Assert.Equal(MyResourcesElementType.Microlecture, oStore.GetElementType("avi"));
            Assert.Equal(MyResourcesElementType.Microlecture, oStore.GetElementType("wmv"));
            Assert.Equal(MyResourcesElementType.None, oStore.GetElementType("MP4"));
            Assert.Equal(MyResourcesElementType.None, oStore.GetElementType(".ppt"));
            Assert.Equal(MyResourcesElementType.None, oStore.GetElementType("pdf"));
        }
    }
}
