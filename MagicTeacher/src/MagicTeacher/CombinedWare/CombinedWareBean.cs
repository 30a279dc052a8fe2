/*
 * Holds one combined courseware resource: its identity, the textbook unit and knowledge section it
 * is bound to, display and sharing fields, and an ordered list of LessonMaterial elements. Grade,
 * unit name, book id and the section binding are not stored but looked up in the BookInfoList
 * singleton by unitId, so they come out empty or zero until that catalog holds the unit. Several
 * states are kept as int flags, with 1 meaning yes, and read-only bool views over them. One
 * constructor makes a new local ware with a Guid id, and the other rebuilds a saved one from
 * server values. UpdateExtraField fills in the remaining fields after that, while Copy, IsSame and
 * IsDiffInMajorFields copy or compare whole wares.
 */
using System;
using System.Collections.Generic;
using MagicTeacher.Models.Utils.Beans;
using MagicTeacher.Src.Utils.UIHelper;

namespace MagicTeacher.CombinedWare
{
    /// <summary>
    /// 资源属性数据模型．先空着，等具体表结构按需添加；
    /// </summary>
    public class CombinedWareBean
    {
        /// <summary>
        /// Values 1 to 4 are the openFlag codes that openState turns into display text; isOpen is
        /// true only for code 1.
        /// </summary>
        public static readonly int IsOpen = 1;
        public static readonly int IsPrivate = 2;
        public static readonly int InExamine = 3;
        public static readonly int InCancel = 4;

        /// <summary>
        /// 资源Id
        /// </summary>
        public string id { get; private set; }

        private string m_Grade = "";
        /// <summary>
        /// 年级.这里的年级是统编教材中的年级是如"高一上"，而不是"高一"；
        /// </summary>
        public string grade
        {
            get
            {
                // An empty string counts as unset, so assigning "" makes the getter fall back to
                // the lookup below.
                if (m_Grade != "")

                    return m_Grade;
                // Falls back to the name of the book whose chapters include unitId, and gives ""
                // when no such book is found.
                BookBean thisBook = BookInfoList.GetInstance().GetBookOfChapter(unitId.ToString());
                if (thisBook == null) return "";
                return thisBook.bookName;
            }
            set
            {
                m_Grade = value;
            }
        }

        private string m_UnitName = "";

        /// <summary>
        /// 教材的章．
        /// </summary>
        public string unitName
        {
            get
            {
                // The unit name is looked up from unitId on every read, and an unknown unit gives
                // "".
                UnitBean bean = BookInfoList.GetInstance().GetUnitBean(unitId.ToString());
                if (bean == null)
                    return "";
                return bean.unitName;
            }
            set
            {
                m_UnitName = value;
            }
        }

        /// <summary>
        /// unitId，在api操作时是用字符串数据的；
        /// </summary>
        public int unitId { get; private set; }

        /// <summary>
        /// 标题;此处不需要固定为 grade + " " + unitName;  
        /// </summary>
        public string title { get; set; }

        /// <summary>
        /// 老师
        /// </summary>
        public string teacher { get; set; }

        /// <summary>
        /// 背景图的ID;
        /// </summary>
        public int backGroundPicId { get; set; }

        /// <summary>
        /// 创建时间;
        /// </summary>
        public string createTime { get; private set; }

        /// <summary>
        /// 最后更新的时间
        /// </summary>
        public string updateTime { get; private set; }

        /// <summary>
        /// 备注文字
        /// </summary>
        public string description { get; set; }

        /// <summary>
        /// 论述文字（按照需求文档）
        /// </summary>
        public string design { get; set; }

        /// <summary>
        /// 视频　
        /// </summary>
        public string video { get; set; }

        /// <summary>
        /// 被喜欢数量
        /// </summary>
        public int likeNum { get; set; }

        public int digestFlag { get; set; }

        public bool isDigest
        {
            get
            {
                // Only 1 counts as digest; the private setter writes 1 or 2, so 0 or any other
                // code also reads as false.
                return digestFlag == 1;
            }
            private set
            {
                digestFlag = value == true ? 1 : 2;
            }
        }

        /// <summary>
        /// 分享人ID
        /// </summary>
        public string userId { get; set; }

        /// <summary>
        /// 分享人名字
        /// </summary>
        public string userName { get; set; }

        /// <summary>
        /// 人头像的URL
        /// </summary>
        public string userHeadUrl { get; set; }

