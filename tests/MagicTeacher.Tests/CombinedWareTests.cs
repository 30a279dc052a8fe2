/*
 * Drives the combined-courseware paths: book-list caching, create, edit, like, delete, open
 * status, design and video upload, download of all materials, and the lesson folder. The
 * constructor logs in before every test and, once per process, seeds the catalogue with book cwb1
 * and loads the local cache. Later tests build on that shared state. Serve parses each request
 * body as JSON for its reply lambda. BookListReply and Ware build the reply shape the code reads:
 * data.unitIds keyed by unit id, each unit holding its wares beside unitName. Most sends are
 * checked twice: the request through TestData.NextRequest, and the local state the reply leaves.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using BraneTor;
using BraneTor.UserData;
using LitJson;
using MagicTeacher.CombinedWare;
using MagicTeacher.Models.Utils.Beans;
using MagicTeacher.MyResources;
using MagicTeacher.Src.Business.ThumbsUp;
using UploadManage;
using Xunit;

namespace MagicTeacher.Tests
{
    /// <summary>
    /// Combined courseware: list sync, create, edit, like, delete, make public, design and video
    /// upload, download all and the lesson folder, with server replies from a loopback listener
    /// on 127.0.0.1. Materials that must resolve are the user's own resources, built as in
    /// MyResourcesTests.
    /// </summary>
    public class CombinedWareTests
    {
        private const string UserId = TestData.UserId;
        private const string BookId = "cwb1";

        /// <summary>
        /// s_Ready, guarded by s_Lock, makes the catalogue seeding below run once per process, even
        /// though xUnit builds a new instance for every test. The lock keeps the check and the set
        /// together.
        /// </summary>
        private static readonly object s_Lock = new object();
        private static bool s_Ready;

        public CombinedWareTests()
        {
            // The login sits outside the once-only block, so every test starts with the user set,
            // whatever an earlier test left.
            TestData.LogIn();
            lock (s_Lock)
            {
                if (s_Ready)
                {
                    return;
                }
                // The catalogue: book cwb1 holds units 501 and 502.
                BookInfoList.GetInstance().ReadServerJson(JsonMapper.ToObject(
                    "{\"type\":\"getCourseUnitList\",\"code\":0,\"data\":{\"maxUpdateTime\":\"2026-01-01 00:00:00\",\"list\":{" +
                    "\"gradeVolumes\":[{\"bookId\":\"" + BookId + "\",\"name\":\"七年级上\"}]," +
                    "\"unitLists\":{\"" + BookId + "\":[{\"unitId\":\"501\",\"name\":\"第一单元\"},{\"unitId\":\"502\",\"name\":\"第二单元\"}]}}}}"));

                // The local cache is loaded only after the catalogue exists, because that load
                // works from the catalogue's books, as the cwb2 test below shows.
                CombinedWareDataCntr.instance.LoadAllLocalCachedData();
                s_Ready = true;
            }
        }

        #region loopback

        /// <summary>
        /// A loopback server answering every request with oReply, with the code pointed at it.
        /// </summary>
        private static Loopback Serve(Func<JsonData, string> oReply)
        {
            // Each request body is parsed as JSON before the lambda sees it, so a reply can echo
            // request fields such as type or combinationId.
            return TestData.Serve((sPath, sBody) => oReply(JsonMapper.ToObject(sBody)));
        }

        /// <summary>
        /// A book list reply: unit 501 with the given wares.
        /// </summary>
        private static string BookListReply(string sType, string sWares = "", string sExtra = "")
        {
            // sExtra is spliced in as top-level fields after msg, for example ,"auditMsg":1.
            // sWares must start with a comma, since it follows unitName inside unit 501. With both
            // empty, as for the delete reply, unit 501 holds no wares.
            return "{\"type\":\"" + sType + "\",\"code\":0,\"msg\":\"\"" + sExtra + ",\"data\":{\"bookId\":\"" + BookId + "\",\"maxUpdateTime\":\"2026-12-01 10:00:00\"," +
                "\"unitIds\":{\"501\":{\"unitName\":\"第一单元\"" + sWares + "}}}}";
        }

        private static string Ware(int nId, string sTitle)
        {
            // One ware keyed "w" plus its id, with a leading comma so it can follow unitName. The
            // numeric combinationId, likeNum 3 and the current user as owner are what later
            // asserts read back.
            return ",\"w" + nId + "\":{\"combinationId\":" + nId + ",\"title\":\"" + sTitle + "\",\"teacher\":\"李老师\",\"backGroundPic\":1," +
                "\"createTime\":\"2026-11-30 09:00:00\",\"updateTime\":\"2026-11-30 09:00:00\",\"isOpen\":2,\"desc\":\"简介\",\"design\":\"\",\"video\":\"\"," +
                "\"likeNum\":3,\"isDigest\":2,\"userId\":\"" + UserId + "\",\"userName\":\"\",\"userHeadUrl\":\"\"," +
                "\"contentJson\":[]}";
        }

        /// <summary>
        /// A saved ware of unit 501 whose materials are the user's resources of unit 51, one per
        /// file name, stored with their files at sBaseUrl + name.
        /// </summary>
        private static CombinedWareBean WareOfResources(string sBaseUrl, params string[] arrNames)
        {
            List<string> arrRes = new List<string>();
            CombinedWareBean oBean = new CombinedWareBean(501, "60", "下载课", "李老师", 1, "", "", CombinedWareBean.IsOpen);
            // For names a601.mp4 and b602.pptx, resources 601 and 602 are built in unit 51. The
            // ware gets one user-resource material per id, in the same order.
            for (int i = 0; i < arrNames.Length; i++)
            {
                // The resource's file URL is rebased from the fixed base onto sBaseUrl, so the
                // download goes to the server or port the test chose.
                arrRes.Add(MyResourcesTests.Res(601 + i, arrNames[i], 1, 51).Replace("http://res.example/7/", sBaseUrl));
                oBean.AddElement(new LessonMaterial((601 + i).ToString(), LessonMaterialType.UserResource));
            }
            MyResourcesContainer.Instance.LoadAllLocalCachedData();
            // Loading this book's list after the local cache makes ids 601 and up resolve to the
            // rebased URLs.
            MyResourcesContainer.Instance.LoadOneBookList(BookId, JsonMapper.ToObject("{\"data\":{\"unitIds\":{" + MyResourcesTests.Unit(51, "Unit 1", arrRes.ToArray()) + "}}}"));
            return oBean;
        }

        /// <summary>
        /// How the download of every material of the ware ends.
        /// </summary>
        private static string DownloadAll(CombinedWareBean oBean)
        {
            string sResult = null;
            ManualResetEvent oEnd = new ManualResetEvent(false);
            CombinedwareDownloadCtr oCtr = new CombinedwareDownloadCtr(oBean);
            oCtr.OnDownloadAllEnd += s => { sResult = s; oEnd.Set(); };
            oCtr.PrepareDownload();
            // The WaitOne result is ignored. If the end does not come within 15 seconds, null is
            // returned and the caller's assert fails on it.
            oEnd.WaitOne(15000);
            return sResult;
        }

        private static CombinedWareBean NewBean(int nUnitId, string sTitle)
        {
            // This constructor takes no ware id, as for a ware not yet on the server. The single
            // courseware material c1 gives it something to send.
            CombinedWareBean oBean = new CombinedWareBean(nUnitId, sTitle, "李老师", 1, "简介", CombinedWareBean.IsOpen);
            oBean.grade = "七年级上";
            oBean.unitName = "单元";
            oBean.AddElement(new LessonMaterial("c1", LessonMaterialType.CourseWare, "课件一", ""));
            return oBean;
        }

        #endregion

        [Fact]
        public void ListSync_ABookListReplyIsSavedAndLoadedAtTheNextStart()
        {
            // The calls CombinedWareToServer makes for a getBookCombinationList reply.
            JsonData oReply = JsonMapper.ToObject(BookListReply("getBookCombinationList", Ware(42, "分数的意义")));
            CombinedWareDataCntr oCntr = CombinedWareDataCntr.instance;
            oCntr.UpdateBookTime(BookId, (string)oReply["data"]["maxUpdateTime"]);
            oCntr.LoadOneBookList(BookId, oReply);
            oCntr.SaveOneBookList(BookId, oReply);

            // Reloading from disk right after the save means the asserts read what was written,
            // not what was loaded in memory.
            oCntr.LoadAllLocalCachedData();

            CombinedWareBookBean oBook = oCntr.GetBook(BookId);
            Assert.Equal("2026-12-01 10:00:00", oBook.maxUpdateTime);
            Assert.Equal(501, oBook.chapters[0].id);
            CombinedWareBean oWare = oBook.chapters[0].combinedWares[0];
            // The numeric combinationId 42 comes back as the string id "42".
            Assert.Equal("42", oWare.id);
            Assert.Equal("分数的意义", oWare.title);
            Assert.Equal(3, oWare.likeNum);
            // The ware's bookId comes from the enclosing list reply, since the ware entry carries
            // none.
            Assert.Equal(BookId, oWare.bookId);
        }

        [Fact]
        public void UpdatedBookList_MarksHeldAndNewCatalogueBooks_ARefusalEndsTheUpdate()
        {
            // Book cwb2 joins the catalogue after the index was seeded: the next load takes it in.
            BookInfoList.GetInstance().bookList.Add(new BookBean("cwb2", "七年级下"));
            // The next load picks up cwb2 from the catalogue. Removing it again straight away
            // leaves the shared catalogue as seeded for other tests.
            CombinedWareDataCntr.instance.LoadAllLocalCachedData();
            BookInfoList.GetInstance().bookList.RemoveAt(BookInfoList.GetInstance().bookList.Count - 1);
            // Three books report updates. cwb1 and cwb2 are known and are marked in reply order.
            // nobook is in neither the catalogue nor the data, so it is dropped.
            CombinedWareDataCntr.instance.UpdateBookInfoFromServer(JsonMapper.ToObject(
                "[{\"bookId\":\"" + BookId + "\",\"maxUpdateTime\":\"2026-12-02 00:00:00\"},{\"bookId\":\"cwb2\",\"maxUpdateTime\":\"2026-12-02 00:00:00\"}," +
                "{\"bookId\":\"nobook\",\"maxUpdateTime\":\"2026-12-02 00:00:00\"}]"));

            Assert.Equal(new List<string> { BookId, "cwb2" }, CombinedWareDataCntr.instance.GetUpdateBookIds());
            // The shared pending list is emptied, so later tests start with no books marked.
            CombinedWareDataCntr.instance.GetUpdateBookIds().Clear();
            // A refused own or open book list ends the update, which unlocks the tab.
            foreach (string sType in new[] { "getUpdatedBookList", "getUpdatedOpenBookList" })
            {
                // The flag is forced false before each refusal, to show that a code 1 reply on its
                // own sets it back.
                CombinedWareToServer.GetInstance().isUpdateEnd = false;
                CombinedWareToServer.GetInstance().ClientPostResult("{\"type\":\"" + sType + "\",\"code\":1,\"msg\":\"busy\"}");
                Assert.True(CombinedWareToServer.GetInstance().isUpdateEnd);
            }
        }

        [Fact]
        public void Create_SendsTheNewWareAndLoadsTheReply()
        {
            CombinedWareBean oBean = NewBean(501, "新课");
            List<CombinedWareBean> oResult = null;
            ManualResetEvent oDone = new ManualResetEvent(false);
            CombinedWareAdderToServer oToServer = new CombinedWareAdderToServer();
            oToServer.OnSuccess += oBeans => { oResult = oBeans; oDone.Set(); };

            JsonData oRequest;
            using (Loopback oServer = Serve(oReq => BookListReply("addCourseCombination", Ware(43, "新课"))))
            {
                // The request reaches the listener on its own thread. NextRequest reads it, and
                // OnSuccess fires once the reply is handled.
                oToServer.PublishCombinedWareToServer(oBean, true);

                oRequest = TestData.NextRequest(oServer, "addCourseCombination");
                Assert.True(oDone.WaitOne(10000));
            }
            Assert.Equal(BookId, (string)oRequest["bookId"]);
            JsonData oSent = oRequest["jsonData"][0];
            // A new ware is sent with no combinationId. The reply assigns 43.
            Assert.False(oSent.ContainsKey("combinationId"));
            Assert.Equal("新课", (string)oSent["title"]);
            Assert.Equal(501, (int)oSent["unitId"]);
            // OnSuccess hands back the very bean that was sent, not one rebuilt from the reply.
            Assert.Same(oBean, oResult[0]);
            Assert.Equal("新课", CombinedWareDataCntr.instance.GetCombinedWare("43").title);
            // Once the add succeeds, no cached bean is left for the book.
            Assert.Empty(CombinedWareDataCntr.instance.cacheData.GetCachedBeans(BookId, true));
        }

        [Fact]
        public void Cache_AWareWithoutMaterialsReloads_AndAnEmptiedCacheStillLoads()
        {
            CombinedWareBean oBean = NewBean(501, "缓存课");
            oBean.elements.Clear();
            CombinedwareCacheDataCntr oCache = CombinedWareDataCntr.instance.cacheData;
            oCache.Add(oBean);
            // A ware with no materials is still cached and read back, with an empty element list.
            Assert.Empty(Assert.Single(oCache.CachedWareBeans()).elements);

            oCache.Delete(oBean);

            // Deleting the only entry leaves a cache that still reads, as an empty list.
            Assert.Empty(oCache.CachedWareBeans());
        }

        [Fact]
        public void Edit_SendsTheIdAndReportsTheAudit()
        {
            // Ware 42 is loaded into the data container first, so the edit starts from a known
            // copy.
            CombinedWareDataCntr.instance.LoadOneBookList(BookId, JsonMapper.ToObject(BookListReply("getBookCombinationList", Ware(42, "分数的意义"))));
            CombinedWareBean oBean = CombinedWareDataCntr.instance.GetCombinedWare("42");
            oBean.title = "改过的课";
            oBean.AddElement(new LessonMaterial("c1", LessonMaterialType.CourseWare, "课件一", ""));
            bool bAudit = false;
            ManualResetEvent oDone = new ManualResetEvent(false);
            CombinedWareEditorToServer oToServer = new CombinedWareEditorToServer();
            oToServer.OnSuccess += (oBeans, bNeedAudit) => { bAudit = bNeedAudit; oDone.Set(); };

            // auditMsg 1 in the reply reaches the handler as bNeedAudit true.
            using (Loopback oServer = Serve(oReq => BookListReply("editCourseCombination", Ware(42, "改过的课"), ",\"auditMsg\":1")))
            {
                oToServer.PublishCombinedWareToServer(oBean, true);

                // Unlike create, an edit sends the numeric combinationId of the ware.
                Assert.Equal(42, (int)TestData.NextRequest(oServer, "editCourseCombination")["jsonData"][0]["combinationId"]);
                Assert.True(oDone.WaitOne(10000));
            }
            Assert.True(bAudit);
            Assert.Equal("改过的课", CombinedWareDataCntr.instance.GetCombinedWare("42").title);
        }

        [Fact]
        public void Like_TakesTheCountFromTheReplyAndIsLimitedToFiveADay()
        {
            CombinedWareBean oBean = new CombinedWareBean(501, "77", "课", "李老师", 1, "", "", CombinedWareBean.IsOpen);
            ManualResetEvent oDone = new ManualResetEvent(false);
            CombinedWareLikeToServer oToServer = new CombinedWareLikeToServer();
            oToServer.OnSuccess += b => oDone.Set();
            // Init, delete the config file, then Init again: the second Init starts the day's like
            // counts from nothing, whatever an earlier test saved.
            ThumbsUpManager.Instance.Init();
            File.Delete(ThumbsUpManager.m_ConfigFile);
            ThumbsUpManager.Instance.Init();

            // The reply echoes the requested combinationId and reports likeNum 8.
            using (Loopback oServer = Serve(oReq => "{\"type\":\"likeCombination\",\"code\":0,\"msg\":\"\",\"data\":{\"combinationId\":\"" + (string)oReq["combinationId"] + "\",\"likeNum\":8}}"))
            {
                oToServer.ThumbUpCombinedWareToServer(oBean);

                Assert.Equal("77", (string)TestData.NextRequest(oServer, "likeCombination")["combinationId"]);
                Assert.True(oDone.WaitOne(10000));
            }
            // The count is taken from the reply's likeNum, not worked out locally.
            Assert.Equal(8, oBean.likeNum);
            // One ware may be liked five times a day: IsAddable holds before each of the five adds
            // and fails after them.
            for (int i = 0; i < 5; i++)
            {
                Assert.True(ThumbsUpManager.Instance.IsAddable("CombinedWare", oBean.id));
                ThumbsUpManager.Instance.AddThumbsUp("CombinedWare", oBean.id);
            }
            Assert.False(ThumbsUpManager.Instance.IsAddable("CombinedWare", oBean.id));
        }

        [Fact]
        public void Like_EarlierDaysDoNotCount()
        {
            ThumbsUpManager.Instance.Init();
            StringBuilder oOld = new StringBuilder("{\"CombinedWare\":[");
            for (int i = 0; i < 5; i++)
            {
                oOld.Append(i == 0 ? "" : ",").Append("{\"beanId\":\"" + i + "\",\"createDate\":\"2000-01-01\"}");
            }
            // Five likes are written with a createDate long past, which would reach the daily
            // limit if it counted.
            File.WriteAllText(ThumbsUpManager.m_ConfigFile, oOld.Append("]}").ToString());

            Assert.True(ThumbsUpManager.Instance.IsAddable("CombinedWare", "1"));
        }

        [Fact]
        public void Delete_SendsTheIdAndReloadsTheBook()
        {
            CombinedWareDataCntr.instance.LoadOneBookList(BookId, JsonMapper.ToObject(BookListReply("getBookCombinationList", Ware(44, "要删的课"))));
            CombinedWareBean oBean = CombinedWareDataCntr.instance.GetCombinedWare("44");
            ManualResetEvent oDone = new ManualResetEvent(false);
            CombinedWareRemoverToServer oToServer = new CombinedWareRemoverToServer();
            oToServer.OnSuccess += () => oDone.Set();

            JsonData oRequest;
            using (Loopback oServer = Serve(oReq => BookListReply("delCourseCombination")))
            {
                oToServer.DeleteCombinedWareToServer(oBean);

                oRequest = TestData.NextRequest(oServer, "delCourseCombination");
                Assert.True(oDone.WaitOne(10000));
            }
            // The id goes out as a combinationIds string beside the bookId. The reply's empty unit
            // 501 replaces the book's wares, so 44 no longer resolves.
            Assert.Equal("44", (string)oRequest["combinationIds"]);
            Assert.Equal(BookId, (string)oRequest["bookId"]);
            Assert.Null(CombinedWareDataCntr.instance.GetCombinedWare("44"));
        }

        [Fact]
        public void MakePublic_SendsTheFlagAndTakesTheStateFromTheReply()
        {
            CombinedWareBean oBean = new CombinedWareBean(501, "45", "课", "李老师", 1, "", "", 2);
            string sMsg = null;
            ManualResetEvent oDone = new ManualResetEvent(false);
            CombinedWareEditorToServer oToServer = new CombinedWareEditorToServer();
            oToServer.OnSetSuccess += (b, s, bAudit) => { sMsg = s; oDone.Set(); };

            using (Loopback oServer = Serve(oReq => "{\"type\":\"setCombinationStatus\",\"code\":0,\"msg\":\"ok\",\"data\":{\"isOpen\":3}}"))
            {
                // The request asks for isOpen 1, sent as a string.
                oToServer.SetOpenStatus2Server(oBean, 1);

                JsonData oSent = TestData.NextRequest(oServer, "setCombinationStatus");
                Assert.Equal("45", (string)oSent["combinationId"]);
                Assert.Equal("1", (string)oSent["isOpen"]);
                Assert.True(oDone.WaitOne(10000));
            }
            // openFlag takes 3 from the reply rather than the requested 1. The handler receives a
            // fixed message, not the reply's msg of ok.
            Assert.Equal(3, oBean.openFlag);
            Assert.Equal("感谢辛勤的园丁！审核通过后其他老师可见", sMsg);
        }

        [Fact]
        public void UploadDesignAndVideo_StoresTheFilesAndSetsTheirUrls()
        {
            // A fresh temp folder holds the source files. QINIU_LOCAL_ROOT points upload storage
            // at its store subfolder, so stored files can be read back from disk.
            string sDir = Path.Combine(Path.GetTempPath(), "mt-cw-upload-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(sDir);
            string sOldRoot = Environment.GetEnvironmentVariable("QINIU_LOCAL_ROOT");
            Environment.SetEnvironmentVariable("QINIU_LOCAL_ROOT", Path.Combine(sDir, "store"));
            CombinedWareBean oBean = new CombinedWareBean(501, "46", "课", "李老师", 1, "", "", 2);
            List<string> arrSet = new List<string>();
            // Two signals are awaited, one for each of the design and video set calls.
            CountdownEvent oDone = new CountdownEvent(2);
            CombinedWareEditorToServer oToServer = new CombinedWareEditorToServer();
            oToServer.OnSetSuccess += (b, sUrl, bAudit) => { arrSet.Add(sUrl + " " + bAudit); oDone.Signal(); };

            // Every reply echoes the request's type and carries auditMsg 1, which reaches the
            // handler as true.
            using (Loopback oServer = Serve(oReq => "{\"type\":\"" + (string)oReq["type"] + "\",\"code\":0,\"msg\":\"\",\"auditMsg\":1}"))
            {
                // As the details view does: the file goes to storage, then its URL to the ware.
                File.WriteAllText(Path.Combine(sDir, "design.pdf"), "design");
                // UploadFile returns an array whose second entry is the stored file's URL. That
                // URL is what gets sent to the ware.
                string sDesign = Uploader.UploadFile(Path.Combine(sDir, "design.pdf"), UserId)[1];
                oToServer.SetDesignUrl2Server(oBean, sDesign);
                Assert.Equal(sDesign, (string)TestData.NextRequest(oServer, "setCombinationDesign")["design"]);
                File.WriteAllText(Path.Combine(sDir, "lesson.mp4"), "video");
                string sVideo = Uploader.UploadFile(Path.Combine(sDir, "lesson.mp4"), UserId)[1];
                oToServer.SetVideoUrl2Server(oBean, sVideo);
                Assert.Equal(sVideo, (string)TestData.NextRequest(oServer, "setCombinationVideo")["video"]);
                Assert.True(oDone.Wait(10000));
                // The old storage root is restored before the asserts, so a failure cannot leave
                // it changed for later tests.
                Environment.SetEnvironmentVariable("QINIU_LOCAL_ROOT", sOldRoot);

                Assert.Equal(new List<string> { sDesign + " True", sVideo + " True" }, arrSet);
                // Each file lands in the bucket folder at its URL's path, so that path leads back
                // to the uploaded content.
                Assert.Equal("design", File.ReadAllText(Path.Combine(sDir, "store", "example-bucket", new Uri(sDesign).AbsolutePath.TrimStart('/'))));
                Assert.Equal("video", File.ReadAllText(Path.Combine(sDir, "store", "example-bucket", new Uri(sVideo).AbsolutePath.TrimStart('/'))));
            }
            Directory.Delete(sDir, true);
        }

        [Fact]
        public void DownloadAll_EveryFileArrives_OrAnUnreachableOneEndsInError()
        {
            // Every request is answered with "file " plus its path, so each saved file shows which
            // URL it came from.
            using (Loopback oServer = TestData.Serve((sPath, sBody) => "file " + sPath))
            {
                CombinedWareBean oBean = WareOfResources(oServer.Url + "files/", "a601.mp4", "b602.pptx");

                // All is reported once both materials are saved.
                Assert.Equal("All", DownloadAll(oBean));
                Assert.Equal("file /files/a601.mp4", File.ReadAllText(oBean.elements[0].localFile));
                Assert.Equal("file /files/b602.pptx", File.ReadAllText(oBean.elements[1].localFile));
            }
            // Binding port 0 lets the system pick a free port. Stopping the listener straight away
            // leaves nothing listening there, so the download's connection fails.
            TcpListener oPort = new TcpListener(IPAddress.Loopback, 0);
            oPort.Start();
            int nPort = ((IPEndPoint)oPort.LocalEndpoint).Port;
            oPort.Stop();
            CombinedWareBean oUnreachable = WareOfResources("http://127.0.0.1:" + nPort + "/files/", "c601.mp4");

            // A failed material ends the whole download with Error and leaves no local file
            // behind.
            Assert.Equal("Error", DownloadAll(oUnreachable));
            Assert.False(File.Exists(oUnreachable.elements[0].localFile));
        }

        [Fact]
        public void LessonFolder_AddsRefusesADuplicateDeletesAndSaves()
        {
            // TryAddMaterial takes a UIElement that Mono cannot load: the add it makes without one
            // (AddMaterial) and the duplicate check it refuses on (ExistSameMaterial).
            LessonMaterialWarehouse oFolder = LessonMaterialWarehouse.GetInstance();
            // Materials are added through reflection into the shared singleton folder.
            MethodInfo oAdd = typeof(LessonMaterialWarehouse).GetMethod("AddMaterial", BindingFlags.NonPublic | BindingFlags.Instance);
            oAdd.Invoke(oFolder, new object[] { new LessonMaterial("901", LessonMaterialType.CourseWare, "", "") });
            oAdd.Invoke(oFolder, new object[] { new LessonMaterial("902", LessonMaterialType.CourseWare, "", "") });

            // A new LessonMaterial with the same id and type counts as already present, so
            // equality does not rest on the instance.
            Assert.True(oFolder.ExistSameMaterial(new LessonMaterial("901", LessonMaterialType.CourseWare, "", "")));
            // As a new combination does with the materials it accepted.
            oFolder.Delete(new LessonMaterial("901", LessonMaterialType.CourseWare, "", ""));

            // Find returns -1 for a material no longer held.
            Assert.Equal(-1, oFolder.Find(new LessonMaterial("901", LessonMaterialType.CourseWare, "", "")));
            // The delete has already written LessonMaterials.json under the user's folder, and
            // only 902 remains in its list.
            JsonData oSaved = JsonMapper.ToObject(File.ReadAllText(EnvironmentPath.persistentCombinedWarePath + "/" + UserId + "/LessonMaterials.json"))["list"];
            Assert.Equal(1, oSaved.Count);
            Assert.Equal("902", (string)oSaved[0]["id"]);
            // 902 is removed as well, so the shared folder and its file are empty for later tests.
            oFolder.Delete(new LessonMaterial("902", LessonMaterialType.CourseWare, "", ""));
        }
    }
}
