using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using BraneTor;
using BraneTor.UserData;
using Download;
using LitJson;
using MagicTeacher.CombinedWare;
using MagicTeacher.Microlecture;
using MagicTeacher.Models.Utils.Beans;
using MagicTeacher.Src.Business.ThumbsUp;
using Xunit;

namespace MagicTeacher.Tests
{
    /// <summary>
    /// Combined courseware: list sync, create, edit, like, delete, lesson folder and the combined
    /// download list. Server replies come from a loopback listener on 127.0.0.1.
    /// </summary>
    public class CombinedWareTests
    {
        private const string UserId = "7001";
        private const string BookId = "cwb1";

        private static readonly object s_Lock = new object();
        private static bool s_Ready;
        private static HttpListener s_Listener;
        private static Func<JsonData, string> s_Reply;
        private static JsonData s_LastRequest;

        public CombinedWareTests()
        {
            lock (s_Lock)
            {
                if (s_Ready)
                {
                    return;
                }
                string sRoot = Path.Combine(Path.GetTempPath(), "cwtests-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(sRoot);
                if (string.IsNullOrEmpty((string)typeof(EnvironmentPath).GetField("s_LocalUnityPath", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)))
                {
                    SetStatic(typeof(EnvironmentPath), "s_LocalUnityPath", sRoot);
                }
                SetStatic(typeof(EnvironmentPath), "s_CombinedWarePath", sRoot + "/CombinedWare");
                SetStatic(typeof(EnvironmentPath), "s_ThumbsupPath", sRoot + "/ThumbsUp");
                SetStatic(typeof(EnvironmentPath), "s_MicrolecturePath", sRoot + "/Microlecture");

                UserStaticData.userId = UserId;
                UserMsgToServer.Instance.SetUserInfo(new UserInfo("老师", "", ""));
                typeof(StartNetworkingSorting).GetProperty("isSuccess").GetSetMethod(true).Invoke(StartNetworkingSorting.Instance, new object[] { true });

                // The catalogue: book cwb1 holds units 501 and 502.
                BookInfoList.GetInstance().ReadServerJson(JsonMapper.ToObject(
                    "{\"type\":\"getCourseUnitList\",\"code\":0,\"data\":{\"maxUpdateTime\":\"2026-01-01 00:00:00\",\"list\":{" +
                    "\"gradeVolumes\":[{\"bookId\":\"" + BookId + "\",\"name\":\"七年级上\"}]," +
                    "\"unitLists\":{\"" + BookId + "\":[{\"unitId\":\"501\",\"name\":\"第一单元\"},{\"unitId\":\"502\",\"name\":\"第二单元\"}]}}}}"));

                StartListener();
                CombinedWareDataCntr.instance.LoadAllLocalCachedData();
                s_Ready = true;
            }
        }

        #region loopback

        private static void SetStatic(Type oType, string sField, object oValue)
        {
            oType.GetField(sField, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, oValue);
        }

        private static void StartListener()
        {
            for (int nPort = 18700; ; nPort++)
            {
                try
                {
                    s_Listener = new HttpListener();
                    s_Listener.Prefixes.Add("http://127.0.0.1:" + nPort + "/");
                    s_Listener.Start();
                    ChangeToServerUrl.SetServerUrl("http://127.0.0.1:" + nPort);
                    break;
                }
                catch (HttpListenerException) { }
            }
            new Thread(() =>
            {
                while (true)
                {
                    HttpListenerContext oCtx = s_Listener.GetContext();
                    string sBody = new StreamReader(oCtx.Request.InputStream, Encoding.UTF8).ReadToEnd();
                    JsonData oRequest = JsonMapper.ToObject(sBody);
                    s_LastRequest = oRequest;
                    byte[] arrReply = Encoding.UTF8.GetBytes(s_Reply(oRequest));
                    oCtx.Response.OutputStream.Write(arrReply, 0, arrReply.Length);
                    oCtx.Response.Close();
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// A book list reply: unit 501 with the given wares.
        /// </summary>
        private static string BookListReply(string sType, string sWares = "", string sExtra = "")
        {
            return "{\"type\":\"" + sType + "\",\"code\":0,\"msg\":\"\"" + sExtra + ",\"data\":{\"bookId\":\"" + BookId + "\",\"maxUpdateTime\":\"2026-12-01 10:00:00\"," +
                "\"unitIds\":{\"501\":{\"unitName\":\"第一单元\"" + sWares + "}}}}";
        }

        private static string Ware(int nId, string sTitle, int nLikeNum = 3)
        {
            return ",\"w" + nId + "\":{\"combinationId\":" + nId + ",\"title\":\"" + sTitle + "\",\"teacher\":\"李老师\",\"backGroundPic\":1," +
                "\"createTime\":\"2026-11-30 09:00:00\",\"updateTime\":\"2026-11-30 09:00:00\",\"isOpen\":2,\"desc\":\"简介\",\"design\":\"\",\"video\":\"\"," +
                "\"likeNum\":" + nLikeNum + ",\"isDigest\":2,\"userId\":\"" + UserId + "\",\"userName\":\"\",\"userHeadUrl\":\"\"," +
                "\"contentJson\":[{\"type\":" + (int)LessonMaterialType.CourseWare + ",\"id\":\"c1\"}]}";
        }

        private static CombinedWareBean NewBean(int nUnitId, string sTitle)
        {
            CombinedWareBean oBean = new CombinedWareBean(nUnitId, sTitle, "李老师", 1, "简介", CombinedWareBean.IsOpen);
            oBean.grade = "七年级上";
            oBean.unitName = "单元";
            oBean.AddElement(new LessonMaterial("c1", LessonMaterialType.CourseWare, "课件一", ""));
            return oBean;
        }

        #endregion

        [Fact]
        public void ListSync_LoadsTheBookFromTheServerReply()
        {
            s_Reply = oReq => BookListReply("getBookCombinationList", Ware(42, "分数的意义"));
            ManualResetEvent oDone = new ManualResetEvent(false);
            OnUpdateBookwareDelegate oHandler = () => oDone.Set();
            CombinedWareToServer.GetInstance().OnUpdateBookware += oHandler;

            CombinedWareToServer.GetInstance().GetCombinedwaresByBook(BookId);

            Assert.True(oDone.WaitOne(10000));
            CombinedWareToServer.GetInstance().OnUpdateBookware -= oHandler;
            Assert.Equal("getBookCombinationList", (string)s_LastRequest["type"]);
            Assert.Equal(BookId, (string)s_LastRequest["bookId"]);
            Assert.Equal(UserId, (string)s_LastRequest["userId"]);

            CombinedWareChapterBean oChapter = CombinedWareDataCntr.instance.GetBook(BookId).chapters[0];
            Assert.Equal(501, oChapter.id);
            CombinedWareBean oWare = oChapter.combinedWares[0];
            Assert.Equal("42", oWare.id);
            Assert.Equal("分数的意义", oWare.title);
            Assert.Equal(3, oWare.likeNum);
            Assert.Equal("c1", oWare.elements[0].id);
            Assert.Equal("2026-12-01 10:00:00", CombinedWareDataCntr.instance.GetBook(BookId).maxUpdateTime);
        }

        [Fact]
        public void UpdatedBookList_MarksOnlyKnownBooks()
        {
            CombinedWareDataCntr.instance.GetUpdateBookIds().Clear();
            CombinedWareDataCntr.instance.UpdateBookInfoFromServer(JsonMapper.ToObject(
                "[{\"bookId\":\"" + BookId + "\",\"maxUpdateTime\":\"2026-12-02 00:00:00\"},{\"bookId\":\"nobook\",\"maxUpdateTime\":\"2026-12-02 00:00:00\"}]"));

            Assert.Equal(new List<string> { BookId }, CombinedWareDataCntr.instance.GetUpdateBookIds());
            CombinedWareDataCntr.instance.GetUpdateBookIds().Clear();
        }

        [Fact]
        public void Create_SendsTheNewWareAndLoadsTheReply()
        {
            s_Reply = oReq => BookListReply("addCourseCombination", Ware(43, "新课"));
            CombinedWareBean oBean = NewBean(501, "新课");
            List<CombinedWareBean> oResult = null;
            ManualResetEvent oDone = new ManualResetEvent(false);
            CombinedWareAdderToServer oToServer = new CombinedWareAdderToServer();
            oToServer.OnSuccess += oBeans => { oResult = oBeans; oDone.Set(); };

            oToServer.PublishCombinedWareToServer(oBean, true);

            Assert.True(oDone.WaitOne(10000));
            Assert.Equal("addCourseCombination", (string)s_LastRequest["type"]);
            Assert.Equal(BookId, (string)s_LastRequest["bookId"]);
            JsonData oSent = s_LastRequest["jsonData"][0];
            Assert.False(oSent.ContainsKey("combinationId"));
            Assert.Equal("新课", (string)oSent["title"]);
            Assert.Equal(501, (int)oSent["unitId"]);
            Assert.Same(oBean, oResult[0]);
            Assert.Equal("新课", CombinedWareDataCntr.instance.GetCombinedWare("43").title);
            Assert.Empty(CombinedWareDataCntr.instance.cacheData.GetCachedBeans(BookId, true));
        }

        [Fact]
        public void CreateFailure_KeepsTheCachedWareInANewChapter()
        {
            s_Reply = oReq => "{\"type\":\"addCourseCombination\",\"code\":1,\"msg\":\"失败\"}";
            CombinedWareBean oBean = NewBean(502, "离线课");
            ManualResetEvent oDone = new ManualResetEvent(false);
            CombinedWareAdderToServer oToServer = new CombinedWareAdderToServer();
            oToServer.OnFailed += oBeans => oDone.Set();

            oToServer.PublishCombinedWareToServer(oBean, true);

            Assert.True(oDone.WaitOne(10000));
            CombinedWareChapterBean oChapter = CombinedWareDataCntr.instance.GetBook(BookId).chapters.Find(c => c.id == 502);
            Assert.Equal(oBean.id, oChapter.combinedWares[0].id);
            CombinedWareDataCntr.instance.cacheData.Delete(oBean);
        }

        [Fact]
        public void Edit_SendsTheIdAndReportsTheAudit()
        {
            s_Reply = oReq => BookListReply("editCourseCombination", Ware(42, "改过的课"), ",\"auditMsg\":1");
            CombinedWareBean oBean = new CombinedWareBean(501, "42", "改过的课", "李老师", 1, "2026-11-30 09:00:00", "2026-11-30 09:00:00", CombinedWareBean.IsOpen);
            oBean.grade = "七年级上";
            oBean.unitName = "第一单元";
            bool bAudit = false;
            ManualResetEvent oDone = new ManualResetEvent(false);
            CombinedWareEditorToServer oToServer = new CombinedWareEditorToServer();
            oToServer.OnSuccess += (oBeans, bNeedAudit) => { bAudit = bNeedAudit; oDone.Set(); };

            oToServer.PublishCombinedWareToServer(oBean, true);

            Assert.True(oDone.WaitOne(10000));
            Assert.Equal("editCourseCombination", (string)s_LastRequest["type"]);
            Assert.Equal(42, (int)s_LastRequest["jsonData"][0]["combinationId"]);
            Assert.True(bAudit);
            Assert.Equal("改过的课", CombinedWareDataCntr.instance.GetCombinedWare("42").title);
        }

        [Fact]
        public void Like_TakesTheCountFromTheReplyAndIsLimitedToFiveADay()
        {
            s_Reply = oReq => "{\"type\":\"likeCombination\",\"code\":0,\"msg\":\"\",\"data\":{\"combinationId\":\"" + (string)oReq["combinationId"] + "\",\"likeNum\":8}}";
            CombinedWareBean oBean = new CombinedWareBean(501, "77", "课", "李老师", 1, "", "", CombinedWareBean.IsOpen);
            ManualResetEvent oDone = new ManualResetEvent(false);
            CombinedWareLikeToServer oToServer = new CombinedWareLikeToServer();
            oToServer.OnSuccess += b => oDone.Set();
            ThumbsUpManager.Instance.Init();
            File.Delete(ThumbsUpManager.m_ConfigFile);
            ThumbsUpManager.Instance.Init();

            oToServer.ThumbUpCombinedWareToServer(oBean);

            Assert.True(oDone.WaitOne(10000));
            Assert.Equal("likeCombination", (string)s_LastRequest["type"]);
            Assert.Equal(8, oBean.likeNum);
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
            File.WriteAllText(ThumbsUpManager.m_ConfigFile, oOld.Append("]}").ToString());

            Assert.True(ThumbsUpManager.Instance.IsAddable("CombinedWare", "1"));
        }

        [Fact]
        public void Delete_SendsTheIdAndReloadsTheBook()
        {
            s_Reply = oReq => BookListReply("getBookCombinationList", Ware(44, "要删的课"));
            ManualResetEvent oLoaded = new ManualResetEvent(false);
            OnUpdateBookwareDelegate oHandler = () => oLoaded.Set();
            CombinedWareToServer.GetInstance().OnUpdateBookware += oHandler;
            CombinedWareToServer.GetInstance().GetCombinedwaresByBook(BookId);
            Assert.True(oLoaded.WaitOne(10000));
            CombinedWareToServer.GetInstance().OnUpdateBookware -= oHandler;
            CombinedWareBean oBean = CombinedWareDataCntr.instance.GetCombinedWare("44");

            s_Reply = oReq => BookListReply("delCourseCombination");
            ManualResetEvent oDone = new ManualResetEvent(false);
            CombinedWareRemoverToServer oToServer = new CombinedWareRemoverToServer();
            oToServer.OnSuccess += () => oDone.Set();

            oToServer.DeleteCombinedWareToServer(oBean);

            Assert.True(oDone.WaitOne(10000));
            Assert.Equal("delCourseCombination", (string)s_LastRequest["type"]);
            Assert.Equal("44", (string)s_LastRequest["combinationIds"]);
            Assert.Equal(BookId, (string)s_LastRequest["bookId"]);
            Assert.Null(CombinedWareDataCntr.instance.GetCombinedWare("44"));
        }

        [Fact]
        public void LessonFolder_MatchesByIdAndTypeAndSavesADelete()
        {
            string sFile = EnvironmentPath.persistentCombinedWarePath + "/" + UserId + "/LessonMaterials.json";
            StringBuilder oList = new StringBuilder("{\"list\":[");
            for (int i = 0; i < 10; i++)
            {
                oList.Append(i == 0 ? "" : ",").Append("{\"id\":\"m" + i + "\",\"type\":" + (int)LessonMaterialType.CourseWare + ",\"title\":\"t\",\"icon\":\"\"}");
            }
            FileHelper.WriteJson(sFile, oList.Append("]}").ToString());
            LessonMaterialWarehouse oFolder = LessonMaterialWarehouse.GetInstance();
            LessonMaterial oSame = new LessonMaterial("m3", LessonMaterialType.CourseWare, "", "");

            Assert.Equal(10, oFolder.materials.Count);
            Assert.True(oFolder.ExistSameMaterial(oSame));
            Assert.False(oFolder.ExistSameMaterial(new LessonMaterial("m3", LessonMaterialType.Microlecture, "", "")));

            oFolder.Delete(oSame);

            Assert.False(oFolder.ExistSameMaterial(oSame));
            Assert.Equal(9, JsonMapper.ToObject(File.ReadAllText(sFile))["list"].Count);
        }

        [Fact]
        public void DownloadList_QueuesOnlyMissingFilesOfValidMaterials()
        {
            MicrolectureContainer.Instance.LoadBookInfo(JsonMapper.ToObject(
                "{\"data\":{\"list\":[{\"gradeCode\":\"cwg\",\"gradeTitle\":\"\",\"url\":\"\",\"isValid\":1,\"pubId\":1}]}}"), false);
            MicrolectureContainer.Instance.LoadOneBook("cwg", JsonMapper.ToObject(
                "{\"timestamp\":\"\",\"unitIds\":{\"96001\":{\"unitName\":\"u\"," +
                "\"a\":{\"microCourseId\":96101,\"title\":\"微课一\",\"desc\":\"\",\"imgUrl\":\"\",\"videoUrl\":\"http://127.0.0.1/v/a.mp4\",\"duration\":\"\",\"tipIds\":\"\"}," +
                "\"b\":{\"microCourseId\":96102,\"title\":\"微课二\",\"desc\":\"\",\"imgUrl\":\"\",\"videoUrl\":\"http://127.0.0.1/v/b.mp4\",\"duration\":\"\",\"tipIds\":\"\"}}}}"));
            string sPresent = MicrolectureContainer.Instance.GetLectureVedioFile(MicrolectureContainer.Instance.GetMicrolectureById(96102));
            Directory.CreateDirectory(Path.GetDirectoryName(sPresent));
            File.WriteAllBytes(sPresent, new byte[6000]);
            CombinedWareBean oBean = new CombinedWareBean(501, "45", "课", "李老师", 1, "", "", CombinedWareBean.IsOpen);
            oBean.AddElement(new LessonMaterial("96101", LessonMaterialType.Microlecture));
            oBean.AddElement(new LessonMaterial("96102", LessonMaterialType.Microlecture));
            oBean.AddElement(new LessonMaterial("96199", LessonMaterialType.Microlecture));
            List<DownloadInfo> oList = null;
            CombinedwareDldMsgBuilder oBuilder = new CombinedwareDldMsgBuilder();
            oBuilder.OnMsgBuilderOver += arr => oList = arr;

            oBuilder.CreateMsg(oBean);

            DownloadInfo oInfo = Assert.Single(oList);
            Assert.Equal("http://127.0.0.1/v/a.mp4", oInfo.url);
            Assert.Equal(MicrolectureContainer.Instance.GetLectureVedioFile(MicrolectureContainer.Instance.GetMicrolectureById(96101)), oInfo.file);
            Assert.Equal(LessonMaterialType.Microlecture, oInfo.lessonMaterialType);
        }
    }
}