        public int openFlag { get; set; }

        public bool isOpen
        {
            get
            {
                // Codes 3 (under review) and 4 (pending cancel) read as not open here, even though
                // openState shows them as public states.
                return openFlag == 1;
            }
            private set
            {
                openFlag = value == true ? 1 : 2;
            }
        }

        /// <summary>
        /// 是否是公开的
        /// </summary>
        public string openState
        {
            get
            {
                string openState = "";
                // Example: openFlag 3 gives "公开审核中"; any code outside 1 to 4 gives "".
                switch (openFlag)
                {
                    case 1:
                        openState = "公开";
                        break;
                    case 2:
                        openState = "非公开";
                        break;
                    case 3:
                        openState = "公开审核中";
                        break;
                    case 4:
                        openState = "公开待取消";
                        break;
                    default:
                        openState = "";
                        break;
                }
                return openState;

            }
        }

        /// <summary>
        /// 是否为本地数据
        /// </summary>
        public bool isLocal { get; set; }

        /// <summary>
        /// 资源是否为未保存过的，以id是否才存与否为判据
        /// </summary>
        public bool isNew
        {
            get
            {
                int beanId;
                // Saved wares carry numeric ids and wares from the local constructor carry a Guid,
                // so "1024" gives false and a Guid or null id gives true.
                return !int.TryParse(id, out beanId);
            }
        }

        /// <summary>
        /// 资源绑定的知识点的ID
        /// </summary>
        public int sectionId
        {
            get
            {
                // Returns 0 when no section is bound; otherwise it parses the bound section's
                // string id.
                if (m_SectionBean != null)
                    return int.Parse(m_SectionBean.sectionId);
                return 0;
            }
            set
            {
                // The section is resolved inside the unit given by the current unitId, so unitId
                // must already be set; an unknown unit or section id leaves the binding null and
                // the getter then returns 0.
                SectionBean section = null;
                UnitBean unit = BookInfoList.GetInstance().GetUnitBean(unitId.ToString());
                if (unit != null)
                    section = unit.GetSectionBean(value.ToString());
                m_SectionBean = section;
            }
        }

        /// <summary>
        /// 资源绑定的知识点
        /// </summary>
        private SectionBean m_SectionBean;

        /// <summary>
        /// 资源绑定的知识点的标题;
        /// </summary>
        public string sectionTitle
        {
            get
            {
                string ret = "";
                if (m_SectionBean != null)
                    ret = m_SectionBean.sectionTitle;
                return ret;
            }
        }

        /// <summary>
        /// Read with the same rule as the other flags: 1 means show, and the private setter writes
        /// 1 or 2.
        /// </summary>
        public int isShowSubsectionFlag { get; set; }

        public bool isShowSubsection
        {
            get
            {
                return isShowSubsectionFlag == 1;
            }
            private set
            {
                isShowSubsectionFlag = value == true ? 1 : 2;
            }
        }

        public string knowledge
        {
            get
            {
                string ret = "";
                // Comes from the bound section's knowledge title and is "" when no section is
                // bound.
                if (m_SectionBean != null)
                    ret = m_SectionBean.knowledgeTitle;
                return ret;
            }
        }

        public int isShowKnowledgeFlag { get; set; }

        public bool isShowKnowledge
        {
            get
            {
                return isShowKnowledgeFlag == 1;
            }
            private set
            {
                isShowKnowledgeFlag = value == true ? 1 : 2;
            }
        }

        public bool isShared { get; set; }

        /// <summary>
        /// 教材类的Id
        /// </summary>
        public string bookId
        {
            get
            {
                // Uses the same book lookup as grade, but returns the book's id, or "" when no
                // book contains the unit.
                var book = BookInfoList.GetInstance().GetBookOfChapter(unitId.ToString());
                return book == null ? "" : book.bookId;
            }
        }

        /// <summary>
        /// 资源数据，不包含login，它要在外部额外添加；
        /// </summary>
        public List<LessonMaterial> elements { get; private set; }

