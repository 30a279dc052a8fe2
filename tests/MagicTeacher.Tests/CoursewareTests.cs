/*
 * Tests the courseware layer end to end through its singletons, with a Loopback HTTP server
 * standing in for every remote address and real TCP sockets for the player link. LoadCatalogue is
 * the shared setup. It feeds a grade and unit reply first, then starts the book-config fetch,
 * waits for the book-message event and returns the body of the config post. The book, search and
 * player singletons keep their state between tests, and the courseware cache folder is shared too.
 * That is why tests that read books call LoadCatalogue themselves rather than rely on an earlier
 * test. Download, search and player tests wait on events raised from other threads, with 15-second
 * limits.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using BraneTor;
using Download;
using MagicTeacher;
using MagicTeacher.Models.Utils.Beans;
using Xunit;

namespace MagicTeacher.Tests
{
    // The courseware part below the views: catalogue, download queue, player socket, search,
    // scan lookup and the courseware cache, in the shared temp data folder.
    public class CoursewareTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test starts from a fresh login
        /// through TestData.
        /// </summary>
        public CoursewareTests()
        {
            TestData.LogIn();
        }

        // Answers from a table of bodies by path (a null body is a 404), an unknown path getting an empty body; the program is pointed at it.
        static Loopback Serve(Dictionary<string, string> oBodies)
        {
            // The table is read when each request arrives, not copied. Entries added after Serve
            // returns, as LoadCatalogue does once the port is known, are still answered. Dispose
            // the returned server to stop it.
            return TestData.Serve((sPath, sBody) => { string s; return oBodies.TryGetValue(sPath, out s) ? s : ""; });
        }

        static string Base(Loopback oServer)
        {
            return oServer.Url.TrimEnd('/');
        }

        /// <summary>
        /// Two grade volumes whose ids match the two book-config entries in LoadCatalogue. The
        /// first holds unit u1; the second has an empty unit list.
        /// </summary>
        const string GradeReply = "{\"type\":\"getCourseUnitList\",\"code\":\"0\",\"data\":{\"maxUpdateTime\":\"2020-01-01 00:00:00\",\"list\":{" +
            "\"gradeVolumes\":[{\"bookId\":\"torravio-sx-1-1\",\"name\":\"一年级上册\"},{\"bookId\":\"torravio-sx-1-2\",\"name\":\"一年级下册\"}]," +
            "\"unitLists\":{\"torravio-sx-1-1\":[{\"unitId\":\"u1\",\"name\":\"第一单元\"}],\"torravio-sx-1-2\":[]}}}}";

        /// <summary>
        /// Builds one courseware entry. sExtra is pasted in raw before the closing brace, so it
        /// must begin with a comma. The url is formed from the scene name.
        /// </summary>
        static string Item(string sName, string sScene, string sPage, string sExtra = "")
        {
            return "{\"nameMsg\":\"" + sName + "\",\"sceneID\":\"" + sScene + "\",\"AR\":\"true\",\"isVideo\":\"false\",\"isFree\":\"true\"," +
                "\"page\":\"" + sPage + "\",\"url\":\"http://127.0.0.1:1/" + sScene + ".b\",\"versionNum\":\"1\",\"order\":\"1\"" + sExtra + "}";
        }

        /// <summary>
        /// Unit u1 holds entry "1", a page-3 item with a realCode; entry "2", an empty array; and
        /// entry "3", whose page "12，13" uses a full-width comma that the scan test relies on being
        /// split.
        /// </summary>
        static readonly string BookJson = "{\"bookName\":\"一年级上册\",\"bookId\":\"torravio-sx-1-1\",\"timestamp\":\"1\",\"chapters\":{\"u1\":{" +
            "\"1\":" + Item("数一数", "s1", "3", ",\"realCode\":\"01-1101-1-1\"") + ",\"2\":[],\"3\":" + Item("比多少", "s2", "12，13") +
            ",\"capterName\":\"第一单元\"}}}";

        static string LoadCatalogue()
        {
            // The grade reply goes in first so the books and units exist before their book files
            // are fetched.
            GradeUnitToServer.Instance.ClientPostResult(GradeReply);
            // The first book's file is named otherwise than its id; the second book's file is refused.
            Dictionary<string, string> oBodies = new Dictionary<string, string> { { "/books/1-1.json", BookJson }, { "/books/1-2.json", null } };
            // Only the two book files are known here; the config path is added once the server's
            // port is known.
            using (Loopback oServer = Serve(oBodies))
            using (ManualResetEvent oDone = new ManualResetEvent(false))
            {
                // The config reply must contain the server's own URL, so it can only be built
                // after the server has started.
                oBodies["/getPcBookConfig"] = "[{\"pub_name\":\"torravio-sx-1-1\",\"pub_url\":\"" + Base(oServer) + "/books/1-1.json\"}," +
                    "{\"pub_name\":\"torravio-sx-1-2\",\"pub_url\":\"" + Base(oServer) + "/books/1-2.json\"}]";
                // The handler is subscribed before Start so an end raised quickly is not missed.
                // It is removed afterwards because the singleton outlives this test.
                GetCoursewareToServer.BookMsgWaiting oEnd = () => oDone.Set();
                GetCoursewareToServer.Instance.OnBookMsgWaitingRes += oEnd;
                GetCoursewareToServer.Instance.Start();
                Assert.True(oDone.WaitOne(15000));
                GetCoursewareToServer.Instance.OnBookMsgWaitingRes -= oEnd;
                // The first request recorded must be the config post; its form body is what the
                // caller checks.
                Tuple<string, string> oRequest = oServer.Next();
                Assert.Equal("/getPcBookConfig", oRequest.Item1);
                return oRequest.Item2;
            }
        }

        [Fact]
        public void Catalogue_FromServer_FillsBooksUnitsAndCourseware()
        {
            // The config post starts with these exact fields, in this order.
            Assert.StartsWith("maxid=-1&userId=", LoadCatalogue());

            List<BookBean> oBooks = BookMessage.Instance.GetBookBeanList();
            // Only one book remains, because the second book's file was answered with a 404.
            Assert.Single(oBooks);
            Assert.Equal("一年级上册", oBooks[0].bookName);
            BookInfo oInfo = BookMessage.Instance.GetBookInfo("torravio-sx-1-1");
            Assert.Equal("u1", oInfo.GetUnitBean()[0].unitId);
            // The empty item "[]" is skipped; the real code names the first, the scene the second.
            List<CoursewareBean> oList = oInfo.GetUnitBean()[0].coursewareBeanList;
            // realID takes the realCode when the item has one and falls back to the scene name
            // otherwise.
            Assert.Equal(new[] { "01-1101-1-1", "s2" }, oList.ConvertAll(b => b.realID).ToArray());
            Assert.True(File.Exists(BookMessage.Instance.GetBookDirectoryPath() + "book.json"));
            // Cached under the name an offline start reads.
            Assert.True(File.Exists(BookMessage.Instance.GetBookDirectoryPath() + "torravio-sx-1-1.json"));
            // The lookup by real id returns the very instance held in the unit's list, not a copy.
            Assert.Same(oList[0], BookMessage.Instance.GetCourseware("01-1101-1-1"));
        }

        [Fact]
        public void GradeUnitReply_WithEmptyList_KeepsBooks()
        {
            GradeUnitToServer.Instance.ClientPostResult(GradeReply);
            // A second reply whose list is an empty array must not wipe the volumes and units
            // loaded from the first reply.
            GradeUnitToServer.Instance.ClientPostResult("{\"type\":\"getCourseUnitList\",\"code\":\"0\",\"data\":{\"maxUpdateTime\":\"x\",\"list\":[]}}");

            Assert.Equal(2, BookInfoList.GetInstance().bookList.Count);
            Assert.Equal("第一单元", BookInfoList.GetInstance().GetUnitBean("u1").unitName);
        }

        [Fact]
        public void ScanPage_FindsCoursewareByExactPage()
        {
            // The catalogue is loaded again here because the book singleton may hold another
            // test's state.
            LoadCatalogue();
            BookInfo oInfo = BookMessage.Instance.GetBookInfo("torravio-sx-1-1");

            // "3" is contained in "13" but only the page 3 item matches; "12，13" is split.
            Assert.Equal("s1", oInfo.GetCoureswareInfos("3")[0].sceneName);
            // Exactly one item matches page 3, so matching is by whole page entry and not by
            // substring.
            Assert.Single(oInfo.GetCoureswareInfos("3"));
            Assert.Equal("s2", oInfo.GetCoureswareInfos("13")[0].sceneName);
            // A page with no items gives an empty list, not null.
            Assert.Empty(oInfo.GetCoureswareInfos("4"));
        }

        static CoursewareBean Bean(string sScene, string sUrl)
        {
            // Only the scene name and the package URL vary; every other constructor value is
            // fixed.
            return new CoursewareBean("n", sScene, true, false, false, "1", sUrl, 1, 1, false, true, "");
        }

        [Fact]
        public void Download_Queue_SavesPackageAndMarksItDownloaded()
        {
            // Two packages: one served with a Content-Length header, and one under /chunked/,
            // which Loopback sends without a length.
            using (Loopback oServer = Serve(new Dictionary<string, string> { { "/pkg/scene-a.b", "package-bytes" }, { "/chunked/scene-c.b", "chunked-bytes" } }))
            using (ManualResetEvent oDone = new ManualResetEvent(false))
            {
                CoursewareBean oBean = Bean("scene-a", oServer.Url + "pkg/scene-a.b");
                // Before any download, the builder finds one package to fetch.
                DldCoursewareMsgBuilder oBefore = new DldCoursewareMsgBuilder();
                oBefore.CreatMsg(oBean);
                Assert.Equal(1, oBefore.GetCount());

                // The number of starts is counted across every request in this test, not per
                // request.
                int nStarts = 0;
                DownloadResourcesCtr oCtr = new DownloadResourcesCtr();
                oCtr.OnStartDownloadRes += () => nStarts++;
                oCtr.OnAllDownloadEnd += () => oDone.Set();
                oCtr.CreatDownloadMsg(oBean);
                Assert.True(oDone.WaitOne(15000));

                // The package is saved as the scene folder plus the scene name with the .b
                // extension.
                string sFile = CoursewareCache.GetCoursewareCacheDirectory() + "scene-a/scene-a.b";
                Assert.Equal("package-bytes", File.ReadAllText(sFile));
                // The marker: nothing is left to fetch once the package is in the scene folder.
                DldCoursewareMsgBuilder oAfter = new DldCoursewareMsgBuilder();
                oAfter.CreatMsg(oBean);
                Assert.Equal(0, oAfter.GetCount());

                // Played again: the end comes at once and no start follows it, so the player is opened once.
                oDone.Reset();
                oCtr.CreatDownloadMsg(oBean);
                // WaitOne(0) does not wait. It only passes if the end event was raised inside
                // CreatDownloadMsg, before that call returned.
                Assert.True(oDone.WaitOne(0));
                Assert.Equal(1, nStarts);

                // A package sent in chunks, with no length given, is saved too.
                oDone.Reset();
                oCtr.CreatDownloadMsg(Bean("scene-c", oServer.Url + "chunked/scene-c.b"));
                Assert.True(oDone.WaitOne(15000));
                Assert.Equal("chunked-bytes", File.ReadAllText(CoursewareCache.GetCoursewareCacheDirectory() + "scene-c/scene-c.b"));
            }
        }

        [Fact]
        public void Download_UnreachableOrMissing_StopsQueueWithErrorAndWritesNothing()
        {
            // Binding to port 0 borrows a free port and stopping at once frees it again.
            // Connections to it are then refused, which makes the first URL unreachable.
            TcpListener oPort = new TcpListener(IPAddress.Loopback, 0);
            oPort.Start();
            int nPort = ((IPEndPoint)oPort.LocalEndpoint).Port;
            oPort.Stop();
            // Every path on this server gets a 404, so the second URL is reachable but the package
            // is missing.
            using (Loopback oServer = new Loopback((sPath, sBody) => null))
            {
                // One controller serves both queues, as the combined courseware player reuses its own.
                int nStarts = 0;
                bool bEnd = false;
                ManualResetEvent oError = new ManualResetEvent(false);
                DownloadResourcesCtr oCtr = new DownloadResourcesCtr();
                oCtr.OnDownloadError += () => oError.Set();
                oCtr.OnAllDownloadEnd += () => bEnd = true;
                oCtr.OnStartDownloadRes += () => nStarts++;
                foreach (string sUrl in new[] { "http://127.0.0.1:" + nPort + "/scene-x.b", oServer.Url + "scene-x.b" })
                {
                    oError.Reset();
                    oCtr.CreatDownloadMsg(Bean("scene-x", sUrl));
                    Assert.True(oError.WaitOne(15000));
                    // An error takes the place of the end event; the end never fires for a failed
                    // queue.
                    Assert.False(bEnd);
                    // A failed fetch leaves no partial package behind in either case.
                    Assert.False(File.Exists(CoursewareCache.GetCoursewareCacheDirectory() + "scene-x/scene-x.b"));
                }
                // The queue after an error is announced like the first.
                Assert.Equal(2, nStarts);

                // A resource list that is not found is not parsed as one (that threw on the download thread) and queues nothing.
                CoursewareBean oBean = new CoursewareBean("n", "scene-y", true, false, false, "1", oServer.Url + "scene-y.b", 1, 1, true, true, "");
                oBean.SetNewVariable("", "", "", false, 1, oServer.Url + "list-y.json", false);
                object oThrown = null;
                // Records any exception that escapes on another thread, such as the download
                // thread.
                UnhandledExceptionEventHandler oCatch = (o, e) => oThrown = e.ExceptionObject;
                AppDomain.CurrentDomain.UnhandledException += oCatch;
                bool bAny = false;
                DownloadResourcesCtr oResCtr = new DownloadResourcesCtr();
                oResCtr.OnAllDownloadEnd += () => bAny = true;
                oResCtr.OnDownloadError += () => bAny = true;
                oResCtr.CreatDownloadMsg(oBean);
                // The package is requested first and the resource list second.
                Assert.Equal(new[] { "/scene-x.b", "/list-y.json" }, new[] { oServer.Next().Item1, oServer.Next().Item1 });
                // Gives the download thread time to act on the list's 404 before the checks run.
                Thread.Sleep(500);
                AppDomain.CurrentDomain.UnhandledException -= oCatch;
                Assert.Null(oThrown);
                // Neither an end nor an error is raised for this queue.
                Assert.False(bAny);
            }
        }

        [Fact]
        public void DownloadedMarker_ResourceCourseware_NeedsListFilesAndPackage()
        {
            // The scene folder is filled by hand. It holds the list and the package, but not yet
            // the file the list names.
            string sDir = CoursewareCache.GetCoursewareCacheDirectory() + "scene-r/";
            CoursewareBean oBean = new CoursewareBean("n", "scene-r", true, false, false, "1", "http://127.0.0.1:1/scene-r.b", 1, 1, true, true, "");
            oBean.SetNewVariable("", "", "", false, 1, "http://127.0.0.1:1/list-r.json", false);
            Directory.CreateDirectory(sDir);
            File.WriteAllText(sDir + "list-r.json", "[{\"url\":\"http://127.0.0.1:1/a.mp4\",\"versionNum\":\"1\"}]");
            File.WriteAllText(sDir + "scene-r.b", "p");

            // The list names a.mp4, so the package alone is not enough to count as downloaded.
            Assert.False(new JudgeDownloadManage().IsAlreadyDownload(oBean));
            File.WriteAllText(sDir + "a.mp4", "v");
            // Once the listed file exists under its own name in the scene folder, the marker
            // holds.
            Assert.True(new JudgeDownloadManage().IsAlreadyDownload(oBean));
        }

        [Fact]
        public void Player_Socket_GreetsPassesPlayerMessagesAndSends()
        {
            List<string> oGot = new List<string>();
            // The event is raised on the server's thread, so the list is locked on both sides.
            // This handler is never removed.
            DirecterServer.Instance.OnCoursewarePlayerMsg += s => { lock (oGot) oGot.Add(s); };
            // Connects to the port the running DirecterServer reports.
            using (TcpClient oClient = new TcpClient("127.0.0.1", DirecterServer.Instance.curPort))
            {
                oClient.ReceiveTimeout = 5000;
                NetworkStream oStream = oClient.GetStream();
                byte[] arr = new byte[64];
                // The server speaks first, sending "Win" before reading anything.
                Assert.Equal("Win", Encoding.ASCII.GetString(arr, 0, oStream.Read(arr, 0, arr.Length)));

                // "hello" is not passed on; the expected messages start with "UnityMin".
                Send(oStream, "hello");
                Send(oStream, "UnityMin");
                Send(oStream, "CollectionTrue");
                // Longer than the server's read buffer: the first read leaves data pending, which is not a disconnect.
                Send(oStream, "ToolInvoke" + new string('x', 1100));
                // Waits up to about 2 seconds (100 × 20 ms) for the server to mark the link
                // connected before sending.
                for (int i = 0; i < 100 && !DirecterServer.Instance.isConnect; i++) Thread.Sleep(20);
                DirecterServer.Instance.SendMessage("unityToMax");
                // The server writes the message as raw ASCII, with no framing.
                Assert.Equal("unityToMax", Encoding.ASCII.GetString(arr, 0, oStream.Read(arr, 0, arr.Length)));
            }
            // After the client closes, waits up to about 2 seconds for the server to report
            // "Close".
            for (int i = 0; i < 100 && !oGot.Contains("Close"); i++) Thread.Sleep(20);
            lock (oGot)
            {
                Assert.Equal(new[] { "UnityMin", "CollectionTrue" }, oGot.GetRange(0, 2));
                Assert.StartsWith("ToolInvoke", oGot[2]);
                // After the three player messages, "Close" is the only thing reported.
                Assert.Equal(new[] { "Close" }, oGot.GetRange(3, oGot.Count - 3));
            }
        }

        /// <summary>
        /// Sends one ASCII message with no framing.
        /// </summary>
        static void Send(NetworkStream oStream, string sMsg)
        {
            byte[] arr = Encoding.ASCII.GetBytes(sMsg);
            oStream.Write(arr, 0, arr.Length);
            // TCP keeps no message boundaries. The pause lets each message arrive as its own read
            // on the server.
            Thread.Sleep(200);
        }

        /// <summary>
        /// Three hits in the courseware list: s2 in the loaded book, "nope" with no matching
        /// courseware, and s1 with an empty book code.
        /// </summary>
        const string SearchReply = "{\"type\":\"searchByKeyword\",\"code\":\"0\",\"data\":{\"arList\":[" +
            "{\"id\":\"s2\",\"bookCode\":\"torravio-sx-1-1\"},{\"id\":\"nope\",\"bookCode\":\"torravio-sx-1-2\"},{\"id\":\"s1\",\"bookCode\":\"\"}]," +
            "\"microList\":[],\"resourceList\":[],\"pptList\":[]}}";

        [Fact]
        public void Search_Keyword_PostsRequestAndGroupsCoursewareByBook()
        {
            LoadCatalogue();
            Dictionary<string, string> oBodies = new Dictionary<string, string> { { "/api/searchByKeyword", SearchReply } };
            using (Loopback oServer = Serve(oBodies))
            using (ManualResetEvent oDone = new ManualResetEvent(false))
            {
                string sGot = null;
                SearchToServerDelegate oRes = s => { sGot = s; oDone.Set(); };
                SearchToServer.getInstence.OnSearchRes += oRes;
                // The search runs asynchronously and hands back the keyword it searched for.
                SearchToServer.getInstence.SearchToServerPost("比");
                Assert.True(oDone.WaitOne(15000));
                SearchToServer.getInstence.OnSearchRes -= oRes;

                Assert.Equal("比", sGot);
                Tuple<string, string> oRequest = oServer.Next();
                Assert.Equal("/api/searchByKeyword", oRequest.Item1);
                // The request body is JSON carrying the type and the keyword.
                LitJson.JsonData oSent = LitJson.JsonMapper.ToObject(oRequest.Item2);
                Assert.Equal("searchByKeyword", oSent["type"].ToString());
                Assert.Equal("比", oSent["keyword"].ToString());
            }
            Dictionary<ResultType, Dictionary<string, object>> oResult = SearchResultBean.GetInstance().result;
            // Only the courseware type is present, because the other three lists are empty.
            Assert.Single(oResult);
            // Ids with no courseware and hits without a book code are left out.
            List<object> oHits = (List<object>)oResult[ResultType.Courseware]["torravio-sx-1-1"];
            Assert.Equal("s2", ((CoursewareBean)Assert.Single(oHits)).sceneName);
            // Only the loaded book appears under courseware.
            Assert.Single(oResult[ResultType.Courseware]);
        }

        [Fact]
        public void Search_FailedReply_LeavesNoResult()
        {
            LoadCatalogue();
            foreach (string sFailed in new[] { "{\"type\":\"searchByKeyword\",\"code\":\"1\"}", "not json" })
            {
                // Each round starts from a filled result, so the next check shows the failed reply
                // cleared it rather than finding it empty already.
                SearchResultBean.GetInstance().ParseNetJson(SearchReply);
                Assert.NotEmpty(SearchResultBean.GetInstance().result);
                SearchResultBean.GetInstance().ParseNetJson(sFailed);
                // A reply with a non-zero code clears the result, and so does one that is not
                // JSON.
                Assert.Empty(SearchResultBean.GetInstance().result);
            }
        }

        [Fact]
        public void CoursewareCache_SizeAndClear()
        {
            string sDir = CoursewareCache.GetCoursewareCacheDirectory() + "cache-s/";
            Directory.CreateDirectory(sDir + "sub");
            // Two files of 512 KiB each, one of them in a subfolder, make 1 MiB in total. The
            // check uses ≥ because other tests leave packages in the same cache.
            File.WriteAllBytes(sDir + "a.b", new byte[512 * 1024]);
            File.WriteAllBytes(sDir + "sub/b.b", new byte[512 * 1024]);

            Assert.True(CoursewareCache.GetCoursewareCacheSize() >= 1.0f);
            CoursewareCache.ClearCoursewareCache();
            // Clearing removes the subfolder's contents too, leaving a size of exactly zero.
            Assert.Equal(0f, CoursewareCache.GetCoursewareCacheSize());
        }
    }
}
