using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using BraneTor;
using BraneTor.UserData;
using LitJson;
using MagicTeacher.CombinedWare;
using MagicTeacher.Models.Utils.Beans;
using MagicTeacher.Src.Business.ThumbsUp;
using Xunit;

namespace MagicTeacher.Tests
{
    /// <summary>
    /// Combined courseware: list sync, create, edit, like and delete, with server replies from a
    /// loopback listener on 127.0.0.1. Wares carry no resolved materials: resolving one reaches
    /// MyResourcesContainer, whose view-typed field cannot load without WPF.
    /// </summary>
    public class CombinedWareTests
    {
        private const string UserId = TestData.UserId;
        private const string BookId = "cwb1";

        private static readonly object s_Lock = new object();
        private static bool s_Ready;

        public CombinedWareTests()
        {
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
            return TestData.Serve((sPath, sBody) => oReply(JsonMapper.ToObject(sBody)));
        }

        /// <summary>
        /// A book list reply: unit 501 with the given wares.
        /// </summary>
        private static string BookListReply(string sType, string sWares = "", string sExtra = "")
        {
            return "{\"type\":\"" + sType + "\",\"code\":0,\"msg\":\"\"" + sExtra + ",\"data\":{\"bookId\":\"" + BookId + "\",\"maxUpdateTime\":\"2026-12-01 10:00:00\"," +
                "\"unitIds\":{\"501\":{\"unitName\":\"第一单元\"" + sWares + "}}}}";
        }

        private static string Ware(int nId, string sTitle)
        {
            return ",\"w" + nId + "\":{\"combinationId\":" + nId + ",\"title\":\"" + sTitle + "\",\"teacher\":\"李老师\",\"backGroundPic\":1," +
                "\"createTime\":\"2026-11-30 09:00:00\",\"updateTime\":\"2026-11-30 09:00:00\",\"isOpen\":2,\"desc\":\"简介\",\"design\":\"\",\"video\":\"\"," +
                "\"likeNum\":3,\"isDigest\":2,\"userId\":\"" + UserId + "\",\"userName\":\"\",\"userHeadUrl\":\"\"," +
                "\"contentJson\":[]}";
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
        public void ListSync_ABookListReplyIsSavedAndLoadedAtTheNextStart()
        {
            // The calls CombinedWareToServer makes for a getBookCombinationList reply.
            JsonData oReply = JsonMapper.ToObject(BookListReply("getBookCombinationList", Ware(42, "分数的意义")));
            CombinedWareDataCntr oCntr = CombinedWareDataCntr.instance;
            oCntr.UpdateBookTime(BookId, (string)oReply["data"]["maxUpdateTime"]);
            oCntr.LoadOneBookList(BookId, oReply);
            oCntr.SaveOneBookList(BookId, oReply);

            oCntr.LoadAllLocalCachedData();

            CombinedWareBookBean oBook = oCntr.GetBook(BookId);
            Assert.Equal("2026-12-01 10:00:00", oBook.maxUpdateTime);
            Assert.Equal(501, oBook.chapters[0].id);
            CombinedWareBean oWare = oBook.chapters[0].combinedWares[0];
            Assert.Equal("42", oWare.id);
            Assert.Equal("分数的意义", oWare.title);
            Assert.Equal(3, oWare.likeNum);
            Assert.Equal(BookId, oWare.bookId);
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
            CombinedWareBean oBean = NewBean(501, "新课");
            List<CombinedWareBean> oResult = null;
            ManualResetEvent oDone = new ManualResetEvent(false);
            CombinedWareAdderToServer oToServer = new CombinedWareAdderToServer();
            oToServer.OnSuccess += oBeans => { oResult = oBeans; oDone.Set(); };

            JsonData oRequest;
            using (Loopback oServer = Serve(oReq => BookListReply("addCourseCombination", Ware(43, "新课"))))
            {
                oToServer.PublishCombinedWareToServer(oBean, true);

                oRequest = TestData.NextRequest(oServer, "addCourseCombination");
                Assert.True(oDone.WaitOne(10000));
            }
            Assert.Equal(BookId, (string)oRequest["bookId"]);
            JsonData oSent = oRequest["jsonData"][0];
            Assert.False(oSent.ContainsKey("combinationId"));
            Assert.Equal("新课", (string)oSent["title"]);
            Assert.Equal(501, (int)oSent["unitId"]);
            Assert.Same(oBean, oResult[0]);
            Assert.Equal("新课", CombinedWareDataCntr.instance.GetCombinedWare("43").title);
            Assert.Empty(CombinedWareDataCntr.instance.cacheData.GetCachedBeans(BookId, true));
        }

        [Fact]
        public void Cache_AnEmptiedCacheStillLoads()
        {
            CombinedWareBean oBean = NewBean(501, "缓存课");
            CombinedwareCacheDataCntr oCache = CombinedWareDataCntr.instance.cacheData;
            oCache.Add(oBean);

            oCache.Delete(oBean);

            Assert.Empty(oCache.CachedWareBeans());
        }

        [Fact]
        public void Edit_SendsTheIdAndReportsTheAudit()
        {
            CombinedWareDataCntr.instance.LoadOneBookList(BookId, JsonMapper.ToObject(BookListReply("getBookCombinationList", Ware(42, "分数的意义"))));
            CombinedWareBean oBean = CombinedWareDataCntr.instance.GetCombinedWare("42");
            oBean.title = "改过的课";
            oBean.AddElement(new LessonMaterial("c1", LessonMaterialType.CourseWare, "课件一", ""));
            bool bAudit = false;
            ManualResetEvent oDone = new ManualResetEvent(false);
            CombinedWareEditorToServer oToServer = new CombinedWareEditorToServer();
            oToServer.OnSuccess += (oBeans, bNeedAudit) => { bAudit = bNeedAudit; oDone.Set(); };

            using (Loopback oServer = Serve(oReq => BookListReply("editCourseCombination", Ware(42, "改过的课"), ",\"auditMsg\":1")))
            {
                oToServer.PublishCombinedWareToServer(oBean, true);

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
            ThumbsUpManager.Instance.Init();
            File.Delete(ThumbsUpManager.m_ConfigFile);
            ThumbsUpManager.Instance.Init();

            using (Loopback oServer = Serve(oReq => "{\"type\":\"likeCombination\",\"code\":0,\"msg\":\"\",\"data\":{\"combinationId\":\"" + (string)oReq["combinationId"] + "\",\"likeNum\":8}}"))
            {
                oToServer.ThumbUpCombinedWareToServer(oBean);

                Assert.Equal("77", (string)TestData.NextRequest(oServer, "likeCombination")["combinationId"]);
                Assert.True(oDone.WaitOne(10000));
            }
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
            Assert.Equal("44", (string)oRequest["combinationIds"]);
            Assert.Equal(BookId, (string)oRequest["bookId"]);
            Assert.Null(CombinedWareDataCntr.instance.GetCombinedWare("44"));
        }
    }
}