        /// <summary>
        /// CombinedWareBean的构造函数；
        /// </summary>
        /// <param name="nUnitId">章Id</param>
        /// <param name="sTitle">标题</param>
        /// <param name="sTeacher">老师</param>
        /// <param name="nBackGroundPicId">背景Id</param>
        /// <param name="sDesc">备注</param>
        /// <param name="nOpenFlag">是否公开</param>
        public CombinedWareBean(int nUnitId, string sTitle, string sTeacher, int nBackGroundPicId, string sDesc, int nOpenFlag)
        {

            unitId = nUnitId;
            title = sTitle;
            teacher = sTeacher;
            backGroundPicId = nBackGroundPicId;
            description = sDesc;
            openFlag = nOpenFlag;

            // A locally created ware gets a fresh Guid id, so isNew is true until a numeric server
            // id replaces it.
            isLocal = true;
            id = Guid.NewGuid().ToString();
            createTime = DateTime.Now.ToString();
            // Both timestamps start equal, taken from the local clock in the current culture's
            // default format.
            updateTime = createTime;
            // Code 2 means not digest, and no share has been made yet.
            digestFlag = 2;
            isShared = false;

            elements = new List<LessonMaterial>(); //资源数据初始化
        }

        /// <summary>
        /// CombinedWareBean的构造函数
        /// </summary>
        /// <param name="nUnitId">CombinedWare ParentUnitId</param>
        /// <param name="sID">CombinedWareId</param>
        /// <param name="sTitle">标题</param>
        /// <param name="sTeacher">老师</param>
        /// <param name="nBackGroundPicId">背景Id</param>
        /// <param name="sCreateTime">创建时间</param>
        /// <param name="sUpdateTime">更新时间</param>
        /// <param name="nOpenFlag">是否公开</param>
        public CombinedWareBean(int nUnitId, string sID, string sTitle, string sTeacher, int nBackGroundPicId, string sCreateTime, string sUpdateTime, int nOpenFlag)
        {
            unitId = nUnitId;
            // Server data keeps its own id and timestamps; isLocal is false, and description stays
            // unset until UpdateExtraField runs.
            id = sID;
            title = sTitle;
            teacher = sTeacher;
            backGroundPicId = nBackGroundPicId;
            createTime = sCreateTime;
            updateTime = sUpdateTime;
            openFlag = nOpenFlag;
            isLocal = false;

            /*新增默认值*/
            digestFlag = 2;
            isShared = false;

            elements = new List<LessonMaterial>();
        }

        /// <summary>
        /// 更新ExtraField的数据（用于json序列化重赋值）
        /// </summary>
        /// <param name="sDesc"></param>
        /// <param name="sDesign"></param>
        /// <param name="sVideo"></param>
        /// <param name="nLikeNum"></param>
        /// <param name="nIsDigest"></param>
        /// <param name="sUserId"></param>
        /// <param name="sUserName"></param>
        /// <param name="sUserHeadUrl"></param>
        /// <param name="nSectionId"></param>
        /// <param name="nShowSectionFlag"></param>
        /// <param name="nShowKnowledgeFlag"></param>
        public void UpdateExtraField(string sDesc, string sDesign, string sVideo, int nLikeNum,
                    int nIsDigest, string sUserId, string sUserName, string sUserHeadUrl, int nSectionId,
                    int nShowSectionFlag, int nShowKnowledgeFlag)
        {
            description = sDesc;
            design = sDesign;
            video = sVideo;
            likeNum = nLikeNum;
            digestFlag = nIsDigest;
            userId = sUserId;
            userName = sUserName;
            userHeadUrl = sUserHeadUrl;
            // This goes through the sectionId setter, so the section is looked up under the unitId
            // that is already set.
            sectionId = nSectionId;
            isShowSubsectionFlag = nShowSectionFlag;
            isShowKnowledgeFlag = nShowKnowledgeFlag;
        }

        /// <summary>
        /// 拷贝其它数据
        /// </summary>
        /// <param name="oOther"></param>
        public void Copy(CombinedWareBean oOther, bool bCopyID = false, bool bCopyExtra = false)
        {
            // unitId is copied before sectionId so the sectionId setter resolves the section
            // inside the copied unit; reversing the two lines would look it up in the old unit.
            unitId = oOther.unitId;
            title = oOther.title;
            teacher = oOther.teacher;
            description = oOther.description;
            backGroundPicId = oOther.backGroundPicId;
            createTime = oOther.createTime;
            updateTime = oOther.updateTime;
            openFlag = oOther.openFlag;
            sectionId = oOther.sectionId;
            isShowSubsectionFlag = oOther.isShowSubsectionFlag;
            isShowKnowledgeFlag = oOther.isShowKnowledgeFlag;

            // By default the id is kept, and design, video, likes, digest and sharer fields stay
            // unless bCopyExtra is set; isLocal and isShared are never copied.
            if (bCopyID) id = oOther.id;

            if (bCopyExtra)
            {
                design = oOther.design;
                video = oOther.video;
                likeNum = oOther.likeNum;
                digestFlag = oOther.digestFlag;
                userId = oOther.userId;
                userName = oOther.userName;
                userHeadUrl = oOther.userHeadUrl;
            }

            // The element list is refilled in the other ware's order rather than merged with the
            // current one.
            elements.Clear();
            elements.AddRange(oOther.elements);
        }

