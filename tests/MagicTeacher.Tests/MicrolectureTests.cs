/*
 * Tests the micro-lecture and companion-PPT catalogue syncs against Loopback servers, the
 * singleton video and deck download queue, the registry-based choice of deck player and the
 * offline start. Catalogue, LectureBook and DeckBook build the JSON for the config reply and the
 * book files. Every sync test sees a failed book first and checks that the catalogue version stays
 * at -1 until a book arrives. Queue tests hold the server's reply until their end handlers are
 * attached. They then mark entries and advance the queue by hand, as the cards do. Event handlers
 * and registry keys are removed in finally blocks because the singletons and the registry outlive
 * each test.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using BraneTor;
using BraneTor.Microlecture;
using LitJson;
using MagicTeacher.CompanionPPT;
using MagicTeacher.Microlecture;
using MagicTeacher.Models.PPT;
using Microsoft.Win32;
using Xunit;

namespace MagicTeacher.Tests
{
    /// <summary>
    /// Micro-lecture and companion-PPT catalogues, the video download queue and the deck player choice.
    /// </summary>
    public class MicrolectureTests
    {
        /// <summary>
        /// Registry path under the current user where the test registers powerpnt.exe and wpp.exe
        /// so the player choice can see them.
        /// </summary>
        private const string AppPaths = @"Software\Microsoft\Windows\CurrentVersion\App Paths";

        public MicrolectureTests()
        {
            // Each test starts in online mode through TestData.
            TestData.Online();
        }

        /// <summary>
        /// Runs the lecture catalogue sync and waits for its end.
        /// </summary>
        private static void SyncLectures()
        {
            // The handler is attached before PrepareData and removed in finally, so a timed-out
            // wait does not leave it on the singleton.
            ManualResetEvent oEnd = new ManualResetEvent(false);
            GetMicrolectureToServer.MicrolectureDataEnd oHandler = () => oEnd.Set();
            GetMicrolectureToServer.Instance.OnMicrolectureDataEnd += oHandler;
            try
            {
                GetMicrolectureToServer.Instance.PrepareData();
                Assert.True(oEnd.WaitOne(20000));
            }
            finally
            {
                GetMicrolectureToServer.Instance.OnMicrolectureDataEnd -= oHandler;
            }
        }

        private static void ClearFolder(string sPath)
        {
            // Deletes the folder recursively. The Exists check avoids an exception when the folder
            // has not been made yet.
            if (Directory.Exists(sPath))
                Directory.Delete(sPath, true);
        }

        /// <summary>
        /// Builds the catalogue with one book. For example, Catalogue(5, "mt-g1", url) gives maxId
        /// 5 and a book "mt-g1" titled "Book mt-g1".
        /// </summary>
        private static string Catalogue(int nMaxId, string sBookId, string sBookUrl)
        {
            return "{\"code\":0,\"msg\":\"\",\"data\":{\"maxId\":" + nMaxId + ",\"count\":1,\"list\":[{\"gradeCode\":\"" + sBookId
                + "\",\"gradeTitle\":\"Book " + sBookId + "\",\"url\":\"" + sBookUrl + "\",\"isValid\":1,\"pubId\":1}]}}";
        }

        /// <summary>
        /// Builds one unit with two lectures, numbered nFirstId and nFirstId + 1, where the first
        /// lists the second in its tipIds. For example, (710, 7101) gives lectures 7101 and 7102
        /// with tip "7102".
        /// </summary>
        private static string LectureBook(int nUnitId, int nFirstId, string sBase)
        {
            return "{\"timestamp\":\"1\",\"unitIds\":{\"" + nUnitId + "\":{\"unitName\":\"Unit " + nUnitId + "\","
                + "\"a\":{\"microCourseId\":" + nFirstId + ",\"title\":\"Lecture " + nFirstId + "\",\"desc\":\"d\",\"imgUrl\":\"" + sBase + "img/a.png\",\"videoUrl\":\"" + sBase + "v/a.mp4\",\"duration\":\"01:00\",\"tipIds\":\"" + (nFirstId + 1) + "\"},"
                + "\"b\":{\"microCourseId\":" + (nFirstId + 1) + ",\"title\":\"Lecture " + (nFirstId + 1) + "\",\"desc\":\"d\",\"imgUrl\":\"" + sBase + "img/b.png\",\"videoUrl\":\"" + sBase + "v/b.mp4\",\"duration\":\"02:00\",\"tipIds\":\"\"}}}}";
        }

        /// <summary>
        /// Builds one unit with a single deck whose id is nFirstId and whose size is 120 KB.
        /// </summary>
        private static string DeckBook(int nUnitId, int nFirstId)
        {
            return "{\"timestamp\":\"1\",\"unitIds\":{\"" + nUnitId + "\":{\"unitName\":\"Unit " + nUnitId + "\","
                + "\"a\":{\"pptId\":" + nFirstId + ",\"title\":\"Deck " + nFirstId + "\",\"pptUrl\":\"http://127.0.0.1:1/p/" + nFirstId + ".pptx\",\"pptKbs\":120}}}}";
        }

        [Fact]
        public void MicrolectureCatalogue_SyncsFromServer_IntoContainer()
        {
            MicrolectureContainer oCntr = MicrolectureContainer.Instance;
            ClearFolder(EnvironmentPath.persistentMicrolecturePath);
            // The reply function reads sBase and bBookFails when each request arrives. sBase is
            // set once the server exists; bBookFails turns every book request into a 404.
            string sBase = null;
            bool bBookFails = true;
            using (Loopback oServer = TestData.Serve((sPath, sBody) =>
                sPath == "/api/getMicroConfig" ? Catalogue(5, "mt-g1", sBase + "books/mt-g1.json") : bBookFails ? null : LectureBook(710, 7101, sBase)))
            {
                sBase = oServer.Url;
                // A book that fails to arrive keeps the old catalogue, so the next start asks for it again.
                SyncLectures();
                Assert.Equal(-1, oCntr.GetMaxVersionID());
                // Drains the first sync's config request and its failed book request, so the next
                // Next sees the second sync's requests.
                oServer.Next();
                oServer.Next();
                bBookFails = false;
                SyncLectures();

                // The second sync still sends maxId -1, because the failed book kept the old
                // version.
                JsonData oRequest = JsonMapper.ToObject(oServer.Next().Item2);
                Assert.Equal("getMicroConfig", (string)oRequest["type"]);
                Assert.Equal(-1, (int)oRequest["maxId"]);
                Assert.Equal("/books/mt-g1.json", oServer.Next().Item1);
            }

            MicrolectureBean oLecture = oCntr.GetMicrolectureById(7101);
            Assert.Equal("Lecture 7101", oLecture.title);
            Assert.Equal("Unit 710", oLecture.unitName);
            Assert.Equal("mt-g1", oLecture.bookId);
            // tipIds resolve to the second lecture, 7102.
            Assert.Equal("Lecture 7102", oCntr.GetMicrolecturesById(oLecture.tipIds)[0].title);
            // The reply became the local catalogue, so the next start asks only for what is newer.
            Assert.Equal(5, oCntr.GetMaxVersionID());
            Assert.True(File.Exists(oCntr.GetBookConfigFile(oCntr.GetBook("mt-g1"))));
        }

        [Fact]
        public void MicrolectureCatalogue_NothingNewer_LoadsLocalFiles()
        {
            MicrolectureContainer oCntr = MicrolectureContainer.Instance;
            ClearFolder(EnvironmentPath.persistentMicrolecturePath);
            // A local catalogue at version 9 and its book file are written ahead of time, and the
            // server replies with the same version 9.
            FileHelper.WriteJson(oCntr.GetConfigFile(), Catalogue(9, "mt-g2", "http://127.0.0.1:1/unused.json"));
            FileHelper.WriteJson(EnvironmentPath.persistentMicrolecturePath + "/mt-g2/mt-g2.json", LectureBook(720, 7201, "http://127.0.0.1:1/"));
            using (Loopback oServer = TestData.Serve((sPath, sBody) => Catalogue(9, "mt-g2", "http://127.0.0.1:1/unused.json")))
            {
                SyncLectures();

                Assert.Equal(9, (int)JsonMapper.ToObject(oServer.Next().Item2)["maxId"]);
                Tuple<string, string> oMore;
                // Only the config request is sent; no book is fetched within 500 ms.
                Assert.False(oServer.Requests.TryTake(out oMore, 500));
            }
            Assert.Equal("Lecture 7201", oCntr.GetMicrolectureById(7201).title);
            Assert.Equal(9, oCntr.GetMaxVersionID());

            // A reply that is not JSON also ends in the local files.
            ClearFolder(EnvironmentPath.persistentMicrolecturePath);
            FileHelper.WriteJson(oCntr.GetConfigFile(), Catalogue(9, "mt-g3", "http://127.0.0.1:1/unused.json"));
            FileHelper.WriteJson(EnvironmentPath.persistentMicrolecturePath + "/mt-g3/mt-g3.json", LectureBook(730, 7301, "http://127.0.0.1:1/"));
            // A reply that is not JSON at all.
            using (TestData.Serve((sPath, sBody) => "<html>busy</html>"))
            {
                SyncLectures();
            }
            Assert.Equal("Lecture 7301", oCntr.GetMicrolectureById(7301).title);
        }

        [Fact]
        public void PptCatalogue_SyncsFromServer_IntoContainer()
        {
            CompanionPptContainer oCntr = CompanionPptContainer.Instance;
            ClearFolder(EnvironmentPath.persistentCompanionPptPath);
            string sBase = null;
            bool bBookFails = true;
            // Same pattern as the lecture sync: the book 404s until bBookFails is cleared.
            using (Loopback oServer = TestData.Serve((sPath, sBody) =>
                sPath == "/api/getCoursePptConfig" ? Catalogue(3, "pt-g1", sBase + "books/pt-g1.json") : bBookFails ? null : DeckBook(810, 8101)))
            {
                sBase = oServer.Url;
                ManualResetEvent oEnd = new ManualResetEvent(false);
                CompanionPptToServer.PptDataEnd oHandler = () => oEnd.Set();
                CompanionPptToServer.Instance.OnPptDataEnd += oHandler;
                try
                {
                    // A deck book that fails to arrive keeps the old catalogue, so the next start asks for it again.
                    CompanionPptToServer.Instance.PrepareData();
                    Assert.True(oEnd.WaitOne(20000));
                    Assert.Equal(-1, oCntr.GetMaxVersionID());
                    oServer.Next();
                    oServer.Next();
                    bBookFails = false;
                    // The same event is reused for the second sync, so it must be reset first.
                    oEnd.Reset();
                    CompanionPptToServer.Instance.PrepareData();
                    Assert.True(oEnd.WaitOne(20000));
                }
                finally
                {
                    CompanionPptToServer.Instance.OnPptDataEnd -= oHandler;
                }
                // Two requests were drained after the first sync, so this is the second sync's
                // config post.
                Assert.Equal("getCoursePptConfig", (string)JsonMapper.ToObject(oServer.Next().Item2)["type"]);
            }

            CompanionPptBean oDeck = oCntr.GetCompanionPptById(8101);
            Assert.Equal("Deck 8101", oDeck.title);
            // The book's pptKbs value becomes sizeInKb.
            Assert.Equal(120, oDeck.sizeInKb);
            Assert.Equal("Unit 810", oCntr.GetChapterById(810).name);
            Assert.Equal(3, oCntr.GetMaxVersionID());
            // Saving a deck goes to the book folder, playing one to the temp folder; both keep the deck id.
            Assert.EndsWith("/pt-g1/8101-8101.pptx", oCntr.GetPptFile(oDeck));
            Assert.EndsWith("/PPT/pt-g1/8101-8101.pptx", oCntr.GetPlayPath(oDeck));
        }

        [Fact]
        public void DeckSave_DownloadsTheDeck_IntoItsBookFolder()
        {
            ClearFolder(EnvironmentPath.persistentCompanionPptPath);
            ManualResetEvent oRelease = new ManualResetEvent(false);
            // The reply blocks until oRelease is set. That keeps the download from ending before
            // its end handler is attached.
            using (Loopback oServer = new Loopback((sPath, sBody) => oRelease.WaitOne(20000) ? "deck " + sPath : null))
            {
                // The deck is built directly, with no catalogue behind it.
                CompanionPptBean oDeck = new CompanionPptBean(new CompanionPptChapterBean(
                    new CompanionPptBookBean(1, true, "pt-g3", "Book pt-g3", ""), 830, "Unit 830"), 8301, "Deck 8301", oServer.Url + "p/8301.pptx", 1);
                string sFile = CompanionPptContainer.Instance.GetPptFile(oDeck);
                // As the deck card's save does: the deck is queued as a PPT under its id, to its book folder.
                ResourceDownloadInfo oInfo = WPFDownloadVedioHelper.Instance.DownloadResource(oDeck.url, sFile, oDeck.id, DownloadResType.PPT);
                string sResult = null;
                ManualResetEvent oEnd = new ManualResetEvent(false);
                oInfo.downloadManager.OnDownloadEnd += s =>
                {
                    sResult = s;
                    oEnd.Set();
                };
                // Releases the held reply only after the handler is attached.
                oRelease.Set();

                Assert.True(oEnd.WaitOne(20000));
                Assert.Equal("Success", sResult);
                Assert.Equal("deck /p/8301.pptx", File.ReadAllText(sFile));
                // Marks the entry finished, as the card does after a success.
                oInfo.state = DownloadState.Finished;
            }
        }

        [Fact]
        public void VideoQueue_DownloadsOneAtATime_IntoFolder()
        {
            // A fresh folder for each run, so old files cannot make a check pass.
            string sFolder = Path.Combine(Path.GetTempPath(), "mt-video-" + Guid.NewGuid().ToString("N"));
            ManualResetEvent oRelease = new ManualResetEvent(false);
            using (Loopback oServer = new Loopback((sPath, sBody) =>
            {
                // Only the first video's reply is held, which keeps the first download busy while
                // the second waits.
                if (sPath == "/v/first.mp4")
                    oRelease.WaitOne(20000);
                return "video " + sPath;
            }))
            {
                WPFDownloadVedioHelper oQueue = WPFDownloadVedioHelper.Instance;
                ResourceDownloadInfo oFirst = oQueue.DownloadResource(oServer.Url + "v/first.mp4", sFolder + "/Video/9101-first.mp4", 9101, DownloadResType.Microlecture);
                ResourceDownloadInfo oSecond = oQueue.DownloadResource(oServer.Url + "v/second.mp4", sFolder + "/Video/9102-second.mp4", 9102, DownloadResType.Microlecture);
                // Only one entry downloads at a time; the next stays Ready.
                Assert.Equal(DownloadState.Downloading, oFirst.state);
                Assert.Equal(DownloadState.Ready, oSecond.state);
                // A card asking again for a queued lecture gets the same entry.
                Assert.Same(oSecond, oQueue.DownloadResource(oServer.Url + "v/second.mp4", sFolder + "/Video/9102-second.mp4", 9102, DownloadResType.Microlecture));

                // As the lecture card does: a finished download is marked and the queue moves on.
                ManualResetEvent oSecondEnd = new ManualResetEvent(false);
                string sSecondResult = null;
                // This handler is what moves the queue on: DownloadEnd lets the second entry
                // start.
                oFirst.downloadManager.OnDownloadEnd += s =>
                {
                    if (s == "Success")
                        oFirst.state = DownloadState.Finished;
                    oQueue.DownloadEnd();
                };
                oSecond.downloadManager.OnDownloadEnd += s =>
                {
                    sSecondResult = s;
                    oSecondEnd.Set();
                };
                oRelease.Set();

                Assert.True(oSecondEnd.WaitOne(20000));
                Assert.Equal("Success", sSecondResult);
                Assert.Equal(DownloadState.Finished, oFirst.state);
                Assert.Equal("video /v/first.mp4", File.ReadAllText(sFolder + "/Video/9101-first.mp4"));
                Assert.Equal("video /v/second.mp4", File.ReadAllText(sFolder + "/Video/9102-second.mp4"));
                // Marks the second entry finished, as a card would.
                oSecond.state = DownloadState.Finished;
            }
            ClearFolder(sFolder);
        }

        [Fact]
        public void VideoQueue_FailedDownload_IsDroppedAndTheQueueMovesOn()
        {
            string sFolder = Path.Combine(Path.GetTempPath(), "mt-video-" + Guid.NewGuid().ToString("N"));
            string sDeadUrl;
            // The server is disposed straight away, so nothing listens on its port any more and
            // the URL cannot be reached.
            using (Loopback oGone = new Loopback((sPath, sBody) => null))
            {
                sDeadUrl = oGone.Url;
            }
            ManualResetEvent oRelease = new ManualResetEvent(false);
            using (Loopback oServer = new Loopback((sPath, sBody) =>
            {
                // Every reply waits for the release, so both end handlers are attached before the
                // first download ends.
                oRelease.WaitOne(20000);
                return "video " + sPath;
            }))
            {
                WPFDownloadVedioHelper oQueue = WPFDownloadVedioHelper.Instance;
                ResourceDownloadInfo oFirst = oQueue.DownloadResource(oServer.Url + "v/third.mp4", sFolder + "/Video/9201-third.mp4", 9201, DownloadResType.Microlecture);
                ResourceDownloadInfo oBroken = oQueue.DownloadResource(sDeadUrl + "v/gone.mp4", sFolder + "/Video/9202-gone.mp4", 9202, DownloadResType.Microlecture);

                // As the lecture card does: Success marks the entry finished, Error and NotFound drop
                // it, and either way the queue moves on.
                CountdownEvent oEnds = new CountdownEvent(2);
                string sBrokenResult = null;
                foreach (ResourceDownloadInfo oInfo in new[] { oFirst, oBroken })
                {
                    // Each handler captures its own entry.
                    ResourceDownloadInfo oEntry = oInfo;
                    oEntry.downloadManager.OnDownloadEnd += s =>
                    {
                        if (s == "Success")
                            oEntry.state = DownloadState.Finished;
                        else if (s == "Error" || s == "NotFound")
                            oQueue.MakeListOneNull(oEntry);
                        if (oEntry == oBroken)
                            sBrokenResult = s;
                        oQueue.DownloadEnd();
                        oEnds.Signal();
                    };
                }
                oRelease.Set();

                Assert.True(oEnds.Wait(30000));
                // An unreachable host ends with "Error", not "NotFound".
                Assert.Equal("Error", sBrokenResult);
                Assert.False(File.Exists(sFolder + "/Video/9202-gone.mp4"));
                Assert.Equal("video /v/third.mp4", File.ReadAllText(sFolder + "/Video/9201-third.mp4"));
            }
            ClearFolder(sFolder);
        }

        [Fact]
        public void PptOperator_PrefersWps_WhenBothHostsAreRegistered()
        {
            // Registers both hosts under the current user. The handles are closed at once so the
            // keys can be deleted later.
            RegistryKey oPowerPoint = Registry.CurrentUser.CreateSubKey(AppPaths + @"\powerpnt.exe");
            RegistryKey oWps = Registry.CurrentUser.CreateSubKey(AppPaths + @"\wpp.exe");
            oPowerPoint.Close();
            oWps.Close();
            try
            {
                PptOperator oOperator = PptOperator.GetInstance();
                Assert.True(oOperator.IsSupported());
                // GetNewPPT is private, so it is called through reflection.
                PptBasePlayer oPlayer = (PptBasePlayer)typeof(PptOperator).GetMethod("GetNewPPT", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(oOperator, null);
                Assert.IsType<WpsPptPlayer>(oPlayer);
            }
            finally
            {
                // Both keys are deleted even if an assertion fails.
                Registry.CurrentUser.DeleteSubKeyTree(AppPaths + @"\powerpnt.exe");
                Registry.CurrentUser.DeleteSubKeyTree(AppPaths + @"\wpp.exe");
            }
        }

        /// <summary>
        /// Offline login switches the whole process to local mode; the test switches back.
        /// </summary>
        [Fact]
        public void PptCatalogue_OfflineLogin_LoadsLocalFiles()
        {
            CompanionPptContainer oCntr = CompanionPptContainer.Instance;
            ClearFolder(EnvironmentPath.persistentCompanionPptPath);
            // The local catalogue (version 4) and its deck book are written before the offline
            // start.
            FileHelper.WriteJson(oCntr.GetConfigFile(), "{\"code\":0,\"msg\":\"\",\"data\":{\"maxId\":4,\"count\":1,\"list\":[{\"gradeCode\":\"pt-g2\",\"gradeTitle\":\"Book pt-g2\",\"url\":\"http://127.0.0.1:1/unused.json\",\"isValid\":1,\"pubId\":1}]}}");
            FileHelper.WriteJson(EnvironmentPath.persistentCompanionPptPath + "/pt-g2/pt-g2.json", DeckBook(820, 8201));
            int nEnds = 0;
            CompanionPptToServer.PptDataEnd oHandler = () => nEnds++;
            CompanionPptToServer.Instance.OnPptDataEnd += oHandler;
            try
            {
                // The offline start loads the local deck catalogue. The end event is raised before
                // this call returns, because nEnds is checked straight after with no wait.
                StartNetworkingSorting.Instance.LocalUserToMainWindow();
            }
            finally
            {
                CompanionPptToServer.Instance.OnPptDataEnd -= oHandler;
                // isLocalMode has a non-public setter, so it is reset through reflection.
                typeof(StartNetworkingSorting).GetProperty("isLocalMode").GetSetMethod(true).Invoke(StartNetworkingSorting.Instance, new object[] { false });
                // The download manager keeps its own static local-mode flag, which must be reset
                // separately.
                Download.DownloadManager.isLocalMode = false;
            }

            // Uses ≥ because the end event may be raised more than once.
            Assert.True(nEnds >= 1);
            Assert.Equal("Deck 8201", oCntr.GetCompanionPptById(8201).title);
            Assert.Equal("Book pt-g2", oCntr.GetBook("pt-g2").bookName);
        }
    }
}
