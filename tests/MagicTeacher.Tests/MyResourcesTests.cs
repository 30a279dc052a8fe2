/*
 * Exercises the My Resources store and its server requests against a loopback HTTP server. Each
 * test logs user 7 in, usually seeds the store's saved book index on disk, and points the program
 * at a Loopback that answers from a lambda. It then starts one request singleton, waits for its
 * success or end event with a ten-second limit, and checks both the JSON body the server received
 * and what the store now holds. The string builders (Book, Res, Unit, BookList) produce the
 * server's JSON in the shape the store parses. The store and the request classes are process-wide
 * singletons, so state carries between tests unless SavedIndex reloads it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using BraneTor;
using BraneTor.UserData;
using LitJson;
using MagicTeacher.Models.Utils.Beans;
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
            // Logging in on each call also marks the server as reachable, so a test that switched
            // the program offline is online again before the store is used.
            TestData.LogIn();
            return MyResourcesContainer.Instance;
        }

        private static string IndexFile()
        {
            // The index file's path is a private instance field, read by reflection so tests can
            // overwrite the file the store loads.
            return (string)typeof(MyResourcesContainer).GetField("m_ConfigFile", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Store());
        }

        /// <summary>
        /// The book index a previous start saved, read back into the store.
        /// </summary>
        private static MyResourcesContainer SavedIndex(string sBooks)
        {
            // Writes the index in the shape GetBookInfoJson returns: an object whose bookInfo
            // array holds one bookId/maxUpdateTime entry per book; sBooks is the comma-joined
            // entries, e.g. Book("B1", ...) + "," + Book("B2", ...).
            FileHelper.WriteJson(IndexFile(), "{\"bookInfo\":[" + sBooks + "]}");
            // Reloading makes the store replace whatever earlier tests left in it with this index.
            Store().LoadAllLocalCachedData();
            return Store();
        }

        /// <summary>
        /// Runs oStart with a handler of type T attached through oAttach, and detaches it again:
        /// true when the handler ran within ten seconds.
        /// </summary>
        private static bool Raised<T>(Action<T> oAttach, Action<T> oDetach, Action oStart) where T : Delegate
        {
            ManualResetEvent oRaised = new ManualResetEvent(false);
            Action oSet = () => oRaised.Set();
            // Builds a handler of the event's own delegate type from a parameterless lambda, so
            // one helper serves every event whose handler takes no arguments.
            T oHandler = (T)Delegate.CreateDelegate(typeof(T), oSet.Target, oSet.Method);
            // The handler is attached before oStart runs, so an event raised synchronously inside
            // oStart is still caught.
            oAttach(oHandler);
            oStart();
            // WaitOne returns false on timeout; detaching afterwards keeps handlers from piling up
            // on the shared singletons across tests.
            bool bRaised = oRaised.WaitOne(10000);
            oDetach(oHandler);
            return bRaised;
        }

        /// <summary>
        /// The sync at login: true when its round ends within ten seconds.
        /// </summary>
        private static bool RoundEnds()
        {
            // The round is started on GetMyResourcesToServer but its end is raised by
            // GetBookResourceToServer, so the handler goes on the latter.
            return Raised<GetBookResourceToServer.MyResourcesDataEnd>(h => GetBookResourceToServer.Instance.OnMyResourcesDataEnd += h,
                h => GetBookResourceToServer.Instance.OnMyResourcesDataEnd -= h, () => GetMyResourcesToServer.Instance.PrepareData());
        }

        /// <summary>
        /// How an upload's registration ends (true: registered), or null when it does not end
        /// within ten seconds. It runs on a worker thread, as an upload does.
        /// </summary>
        private static bool? Registered(UpLoadInfo oInfo)
        {
            // Stays null if the callback never runs within the wait, which tells "no answer" apart
            // from a false result.
            bool? bResult = null;
            ManualResetEvent oEnd = new ManualResetEvent(false);
            // The callback stores the result and then signals, so the value is set before the wait
            // below returns.
            ThreadPool.QueueUserWorkItem(o => MyResourcesContainer.Instance.RegisterUpload(oInfo, b => { bResult = b; oEnd.Set(); }));
            oEnd.WaitOne(10000);
            return bResult;
        }

        /// <summary>
        /// A book index entry, in the shape both the saved index and the update-list reply use.
        /// </summary>
        private static string Book(string sId, string sTime)
        {
            return "{\"bookId\":\"" + sId + "\",\"maxUpdateTime\":\"" + sTime + "\"}";
        }

        /// <summary>
        /// One resource entry keyed by its id, as it sits inside a unit: Res(501, "a.mp4", 1, 11)
        /// gives "501":{"userResId":501,...,"scuId":11,...}. The size defaults to the JSON string
        /// "2048" and can be given as a bare number such as 3072.5, so the parser is tried with
        /// both forms.
        /// </summary>
        internal static string Res(int nId, string sTitle, int nType, int nUnit, string sSize = "\"2048\"")
        {
            return "\"" + nId + "\":{\"userResId\":" + nId + ",\"userResTitle\":\"" + sTitle + "\",\"userResUpdateTime\":\"2026-03-01 08:00:00\","
                + "\"userResUrl\":\"http://res.example/7/" + sTitle + "\",\"userId\":7,\"scuId\":" + nUnit + ",\"userResSize\":" + sSize
                + ",\"userResBookCode\":\"B1\",\"userResType\":" + nType + ",\"userResDuration\":12.5,\"userResIsOpen\":2}";
        }

        /// <summary>
        /// A unit keyed by id, with its name and its resource entries as further members of the
        /// same object; the comma after the name is added only when there are resources, so
        /// Unit(12, "Unit 2") gives "12":{"unitName":"Unit 2"}.
        /// </summary>
        internal static string Unit(int nId, string sName, params string[] arrRes)
        {
            return "\"" + nId + "\":{\"unitName\":\"" + sName + "\"" + (arrRes.Length > 0 ? "," : "") + string.Join(",", arrRes) + "}";
        }

        /// <summary>
        /// The server's reply for one book: code 0, then data with bookId B1, the book's new
        /// maxUpdateTime and its units under unitIds.
        /// </summary>
        private static string BookList(string sTime, params string[] arrUnits)
        {
            return "{\"code\":0,\"msg\":\"\",\"data\":{\"bookId\":\"B1\",\"maxUpdateTime\":\"" + sTime + "\",\"unitIds\":{" + string.Join(",", arrUnits) + "}}}";
        }

        private static string TwoResources()
        {
            // Book B1 with unit 11 holding resources 501 (type 1, a video) and 502 (type 2, a
            // PPT), plus an empty unit 12.
            return BookList("2026-02-02 10:00:00", Unit(11, "Unit 1", Res(501, "a.mp4", 1, 11), Res(502, "b.pptx", 2, 11)), Unit(12, "Unit 2"));
        }

        [Fact]
        public void SyncAtLogin_SendsTheSavedUpdateTimes_ThenLoadsAndCachesTheChangedBook()
        {
            // The saved index lists B1 and B2, and the server reports only B1 as changed, so only
            // one book fetch should follow.
            MyResourcesContainer oStore = SavedIndex(Book("B1", "2026-01-01 00:00:00") + "," + Book("B2", "2026-01-05 00:00:00"));
            // The loopback answers the update query with the changed B1 entry, and every other
            // request with the two-resource list.
            using (Loopback oServer = TestData.Serve((sPath, sBody) => sPath.EndsWith("getUpdateBooksList")
                ? "{\"code\":0,\"msg\":\"\",\"data\":{\"updatedBookList\":[" + Book("B1", "2026-02-02 10:00:00") + "]}}"
                : TwoResources()))
            {
                // Waiting for the round first means both requests are recorded before they are
                // read back in order below.
                bool bEnded = RoundEnds();

                // The first request must be the update query, carrying the user id and each saved
                // book's time in index order.
                JsonData oSent = TestData.NextRequest(oServer, "userRes/getUpdateBooksList");
                Assert.Equal("getUpdateBooksList", (string)oSent["type"]);
                Assert.Equal("7", (string)oSent["userId"]);
                Assert.Equal("B1", (string)oSent["bookInfo"][0]["bookId"]);
                Assert.Equal("2026-01-01 00:00:00", (string)oSent["bookInfo"][0]["maxUpdateTime"]);
                Assert.Equal("2026-01-05 00:00:00", (string)oSent["bookInfo"][1]["maxUpdateTime"]);
                // The second request is the fetch for the changed book alone.
                Tuple<string, string> oFetch = oServer.Next();
                Assert.Equal("/api/userRes/getUserResListByBookCode", oFetch.Item1);
                Assert.Equal("B1", (string)JsonMapper.ToObject(oFetch.Item2)["bookId"]);

                Assert.True(bEnded);
                // Once the round has ended, the store holds B1's new time, its parsed units and
                // resources, and the index JSON carries the new time.
                Assert.Equal("2026-02-02 10:00:00", oStore.GetBook("B1").maxUpdateTime);
                Assert.Equal("Unit 1", oStore.GetBook("B1").chapterBeans[0].name);
                Assert.Equal("b.pptx", oStore.GetResBean(502).title);
                Assert.Equal("2026-02-02 10:00:00", (string)oStore.GetBookInfoJson()["bookInfo"][0]["maxUpdateTime"]);
                // The book's list is cached on disk next to its resource folder: the folder for an
                // empty unit id, with its trailing slash dropped and ".json" appended.
                Assert.True(File.Exists(oStore.GetResourcesDic("B1", "").TrimEnd('/') + ".json"));
            }
        }

        [Fact]
        public void SyncAtLogin_EndsTheRoundWhenTheServerRefusesOrAReplyFails()
        {
            SavedIndex(Book("B1", "2026-01-01 00:00:00"));
            string sUpdated = "{\"code\":0,\"msg\":\"\",\"data\":{\"updatedBookList\":[" + Book("B1", "2026-02-02 10:00:00") + "]}}";
            // Refused, empty and unparsable answers to the update query, then a failed book fetch.
            foreach (string[] arrReplies in new[] { new[] { "{\"code\":1,\"msg\":\"busy\"}" }, new[] { "" }, new[] { "busy" }, new[] { sUpdated, "" } })
            {
                // nReply steps through arrReplies so each request gets the next reply. In the last
                // case the update query gets a changed book and the book fetch then gets an empty
                // body.
                int nReply = 0;
                using (Loopback oServer = TestData.Serve((sPath, sBody) => arrReplies[nReply++]))
                {
                    // Every failure still ends the round, and the request count equals the number
                    // of replies, so nothing is retried or sent after a failure.
                    Assert.True(RoundEnds());
                    Assert.Equal(arrReplies.Length, oServer.Requests.Count);
                }
            }
        }

        [Fact]
        public void AddUsersRes_RegistersTheUploadedFile_AndTakesTheServersList()
        {
            MyResourcesContainer oStore = SavedIndex(Book("B1", "2026-01-01 00:00:00"));
            // Whatever the request, the server answers with B1's new list, holding the added
            // resource 503 in unit 11.
            using (Loopback oServer = TestData.Serve((sPath, sBody) => BookList("2026-02-03 09:00:00", Unit(11, "Unit 1", Res(503, "c.mp4", 1, 11)))))
            {
                UpLoadInfo oInfo = new UpLoadInfo { sTitle = "c.mp4", sUrl = "http://res.example/7/c.mp4", sSize = "2048", sIsOpen = "2", sResType = "1" };
                // The upload's fields go under jsonData, with the unit id passed in as its own
                // argument; the store is expected to hold the new resource once success has fired.
                bool bDone = Raised<AdditionMyResourceToServer.AddResourceSuccess>(h => AdditionMyResourceToServer.Instance.OnSuccess += h,
                    h => AdditionMyResourceToServer.Instance.OnSuccess -= h,
                    () => AdditionMyResourceToServer.Instance.AddResourceInfoFromServer(new List<UpLoadInfo> { oInfo }, "B1", "11"));

                JsonData oSent = TestData.NextRequest(oServer, "userRes/addUsersRes");
                Assert.Equal("B1", (string)oSent["bookId"]);
                Assert.Equal("c.mp4", (string)oSent["jsonData"][0]["title"]);
                Assert.Equal("http://res.example/7/c.mp4", (string)oSent["jsonData"][0]["url"]);
                Assert.Equal("11", (string)oSent["jsonData"][0]["unitId"]);
                Assert.Equal("1", (string)oSent["jsonData"][0]["resType"]);
                Assert.True(bDone);
                // Resource 503 exists only in the server's reply, so its unit and the book's new
                // time come from that list and not from the UpLoadInfo.
                Assert.Equal(11, oStore.GetResBean(503).chapter.id);
                Assert.Equal("2026-02-03 09:00:00", oStore.GetBook("B1").maxUpdateTime);
            }
        }

        [Fact]
        public void UploadRegistration_RefusedOrOffline_EndsRefused_FreesTheNextAndKeepsTheStore()
        {
            MyResourcesContainer oStore = SavedIndex(Book("B1", "2026-01-01 00:00:00"));
            // Seeding B1's two resources lets the test see that a refusal leaves them in place.
            oStore.LoadOneBookList("B1", JsonMapper.ToObject(TwoResources()));
            // Every request is refused with a nonzero code.
            using (Loopback oServer = TestData.Serve((sPath, sBody) => "{\"code\":3,\"msg\":\"full\"}"))
            {
                UpLoadInfo oInfo = new UpLoadInfo { sTitle = "c.mp4", sBookId = "B1", sUnitId = "11" };
                // Online, the registration reaches the server and is refused.
                bool? bRefused = Registered(oInfo);
                // Offline nothing is sent and no reply comes.
                typeof(StartNetworkingSorting).GetProperty("isSuccess").SetValue(StartNetworkingSorting.Instance, false);
                bool? bOffline = Registered(oInfo);
                // Back online, so the third registration below goes to the server again.
                TestData.Online();

                Assert.False(bRefused);
                Assert.False(bOffline);
                // A third registration still ends refused rather than timing out, so neither
                // earlier failure left it blocked.
                Assert.False(Registered(oInfo));
                // The first and the last registration reach the server.
                Assert.Equal("B1", (string)TestData.NextRequest(oServer, "userRes/addUsersRes")["bookId"]);
                // After the first request is taken, exactly one remains, the third's, so the
                // offline call sent nothing.
                Assert.Single(oServer.Requests);
                // A refused registration changes neither the book's time nor its resources.
                Assert.Equal("2026-01-01 00:00:00", oStore.GetBook("B1").maxUpdateTime);
                Assert.NotNull(oStore.GetResBean(501));
            }
        }

        [Fact]
        public void EditUsersRes_GivesTheOverwrittenResourceItsNewUrl()
        {
            MyResourcesContainer oStore = SavedIndex(Book("B1", "2026-01-01 00:00:00"));
            // The reply is B1's list with resource 501's url moved under /new/, where the
            // overwriting file now lives.
            string sReply = BookList("2026-02-04 09:00:00", Unit(11, "Unit 1", Res(501, "a.mp4", 1, 11).Replace("/7/a.mp4", "/7/new/a.mp4")));
            using (Loopback oServer = TestData.Serve((sPath, sBody) => sReply))
            {
                // The info names the existing resource 501 by sResId and carries the new url and
                // size, with bIsCover set.
                UpLoadInfo oInfo = new UpLoadInfo { sResId = "501", sUrl = "http://res.example/7/new/a.mp4", sSize = "4096", sResType = "1", bIsCover = true };
                bool bDone = Raised<RenewalBooksToServer.RenewSuccess>(h => RenewalBooksToServer.Instance.OnSuccess += h, h => RenewalBooksToServer.Instance.OnSuccess -= h,
                    () => RenewalBooksToServer.Instance.GetUpdateInfoFromServer(new List<UpLoadInfo> { oInfo }, "B1"));

                JsonData oSent = TestData.NextRequest(oServer, "userRes/editUsersRes");
                Assert.Equal("501", (string)oSent["jsonData"][0]["resId"]);
                Assert.Equal("http://res.example/7/new/a.mp4", (string)oSent["jsonData"][0]["url"]);
                Assert.True(bDone);
                // The stored url comes from the server's returned list.
                Assert.Equal("http://res.example/7/new/a.mp4", oStore.GetResBean(501).sourceUrl);
            }
        }

        [Fact]
        public void ChangeUsersRes_MovesTheResourceToTheChosenUnit()
        {
            MyResourcesContainer oStore = SavedIndex(Book("B1", "2026-01-01 00:00:00"));
            oStore.LoadOneBookList("B1", JsonMapper.ToObject(TwoResources()));
            // The reply moves 501 to unit 12 and leaves 502 in unit 11.
            string sReply = BookList("2026-02-05 09:00:00", Unit(11, "Unit 1", Res(502, "b.pptx", 2, 11)), Unit(12, "Unit 2", Res(501, "a.mp4", 1, 12)));
            using (Loopback oServer = TestData.Serve((sPath, sBody) => sReply))
            {
                // A refused move drops its caller's handler, so this success does not run it.
                bool bRefusedRan = false;
                ChangeMyResourceToServer.Instance.OnSuccess += () => bRefusedRan = true;
                // ClientPostResult is fed a refusal (code 1) directly, so no request reaches the
                // loopback; bRefusedRan is checked after the later success.
                ChangeMyResourceToServer.Instance.ClientPostResult("{\"code\":1,\"msg\":\"no\"}");
                bool bDone = Raised<ChangeMyResourceToServer.ChangeMyResourceSuccess>(h => ChangeMyResourceToServer.Instance.OnSuccess += h,
                    h => ChangeMyResourceToServer.Instance.OnSuccess -= h,
                    () => ChangeMyResourceToServer.Instance.ChangeInfoFromServer(new List<ChangeInfo> { new ChangeInfo { sResId = "501", sBookId = "B1", sUnitId = "12" } }, "B1"));

                JsonData oSent = TestData.NextRequest(oServer, "userRes/changeUsersRes");
                Assert.Equal("B1", (string)oSent["bookId"]);
                Assert.Equal("501", (string)oSent["jsonData"][0]["resId"]);
                Assert.Equal("12", (string)oSent["jsonData"][0]["unitId"]);
                Assert.True(bDone);
                Assert.False(bRefusedRan);
                Assert.Equal(12, oStore.GetResBean(501).chapter.id);
                // The resource's file path follows it to the new unit's folder, followed by its
                // title.
                Assert.Equal(oStore.GetResourcesDic("B1", "12") + "a.mp4", oStore.GetResourceFile(oStore.GetResBean(501)));
                // The move sends one request, and the list in its reply is loaded without a
                // further fetch.
                Assert.Empty(oServer.Requests);
            }
        }

        [Fact]
        public void DelUsersRes_DropsTheResourceFromTheStore()
        {
            MyResourcesContainer oStore = SavedIndex(Book("B1", "2026-01-01 00:00:00"));
            oStore.LoadOneBookList("B1", JsonMapper.ToObject(TwoResources()));
            // The reply keeps only resource 501 in B1.
            using (Loopback oServer = TestData.Serve((sPath, sBody) => BookList("2026-02-06 09:00:00", Unit(11, "Unit 1", Res(501, "a.mp4", 1, 11)))))
            {
                // A refused delete drops its caller's handler, so this success does not run it.
                bool bRefusedRan = false;
                RemoveMyResourceToServer.Instance.OnSuccess += () => bRefusedRan = true;
                RemoveMyResourceToServer.Instance.ClientPostResult("{\"code\":1,\"msg\":\"no\"}");
                bool bDone = Raised<RemoveMyResourceToServer.RemoveMyResourceSuccess>(h => RemoveMyResourceToServer.Instance.OnSuccess += h,
                    h => RemoveMyResourceToServer.Instance.OnSuccess -= h, () => RemoveMyResourceToServer.Instance.DeleteUpdateInfoFromServer("502", "B1"));

                // The deleted ids go as one string under userResIds.
                Assert.Equal("502", (string)TestData.NextRequest(oServer, "userRes/delUsersRes")["userResIds"]);
                Assert.True(bDone);
                Assert.False(bRefusedRan);
                Assert.Null(oStore.GetResBean(502));
                Assert.NotNull(oStore.GetResBean(501));
            }
        }

        [Fact]
        public void Store_ParsesABookList_AndAReloadReplacesIt()
        {
            MyResourcesContainer oStore = SavedIndex(Book("B1", "2026-01-01 00:00:00"));
            oStore.LoadOneBookList("B1", JsonMapper.ToObject(TwoResources()));
            // The second load of B1 has only unit 11 and resource 501, with a bare numeric size.
            // It replaces the first load instead of merging with it, so unit 12 and resource 502
            // are gone.
            oStore.LoadOneBookList("B1", JsonMapper.ToObject(BookList("2026-02-07 09:00:00", Unit(11, "Unit 1", Res(501, "a.mp4", 1, 11, "3072.5")))));

            MyResourcesBookBean oBook = oStore.GetBook("B1");
            Assert.Single(oBook.chapterBeans);
            MyResourcesBean oRes = oStore.GetChapterById(11).resourcesBeanBeans[0];
            Assert.Equal(501, oRes.resourcesId);
            // A size sent as a bare number keeps its fraction, and the duration 12.5 comes from
            // every Res entry.
            Assert.Equal(3072.5, oRes.size);
            Assert.Equal(12.5, oRes.videoDuration);
            // Type codes map as 1 to Microlecture and 2 to CompanionPPT, and any other code, such
            // as 3, to None.
            Assert.Equal(MyResourcesElementType.Microlecture, oStore.GetResourcesType(oRes.type));
            Assert.Equal(MyResourcesElementType.CompanionPPT, oStore.GetResourcesType(2));
            Assert.Equal(MyResourcesElementType.None, oStore.GetResourcesType(3));
            Assert.Null(oStore.GetResBean(502));
            // The stamp file sits in the resource's unit folder, with the title's extension
            // replaced by .stmp: a.mp4 gives a.stmp.
            Assert.Equal(oStore.GetResourcesDic("B1", "11") + "a.stmp", MyResourcesContainer.GetResourceStampFile(oRes));
            // A book the store does not hold gives null.
            Assert.Null(oStore.GetBook("B9"));
        }

        [Fact]
        public void Store_Index_SavesNoBooksAsAnEmptyList_TakesNewCatalogueBooks_KeepsSavedTimes_AndUpdatesOnlyHeldBooks()
        {
            // A first start with no books in the catalogue, then a start after book B8 joined it.
            List<BookBean> oCatalogue = BookInfoList.GetInstance().bookList;
            // The catalogue is process-wide, so a copy is kept and restored in finally for the
            // other tests.
            List<BookBean> oKept = new List<BookBean>(oCatalogue);
            try
            {
                oCatalogue.Clear();
                // With the index file deleted and the catalogue empty, the load starts from
                // nothing and saves no books.
                File.Delete(IndexFile());
                Store().LoadAllLocalCachedData();
                // The second load sees B8 newly in the catalogue.
                oCatalogue.Add(new BookBean("B8", "八年级上"));
                Store().LoadAllLocalCachedData();
            }
            finally
            {
                oCatalogue.Clear();
                oCatalogue.AddRange(oKept);
            }
            // B8 is taken in with "0000-00-00 00:00:00" as its time and is first in the index
            // JSON, and it stays in the store after the catalogue is restored.
            Assert.Equal("0000-00-00 00:00:00", Store().GetBook("B8").maxUpdateTime);
            Assert.Equal("B8", (string)Store().GetBookInfoJson()["bookInfo"][0]["bookId"]);

            MyResourcesContainer oStore = SavedIndex(Book("B1", "2026-01-01 00:00:00"));
            // Loading a saved index keeps the saved time for a book it lists.
            Assert.Equal("2026-01-01 00:00:00", oStore.GetBook("B1").maxUpdateTime);

            // The server reports B1 and B9, but only B1 is held, so only B1 is marked for update
            // and B9 is not added.
            oStore.UpdateBookInfoFromServer(JsonMapper.ToObject("[" + Book("B1", "2026-02-08 09:00:00") + "," + Book("B9", "2026-02-08 09:00:00") + "]"));
            Assert.Equal(new List<string> { "B1" }, oStore.GetUpdateBookIds());
            Assert.Null(oStore.GetBook("B9"));

            // After a reload, B1 carries the server's time and no book is left marked for update.
            oStore.LoadAllLocalCachedData();
            Assert.Equal("2026-02-08 09:00:00", oStore.GetBook("B1").maxUpdateTime);
            Assert.Empty(oStore.GetUpdateBookIds());
        }

        [Fact]
        public void ElementType_TakesLowerCaseExtensionsWithoutTheDot()
        {
            // Matching is on the exact extension: lowercase and without a dot, so "MP4" and ".ppt"
            // give None, as does an unlisted "pdf".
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