        /// <summary>
        /// 给资源添加数据；
        /// </summary>
        /// <param name="oElement">数据；</param>
        public void AddElement(LessonMaterial oElement)
        {
            // Contains uses the element's Equals, so an element that is already present is ignored
            // instead of added twice.
            if (!elements.Contains(oElement))
            {
                elements.Add(oElement);
            }
        }

        /// <summary>
        /// 给资源移除数据；
        /// </summary>
        /// <param name="oElement">数据</param>
        public void RemoveElement(LessonMaterial oElement)
        {
            if (elements.Contains(oElement))
            {
                // List.Remove drops only the first matching occurrence.
                elements.Remove(oElement);
            }
        }

        /// <summary>
        /// 判断主要信息是否有变化
        /// </summary>
        /// <param name="oOther"></param>
        /// <returns></returns>
        public bool IsDiffInMajorFields(CombinedWareBean oOther)
        {
            bool bDiff = false;
            // Only title, description, open flag and the element list count as major fields;
            // teacher, background, timestamps and section are ignored here.
            if (!TextHelper.IsSameStr(title, oOther.title) ||
                !TextHelper.IsSameStr(description, oOther.description) ||
                openFlag != oOther.openFlag ||
                elements.Count != oOther.elements.Count)
            {
                bDiff = true;
            }

            if (!bDiff)
            {
                bool bEqual = true;
                // Elements are compared by position on id and type, so the same elements in
                // another order count as a difference; the earlier count check keeps the index in
                // range for oOther.
                for (int i = 0; i < elements.Count; ++i)
                {
                    if (elements[i].id != oOther.elements[i].id ||
                        elements[i].type != oOther.elements[i].type)
                    {
                        bEqual = false;
                        break;
                    }
                }

                bDiff = !bEqual;
            }

            return bDiff;
        }

        #region 输入框收缩
        /// <summary>
        /// 判断是否内容相同
        /// </summary>
        /// <param name="oOtherWare"></param>
        /// <returns></returns>
        public bool IsSame(CombinedWareBean oOtherWare, bool bCompareId)
        {
            //是否比较ID,并且有一方不是新的，则进行ID比较
            if (bCompareId && isNew == oOtherWare.isNew)
            {
                return id.Equals(oOtherWare.id);
            }

            bool bSame = false;

            // Without the shortcut, content is compared: unit, section, both show flags, texts,
            // open flag, background and the elements by position on id and type.
            if (unitId == oOtherWare.unitId &&
                sectionId == oOtherWare.sectionId &&
                isShowSubsectionFlag == oOtherWare.isShowSubsectionFlag &&
                isShowKnowledgeFlag == oOtherWare.isShowKnowledgeFlag &&
                TextHelper.IsSameStr(title, oOtherWare.title) &&
                TextHelper.IsSameStr(teacher, oOtherWare.teacher) &&
                TextHelper.IsSameStr(description, oOtherWare.description) &&
                openFlag == oOtherWare.openFlag &&
                backGroundPicId == oOtherWare.backGroundPicId &&
                elements.Count == oOtherWare.elements.Count)
            {
                bSame = true;
                for (int index = 0; index < elements.Count; ++index)
                {
                    if (elements[index].id != oOtherWare.elements[index].id ||
                        elements[index].type != oOtherWare.elements[index].type)
                    {
                        bSame = false;
                        break;
                    }
                }
            }

            return bSame;
        }
        #endregion


        #region 上传相关

        /// <summary>
        /// 是否使用了用户资源
        /// </summary>
        /// <returns></returns>
        public bool HaveUserResource()
        {
            bool bHave = false;

            // Returns true as soon as any element has type UserResource, and false for an empty
            // list.
            for (int index = 0; index < elements.Count; ++index)
            {
                if (elements[index].type == LessonMaterialType.UserResource)
                {
                    bHave = true;
                    break;
                }
            }

            return bHave;
        }
        #endregion
    }
}
