/*
 * Runs a screen that lists shared or owned combined coursewares by book and unit, shows one of
 * them in a details view, and builds a new or existing one from up to eight chosen lesson
 * materials before publishing it. Book changes, whether from the selector's BookChanged event or
 * from code, go through DoOnBookChanged. It rebuilds the chapter dictionary from the container
 * chosen by m_CoursewareTypeTag and queues UI work on the dispatcher. UpdateCombinationPanel
 * switches between list mode and editor mode. m_CurrentEditState, m_InitCombinedWareBean and
 * m_AllChooseLessonMaterialList carry the edit session through save, cancel and delete, and
 * deleted materials go back to LessonMaterialWarehouse.
 */
using BraneTor;
using MagicTeacher.CombinedWare;
using MagicTeacher.Componets;
using MagicTeacher.Models.Utils.Beans;
using MagicTeacher.Src.Business.Other.Beans;
using MagicTeacher.Src.Utils.Interfaces;
using MagicTeacher.Views.Widgets;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;

namespace MagicTeacher.Views.CombinedWare
{
    /// <summary>
    /// CoursewareCombination.xaml 的交互逻辑
    /// </summary>
    public partial class CoursewareCombination : UserControl, IViewProvider
    {
        /// <summary>
        /// Edit mode of the screen. InitCoursewareCombinationPanel sets NewCreateCourseware or
        /// ModificateCourseware, depending on whether it gets a bean. The list view sets
        /// WatchHadDoneCourseware, and hiding the panel sets Other. DeleteLessonMatialList and
        /// SureCancleCurrentEditPanel branch on these values.
        /// </summary>
        public enum EditCombinedCoursewareState
        {
            NewCreateCourseware = 0,
            ModificateCourseware,
            WatchHadDoneCourseware,
            Other
        };

        /// <summary>
        /// Each constructor overwrites this, so GetInstance and the publish-failure handlers reach
        /// the most recently constructed control.
        /// </summary>
        public static CoursewareCombination m_Instance;//当前实例

        /// <summary>
        /// Filled in the constructor in step with m_AllBookIdList, so index i in both lists refers
        /// to the same book. GetBookIdByBookName relies on that pairing.
        /// </summary>
        private List<string>                m_AllGradeNameList  = new List<string>();//所有教材名列表
        private List<string>                m_AllBookIdList     = new List<string>();
        /// <summary>
        /// JudgeAddIsSuccess rejects any add once the chosen list holds this many items. For
        /// example, a ninth material is refused while eight are chosen.
        /// </summary>
        private readonly int                m_MaxSaveLessonMaterialNum = 8;//组合课件最大课件素材数
        /// <summary>
        /// DeleteLessonMatialList compares this with the warehouse's material count. At 10 or more,
        /// removing a material that would go back to the warehouse is blocked and a dialog opens
        /// instead.
        /// </summary>
        private readonly int                m_LessonMaterialMaxLength  = 10;
        private BookBean                    m_CurrentChooseBookBean  = null;
        private List<BookBean>              m_AllBookBeanList        = null;
        private List<UnitBean>              m_AllUnitBeanList        = null;
        private List<SectionBean>           m_SectionBeanList        = null;
        private UnitBean                    m_CurUnitBean            = null;
        private SectionBean                 m_CurSectionBean         = null;
        /// <summary>
        /// Order in this list is the order shown and saved. MoveLessonMaterialList swaps neighbours
        /// in it, and SaveBtn_Click copies it element by element into the bean.
        /// </summary>
        private List<LessonMaterial>        m_AllChooseLessonMaterialList = new List<LessonMaterial>();//当前选择的所有资源包
        /// <summary>
        /// Both overloads of DoOnBookChanged fill this with chapter ID strings, which is what
        /// JudgeChapterIsEmpty receives as a unit ID and the unit list selects by.
        /// </summary>
        private Dictionary<string,List<CombinedWareBean>> m_CurrentChooseAllChapterDic = new Dictionary<string,List<CombinedWareBean>>();//当前选择的所有章节数据 字符串对应的是章节ID
        private UpdateShowCombinedWare      m_OwnedCombinedWare;    //自有的组合课件
        private UpdateShowCombinedWare      m_SharedCombinedWare;   //共享的组合课件
        private CombinedwareDetailsView     m_DetailsView;
        /// <summary>
        /// Also selects the data container in GetCurDataCntr and which list control
        /// DoUpdateDetailsUI shows. TitleRadioBtn_Checked updates it from the radio button's Tag.
        /// </summary>
        private int                         m_CoursewareTypeTag = 1; //默认为共享，1对应的是共享组合课件，2对应是自有的
        /// <summary>
        /// Passed as the last constructor argument of the saved CombinedWareBean. It is reset to 1
        /// for a new courseware and taken from the bean's openFlag when editing.
        /// </summary>
        private int                         m_ShareTypeTag      = 1;
        /// <summary>
        /// Set by ShowCombinedwareDetailsView and cleared by DoOnDetailsViewReturnClick.
        /// DoUpdateDetailsUI reads it to swap the details grid with the list grid.
        /// </summary>
        private bool                        m_IsInDetailsView;  //当前是否是组合课件的详情界面

        /// <summary>
        /// Holds the book ID last passed to either DoOnBookChanged overload; RefreshCombindwareList
        /// and TitleRadioBtn_Checked reload from it. An empty value means no book has been loaded
        /// yet.
        /// </summary>
        private string                      m_CurrentBookID         = "";//当前章节ID
        private string                      m_CurUnitID;

        /// <summary>
        /// Incremented on every entry to the list view. Only on the first entry, when the value is
        /// 1, does InitShowDIYCoursewareCombination prefer the book ID stored in UserRecordBeans.
        /// </summary>
        private int                         m_ComeInDiyPanelNum = 0;//判断是不是从别的地方进组合备课的；第一次进默认是进的最新创建的课件。
        /// <summary>
        /// Set around the ref overload of DoOnBookChanged in DoBookChanged.
        /// DealBookWigetUnitChanged reads it inside a queued action, so it sees the value current
        /// when that action runs. It starts as true.
        /// </summary>
        private bool                        m_InsideCtrBookChanged = true;

        /// <summary>
        /// Null while creating and the bean under edit otherwise. During save the edited values are
        /// copied into this same object. InitShowDIYCoursewareCombination sets it back to null.
        /// </summary>
        private CombinedWareBean                    m_InitCombinedWareBean = null;//当前修改或者创建新组合课件的对象
        /// <summary>
        /// Book the list view opens on after the editor closes. InitCoursewareCombinationPanel and
        /// SaveBtn_Click set it. InitShowDIYCoursewareCombination uses it ahead of any other book
        /// and then clears it, so it applies once.
        /// </summary>
        private string                              m_NewCreateCombinationCouresewareBookId = "";
        /// <summary>
        /// True while InitCoursewareCombinationPanel resets the editor, so the TextChanged handlers
        /// skip the truncation and preview updates that those programmatic writes would trigger.
        /// </summary>
        private bool m_NeedClearCoursewareTeacherText = false;
      
        #region 组合编辑修改的课件数据
        /// <summary>
        /// Copy of the edited bean's elements taken when editing starts. DeleteLessonMatialList
        /// checks deletions against it, and SureCancleCurrentEditPanel adds these items back to the
        /// bean on cancel.
        /// </summary>
        private List<LessonMaterial>        m_InitEditCombinedWareBeanList = new List<LessonMaterial>();//当前编辑的初始课件
        private EditCombinedCoursewareState m_CurrentEditState = EditCombinedCoursewareState.Other;
        /// <summary>
        /// Set only when a delete is attempted while modifying. SaveBtn_Click then uploads even if
        /// IsSame reports no change.
        /// </summary>
        private bool m_AgainEditModification = false;
        #endregion

        private const int SharedCombinedWareTag = 1; //共享组合课件标识
        private const int OwnedCombinedWareTag = 2;  //自有组合课件标识

        //获取组合备课实例
        public static CoursewareCombination GetInstance(string sMessageInfo = "", List<LessonMaterial> oAddList = null)
        {
            // The constructors set m_Instance. When no instance exists, the main window is asked
            // to open the panel for this button, and the method returns whatever m_Instance holds
            // afterwards.
            if (m_Instance == null)
            {
                MainWindow.instance.OpenAssignPanelByBtnName("btnWisdomCourse", sMessageInfo, oAddList);
            }

            return m_Instance;
        }

        public CoursewareCombination()
        {
            InitializeComponent();

            m_ComeInDiyPanelNum = 0;
            m_Instance = this;
            m_IsInDetailsView = false;

            // Both list controls are created and subscribed before the book list loads, because
            // DoOnBookChanged, reached through UpdateCombinationPanel at the end, calls InitData
            // on one of them.
            m_OwnedCombinedWare  = new UpdateShowCombinedWare(CombindWareShowMode.OwnedMode);
            m_SharedCombinedWare = new UpdateShowCombinedWare(CombindWareShowMode.SharedMode);
            PublisherVersionInit();
            wdgBookUnit.HideARImage();
            wdgBookUnit.BookChanged     += DoBookChanged;
            wdgBookUnit.UnitChanged     += DoBookWidgetUnitChanged;
            m_OwnedCombinedWare.UnitChanged  += DoOnOwnedUnitChanged;
            m_SharedCombinedWare.UnitChanged += DoOnSharedUnitChanged;

            // The book list comes from the BookInfoList singleton. The name and ID lists are built
            // from it in the same order.
            m_AllBookBeanList = BookInfoList.GetInstance().bookList;
            for (int i = 0;i<m_AllBookBeanList.Count;i++)
            {
                m_AllGradeNameList.Add(m_AllBookBeanList[i].bookName);
                m_AllBookIdList.Add(m_AllBookBeanList[i].bookId);
            }
            wdgBookUnit.InitData(m_AllBookBeanList);
            // The selector is pointed at the first book only when at least one book exists.
            if (m_AllBookBeanList.Count > 0)
            {
                wdgBookUnit.InitGrade(m_AllBookBeanList[0].bookId);
            }
            this.Edit_CoursewareNameTextBox.TextChanged += Edit_CoursewareNameTextBox_TextChanged;
            this.Edit_TeacherNameTextBox.TextChanged += Edit_TeacherNameTextBox_TextChanged;
            if (!gOwnedCoursewareRoot.Children.Contains(m_OwnedCombinedWare))
            {
                gOwnedCoursewareRoot.Children.Add(m_OwnedCombinedWare);
            }
            if (!gSharedCoursewareRoot.Children.Contains(m_SharedCombinedWare))
            {
                gSharedCoursewareRoot.Children.Add(m_SharedCombinedWare);
            }
            // A two-argument call binds to the first overload, because C# prefers the overload
            // that needs no default arguments. It opens list mode and loads the book that
            // InitShowDIYCoursewareCombination chooses.
            UpdateCombinationPanel(true, true);
        }

        void PublisherVersionInit()
        {
            bool bIsSimple = ChangeToServerUrl.isTorravioPublisher;
            PublisherTypeEnum publisherType = ChangeToServerUrl.PublisherType;
            // TORRAVIO and AldaDexTORRAVIO show gridTorravio, and PEP and AldaDexPEP show gridPep.
            // Any other publisher type leaves both grids as the XAML declares them.
            switch (publisherType)
            {
                case PublisherTypeEnum.TORRAVIO:
                    gridTorravio.Visibility = Visibility.Visible;
                    gridPep.Visibility = Visibility.Collapsed;
                    break;
                case PublisherTypeEnum.PEP:
                    gridTorravio.Visibility = Visibility.Collapsed;
                    gridPep.Visibility = Visibility.Visible;
                    break;
                    case PublisherTypeEnum.AldaDexTORRAVIO:
                    gridTorravio.Visibility = Visibility.Visible;
                    gridPep.Visibility = Visibility.Collapsed;
                    break;
                    case PublisherTypeEnum.AldaDexPEP:
                    gridTorravio.Visibility = Visibility.Collapsed;
                    gridPep.Visibility = Visibility.Visible;
                    break;
            }
        }

        /// <summary>
        /// Same setup as the parameterless constructor, except that the initial panel depends on
        /// the state. NewCreateCourseware opens an empty editor, because m_InitCombinedWareBean is
        /// still null here. WatchHadDoneCourseware opens the list, and any other state leaves the
        /// panel as declared.
        /// </summary>
        public CoursewareCombination(EditCombinedCoursewareState oEditCombinedCoursewareState)
        {
            InitializeComponent();

            m_ComeInDiyPanelNum = 0;
            m_CurrentEditState = oEditCombinedCoursewareState;
            m_Instance = this;
            m_IsInDetailsView = false;
            PublisherVersionInit();
            m_OwnedCombinedWare  = new UpdateShowCombinedWare(CombindWareShowMode.OwnedMode);
            m_SharedCombinedWare = new UpdateShowCombinedWare(CombindWareShowMode.SharedMode);

            wdgBookUnit.HideARImage();
            wdgBookUnit.BookChanged     += DoBookChanged;
            wdgBookUnit.UnitChanged     += DoBookWidgetUnitChanged;
            m_OwnedCombinedWare.UnitChanged  += DoOnOwnedUnitChanged;
            m_SharedCombinedWare.UnitChanged += DoOnSharedUnitChanged;

            m_AllBookBeanList = BookInfoList.GetInstance().bookList;
            for (int i = 0; i < m_AllBookBeanList.Count; i++)
            {
                m_AllGradeNameList.Add(m_AllBookBeanList[i].bookName);
                m_AllBookIdList.Add(m_AllBookBeanList[i].bookId);
            }
            
            wdgBookUnit.InitData(m_AllBookBeanList);
            if (m_AllBookBeanList.Count > 0)
            {
                wdgBookUnit.InitGrade(m_AllBookBeanList[0].bookId);
            }
            
            this.Edit_CoursewareNameTextBox.TextChanged += Edit_CoursewareNameTextBox_TextChanged;
            this.Edit_TeacherNameTextBox.TextChanged += Edit_TeacherNameTextBox_TextChanged;
            if (!gOwnedCoursewareRoot.Children.Contains(m_OwnedCombinedWare))
            {
                gOwnedCoursewareRoot.Children.Add(m_OwnedCombinedWare);
            }
            if (!gSharedCoursewareRoot.Children.Contains(m_SharedCombinedWare))
            {
                gSharedCoursewareRoot.Children.Add(m_SharedCombinedWare);
            }

            if (m_CurrentEditState == EditCombinedCoursewareState.NewCreateCourseware)
            {
                UpdateCombinationPanel(true, false);
            }
            else if (m_CurrentEditState == EditCombinedCoursewareState.WatchHadDoneCourseware)
            {
                UpdateCombinationPanel(true, true);
            }
        }

        public UIElement GetUI()
        {
            return this;
        }
        /// <summary>
        /// Selection goes through the selector's own combo box and chapter list through
        /// ViewProviderHelper, not through DoOnBookChanged directly.
        /// </summary>
        public void SetBook(string sBookID)
        {
            ViewProviderHelper.SetBook(this.wdgBookUnit.cboSelectBook, sBookID);
        }
        public void SetUnit(string sUnitID)
        {
            ViewProviderHelper.SetUnit(this.wdgBookUnit.lstSelectChapter, sUnitID);
        }

        /// <summary>
        /// Shows list mode as UpdateCombinationPanel(true, true) does, but without resetting the
        /// edit session, then reloads the current book. Does nothing before any book has been
        /// loaded.
        /// </summary>
        public void RefreshCombindwareList()
        {
            if (!string.IsNullOrEmpty(m_CurrentBookID))
            {
                CoursewareCombinationRootGrid.Visibility = Visibility.Visible;
                gDIYCoursewareCombinationRoot.Visibility = Visibility.Visible;
                wdgBookUnit.Visibility = Visibility.Visible;
                bdCoursewareList.Visibility = Visibility.Visible;
                gCoursewareList.Visibility = Visibility.Visible;
                WisdomCombinationRootGrid.Visibility = Visibility.Hidden;
                DoOnBookChanged(m_CurrentBookID);
            }
        }

        /// <summary>
        /// List mode (bIsShowDiyCourseware true) shows the selector and lists and hides
        /// WisdomCombinationRootGrid. Editor mode does the reverse and opens the editor for
        /// m_InitCombinedWareBean. Hiding the panel resets the edit state to Other. Unlike the
        /// three-argument overload, this one also refreshes an open details view.
        /// </summary>
        public void UpdateCombinationPanel(bool bIsShow, bool bIsShowDiyCourseware = true)
        {
            CoursewareCombinationRootGrid.Visibility = bIsShow ? Visibility.Visible : Visibility.Hidden;
            if (bIsShow)
            {
                gDIYCoursewareCombinationRoot.Visibility = bIsShowDiyCourseware ? Visibility.Visible : Visibility.Hidden;
                wdgBookUnit.Visibility = bIsShowDiyCourseware ? Visibility.Visible : Visibility.Hidden;
                bdCoursewareList.Visibility = bIsShowDiyCourseware ? Visibility.Visible : Visibility.Hidden;
                gCoursewareList.Visibility = bIsShowDiyCourseware ? Visibility.Visible : Visibility.Hidden;
                WisdomCombinationRootGrid.Visibility = bIsShowDiyCourseware ? Visibility.Hidden : Visibility.Visible;
                if (bIsShowDiyCourseware)
                {
                    InitShowDIYCoursewareCombination();
                }
                else
                {
                    InitCoursewareCombinationPanel(m_InitCombinedWareBean);
                }
            }
            else
            {
                m_CurrentEditState = EditCombinedCoursewareState.Other;
            }

            if (m_IsInDetailsView && m_DetailsView != null)
            {
                m_DetailsView.RefreshDetails();
            }
        }

        /// <summary>
        /// Three-argument form used by save and cancel. Editor mode opens with the given bean
        /// instead of m_InitCombinedWareBean, and any open details view is left as it is.
        /// </summary>
        public void UpdateCombinationPanel(bool bIsShow, bool bIsShowDiyCourseware = true, CombinedWareBean oCombinedWareBean = null)
        {
            CoursewareCombinationRootGrid.Visibility = bIsShow ? Visibility.Visible : Visibility.Hidden;
            if (bIsShow)
            {
                gDIYCoursewareCombinationRoot.Visibility = bIsShowDiyCourseware ? Visibility.Visible : Visibility.Hidden;
                wdgBookUnit.Visibility = bIsShowDiyCourseware ? Visibility.Visible : Visibility.Hidden;
                bdCoursewareList.Visibility = bIsShowDiyCourseware ? Visibility.Visible : Visibility.Hidden;
                gCoursewareList.Visibility = bIsShowDiyCourseware ? Visibility.Visible : Visibility.Hidden;
                WisdomCombinationRootGrid.Visibility = bIsShowDiyCourseware ? Visibility.Hidden : Visibility.Visible;
                if (bIsShowDiyCourseware)
                {
                    InitShowDIYCoursewareCombination();
                }
                else
                {
                    InitCoursewareCombinationPanel(oCombinedWareBean);
                }
            }
            else
            {
                m_CurrentEditState = EditCombinedCoursewareState.Other;
            }
        }

        /// <summary>
        /// Feeds each material through JudgeAddIsSuccess, which appends accepted ones to
        /// m_AllChooseLessonMaterialList, then redraws once. Returns true only if none were
        /// rejected. sMessage keeps only the last material's message, so it is empty when the last
        /// was accepted even if earlier ones failed. Example: 10 materials into an empty list gives
        /// 8 accepted, 2 rejected, false and the limit message.
        /// </summary>
        public bool AddLessonMaterialList(List<LessonMaterial> oAddList,out List<LessonMaterial> oRejectList,out string sMessage)
        {
            bool bIsSuccess = false;
            oRejectList = new List<LessonMaterial>();
            string sMessageInfo = "";
            for (int i = 0; i < oAddList.Count; i++)
            {
                if (!JudgeAddIsSuccess(oAddList[i], out sMessageInfo))
                {
                    oRejectList.Add(oAddList[i]);
                }
            }

            UpdateShowAllChooseLessonMaterial();

            bIsSuccess = oRejectList.Count == 0;
            sMessage = sMessageInfo;

            return bIsSuccess;
        }

        /// <summary>
        /// With bDirectDelete false, the item is first checked against the warehouse limit and then
        /// removed from the chosen list. With true, both steps are skipped. In every case that is
        /// not blocked, the material is handed back to LessonMaterialWarehouse and the chosen list
        /// is redrawn.
        /// </summary>
        public void DeleteLessonMatialList(LessonMaterial oDeleteObj,bool bDirectDelete = false)
        {
            if (bDirectDelete == false)
            {
                int iMaterialLibCount = LessonMaterialWarehouse.GetInstance().materials.Count;
                // When the warehouse already holds m_LessonMaterialMaxLength (10) or more,
                // returning another material to it is refused. A dialog opens and nothing is
                // removed.
                bool bMaterialReachMax = iMaterialLibCount >= m_LessonMaterialMaxLength;
                if (m_CurrentEditState == EditCombinedCoursewareState.NewCreateCourseware)
                {
                    if (bMaterialReachMax)
                    {
                        HadChooseMaterialDeleteWindow oHadChooseMaterialDeleteWindow = new HadChooseMaterialDeleteWindow();
                        oHadChooseMaterialDeleteWindow.InitData(oDeleteObj);
                        oHadChooseMaterialDeleteWindow.ShowDialog();
                        return;
                    }
                }
                else if (m_CurrentEditState == EditCombinedCoursewareState.ModificateCourseware)
                {
                    // Any delete attempt while modifying marks the edit as changed, even when it
                    // is refused below.
                    m_AgainEditModification = true;
                    bool bIsFind = false;
                    for (int i = 0; i < m_InitEditCombinedWareBeanList.Count; i++)
                    {
                        if (oDeleteObj.id.Equals(m_InitEditCombinedWareBeanList[i].id))
                        {
                            bIsFind = true;
                            break;
                        }
                    }

                    // Materials that belonged to the courseware before editing skip the limit
                    // check. Only ones added during this edit can be blocked.
                    if (!bIsFind)
                    {
                        if (bMaterialReachMax)
                        {
                            HadChooseMaterialDeleteWindow oHadChooseMaterialDeleteWindow = new HadChooseMaterialDeleteWindow();
                            oHadChooseMaterialDeleteWindow.InitData(oDeleteObj);
                            oHadChooseMaterialDeleteWindow.ShowDialog();
                            return;
                        }
                    }
                }

                // The loop matches on id and type. List.Remove then removes the first element
                // equal to oDeleteObj under its Equals, and the loop stops after the first match.
                for (int i = 0; i < m_AllChooseLessonMaterialList.Count; i++)
                {
                    if (m_AllChooseLessonMaterialList[i].id == oDeleteObj.id && m_AllChooseLessonMaterialList[i].type == oDeleteObj.type)
                    {
                        m_AllChooseLessonMaterialList.Remove(oDeleteObj);
                        if (m_InitEditCombinedWareBeanList != null && m_InitEditCombinedWareBeanList.Contains(oDeleteObj))
                        {
                            m_InitEditCombinedWareBeanList.Remove(oDeleteObj);
                        }
                        break;
                    }
                }
            }

            // Reached on every path except the blocked ones, including the direct deletes from
            // SureCancleCurrentEditPanel.
            LessonMaterialWarehouse.GetInstance().TryAddMaterial(oDeleteObj);
            UpdateShowAllChooseLessonMaterial();
        }

        /// <summary>
        /// Swaps the material with its neighbour: moving down swaps with index+1, moving up with
        /// index-1. Example: [A, B, C] with B moved up becomes [B, A, C].
        /// UpdateShowAllChooseLessonMaterial hides the up button on the first item and the down
        /// button on the last, which keeps the neighbour index in range.
        /// </summary>
        public void MoveLessonMaterialList(LessonMaterial oMoveObj,bool bIsUpMove)
        {
            int iIndex = 1;
            for (int i = 0; i < m_AllChooseLessonMaterialList.Count; i++)
            {
                if (m_AllChooseLessonMaterialList[i].id == oMoveObj.id && m_AllChooseLessonMaterialList[i].type == oMoveObj.type)
                {
                    iIndex = i;
                    break;
                }
            }
            int iMoveIndex = iIndex;
            if (bIsUpMove == false)
            {
                iMoveIndex += 1;
            }
            else
            {
                iMoveIndex -= 1;
            }

            LessonMaterial oCacheObj = m_AllChooseLessonMaterialList[iMoveIndex];

            m_AllChooseLessonMaterialList[iIndex] = oCacheObj;
            m_AllChooseLessonMaterialList[iMoveIndex] = oMoveObj;

            UpdateShowAllChooseLessonMaterial();
        }

        public void DeleteCombinedWareBean(CombinedWareBean oCombinedWareBean)
        {
            // Reloads the book that the deleted bean belonged to, so its chapters and list are
            // rebuilt.
            string sBookId = oCombinedWareBean.bookId;
            this.DoOnBookChanged(sBookId);
        }

        public bool JudgeCombinedCoursewarePanelIsOpen()
        {
            // The editor is open exactly when WisdomCombinationRootGrid is visible, as
            // UpdateCombinationPanel sets it in editor mode.
            bool bIsOpen = false;
            bIsOpen = WisdomCombinationRootGrid.Visibility == Visibility.Visible;
            return bIsOpen;
        }

        public bool JudgeCombinedCoursewarePanelHadInput()
        {
            // Returns true at the first sign of input: a selected book or chapter, a non-empty
            // name or teacher, a visible background marker, or any chosen material.
            // InitCoursewareCombinationPanel shows background marker 1 for a new courseware, so a
            // freshly opened creation editor already reports input.
            bool bHadChanged = true;
            if (Edit_ChooseGradeComboBox != null && !string.IsNullOrEmpty(Edit_ChooseGradeComboBox.Text))
            {
                return bHadChanged;
            }
            if (Edit_ChooseChapterComboBox != null && !string.IsNullOrEmpty(Edit_ChooseChapterComboBox.Text))
            {
                return bHadChanged;
            }
            if (Edit_CoursewareNameTextBox != null && !string.IsNullOrEmpty(Edit_CoursewareNameTextBox.Text))
            {
                return bHadChanged;
            }
            if (Edit_TeacherNameTextBox != null && !string.IsNullOrEmpty(Edit_TeacherNameTextBox.Text))
            {
                return bHadChanged;
            }
            if ((Edit_Btn1ChooseImage != null && Edit_Btn1ChooseImage.Visibility == Visibility.Visible) ||
                (Edit_Btn2ChooseImage != null && Edit_Btn2ChooseImage.Visibility == Visibility.Visible))
            {
                return bHadChanged;
            }
            if (m_AllChooseLessonMaterialList.Count != 0)
            {
                return bHadChanged;
            }
            bHadChanged = false;

            return bHadChanged;
        }

        public void SureCancleCurrentEditPanel()
        {
            // For a new courseware, every chosen material is handed straight back to the
            // warehouse. A direct delete does not remove anything from the chosen list, so the
            // loop can index it safely. For a modification, the elements from the start of the
            // edit are added back to the bean. Both lists are then cleared, the list view is shown
            // and the edit progress indicator is turned off.
            if (m_CurrentEditState == EditCombinedCoursewareState.NewCreateCourseware)
            {
                for (int i = 0; i < m_AllChooseLessonMaterialList.Count; i++)
                {
                    this.DeleteLessonMatialList(m_AllChooseLessonMaterialList[i], true);
                }
            }
            else if (m_CurrentEditState == EditCombinedCoursewareState.ModificateCourseware)
            {
                for (int i = 0; i < m_InitEditCombinedWareBeanList.Count; i++)
                {
                    m_InitCombinedWareBean.AddElement(m_InitEditCombinedWareBeanList[i]);
                }
            }

            m_AllChooseLessonMaterialList.Clear();
            m_InitEditCombinedWareBeanList.Clear();

            this.UpdateCombinationPanel(true, true, m_InitCombinedWareBean);
            MaterialLibraryView.GetInstance().UpdateEditProgress(false);
        }

        #region //数据解析
        private void TitleRadioBtn_Checked(object sender, RoutedEventArgs e)
        {
            // The Tag on each title radio button is parsed as 1 (shared) or 2 (owned). A change
            // switches the container GetCurDataCntr returns. The current book is reloaded from
            // that container when it knows the book, and the empty state is shown when the book is
            // missing there or has no combined wares.
            RadioButton oRadioBtn = sender as RadioButton;
            int nTag = Convert.ToInt32(oRadioBtn.Tag);
            if (m_CoursewareTypeTag != nTag)
            {
                m_CoursewareTypeTag = nTag;
                bool bEmpty = true;
                CombinedWareBookBean oBook = GetCurDataCntr().GetBook(m_CurrentBookID);
                if (oBook != null)
                {
                    this.DoOnBookChanged(m_CurrentBookID);
                    bEmpty = oBook.IsZeroCombinedware();
                }
                this.DoShowDIYCombinedware(bEmpty);
            }
        }

        private void ShareTypeRadioBtn_Checked(object sender, RoutedEventArgs e)
        {
            // Tag 1 or 2 becomes m_ShareTypeTag, which SaveBtn_Click passes to the new bean.
            RadioButton oRadioBtn = sender as RadioButton;
            m_ShareTypeTag = Convert.ToInt32(oRadioBtn.Tag);
        }

        private void DoBookChanged(string sBookID, ref List<string> oUnitList)
        {
            // Handler for the selector's BookChanged event. The selector passes its unit list by
            // reference, and the ref overload fills it with the chosen book's chapter ID strings.
            // An analytics screen event is logged with the book ID.
            m_InsideCtrBookChanged = true;
            this.DoOnBookChanged(sBookID, ref oUnitList);
            GoogleAnalytics.Instance.LeaveAndEnterScreenBatch(PanelType.PC_智汇组合, " 列表 " + sBookID, "");
            m_InsideCtrBookChanged = false;
        }

        private void DoBookWidgetUnitChanged(string sUnitID)
        {
            // Remembers the unit and handles it on the dispatcher through
            // DealBookWigetUnitChanged.
            m_CurUnitID = sUnitID;
            DealBookWigetUnitChanged(m_CurUnitID);
        }

        private void DealBookWigetUnitChanged(string sUnitID)
        {
            // Queued on the dispatcher, so it runs after the current event handling completes. A
            // unit whose chapter is known and has no combined wares stops here, after showing the
            // empty state if m_InsideCtrBookChanged is set. Otherwise the visible list scrolls to
            // the top for the first entry in the unit list, or to the unit's title. The unit is
            // then recorded in UserRecordBeans. IDs missing from the dictionary count as
            // non-empty.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                bool bIsEmpty = JudgeChapterIsEmpty(sUnitID);
                if (m_InsideCtrBookChanged)
                {
                    if (bIsEmpty)
                    {
                        this.DoShowDIYCombinedware(bIsEmpty);
                    }
                }

                if (bIsEmpty)
                {
                    return;
                }

                if (this.wdgBookUnit.lstSelectChapter.SelectedIndex == 0)
                {
                    if (m_OwnedCombinedWare.Visibility == Visibility.Visible)
                    {
                        m_OwnedCombinedWare.ScrollToTop();
                    }
                    if (m_SharedCombinedWare.Visibility == Visibility.Visible)
                    {
                        m_SharedCombinedWare.ScrollToTop();
                    }
                }
                else
                {
                    if (m_OwnedCombinedWare.Visibility == Visibility.Visible)
                    {
                        m_OwnedCombinedWare.ScrollToUnitTitle(sUnitID);
                    }
                    if (m_SharedCombinedWare.Visibility == Visibility.Visible)
                    {
                        m_SharedCombinedWare.ScrollToUnitTitle(sUnitID);
                    }
                }
                UserRecordBeans.instance.SetUnitID(UserRecordBeans.WisdomCourseType, sUnitID);
            }));
        }

        //有本自有或者共享课件
        private bool HaveCombinedCourseware(string sCurBookID,List<BookBean> oBookBeanList)
        {
            // Reloads the local cache of the owned container. It then scans every book in
            // m_AllBookBeanList and appends to oBookBeanList, in list order, each book that the
            // current container holds with at least one chapter. Returns whether sCurBookID is
            // among them. Example: books A, B and C, where B and C have chapters and A is current,
            // give [B, C] and false.
            bool bFoundIt = false;
            CombinedWareDataCntr.instance.cacheData.LoadData();
            for (int i = 0; i < m_AllBookBeanList.Count; i++)
            {
                string sBookID = m_AllBookBeanList[i].bookId;
                CombinedWareBookBean oBook = GetCurDataCntr().GetBook(sBookID);
                if (oBook != null)
                {
                    List<CombinedWareChapterBean> oChapters = oBook.chapters;
                    if (oChapters != null && oChapters.Count > 0)
                    {
                        oBookBeanList.Add(m_AllBookBeanList[i]);
                        if (sCurBookID == sBookID)
                        {
                            bFoundIt = true;
                        }
                    }
                }
            }

            return bFoundIt;
        }

        /// <summary>
        /// Non-ref form, used by refresh, delete, type switching and list entry. If the current
        /// container has no chapters for the book, it shows the empty state and returns. Otherwise
        /// it rebuilds the chapter dictionary and passes chapter names to the selector. It then
        /// queues selecting the book and the first chapter that holds combined wares, the
        /// list/details visibility update and recording the book. The visible list is reloaded
        /// synchronously with InitData.
        /// </summary>
        private void DoOnBookChanged(string sBookID)
        {
            m_CurrentBookID = sBookID;
            CombinedWareDataCntr.instance.cacheData.LoadData();
            if (m_IsInDetailsView && m_DetailsView != null)
            {
                m_DetailsView.DoReturnFromDetailsView(false);
            }
            List<BookBean> oBooks = new List<BookBean>();
            bool bHadData = this.HaveCombinedCourseware(sBookID,oBooks);
            
            // DoShowDIYCombinedware queues its own UI work, so these visibility changes are queued
            // ahead of the actions queued later in this method.
            if (bHadData)
            {
                this.DoShowDIYCombinedware(false);
            }
            else
            {
                this.DoShowDIYCombinedware(true);
                return;
            }
            m_CurrentChooseAllChapterDic.Clear();
            CombinedWareBookBean oCombinedWareBookBean = GetCurDataCntr().GetBook(m_CurrentBookID);

            bool bIsIsEmpty = false;
            bool bIsEmptyCombinationWareBean = true;
            string targetChapterId = "";
            List<CombinedWareChapterBean> oCombinedWareChapterBean = oCombinedWareBookBean.chapters;
            // bIsIsEmpty ends up true exactly when the book has one or more chapters, and it gates
            // the dictionary rebuild below.
            if (oCombinedWareBookBean != null && oCombinedWareChapterBean != null && oCombinedWareChapterBean.Count > 0)
            {
                bIsIsEmpty = true;
            }
            if (bIsIsEmpty)
            {
                // The chapter dictionary is keyed by chapter ID, as in the ref overload; the widget
                // gets the names.
                List<string> oUnitList = new List<string>();
                for (int i = 0; i < oCombinedWareChapterBean.Count; i++)
                {
                    CombinedWareChapterBean oCombinedWareChapter = oCombinedWareChapterBean[i];
                    string chapterName = oCombinedWareChapter.name;
                    oUnitList.Add(chapterName);
                    List<CombinedWareBean> oCombinedWareBean = oCombinedWareChapter.combinedWares;
                    string chapterId = oCombinedWareChapter.id.ToString();
                    if (m_CurrentChooseAllChapterDic.ContainsKey(chapterId))
                    {
                        m_CurrentChooseAllChapterDic[chapterId] = oCombinedWareBean;
                    }
                    else
                    {
                        m_CurrentChooseAllChapterDic.Add(chapterId, oCombinedWareBean);
                    }
                }
                if (oUnitList.Count > 0)
                {
                    wdgBookUnit.SetUnitChapterNameList(oUnitList, m_CurrentBookID);
                }
                else
                {
                    wdgBookUnit.SetUnitChapterNameList(oUnitList, m_CurrentBookID);
                }
            }

            if (!bHadData)
            {
                DoShowDIYCombinedware(true);
            }
            else if (!bIsIsEmpty && oBooks != null && oBooks.Count > 0)
            {
                for (int i = 0; i < oBooks.Count; i++)
                {
                    if (oBooks[i].bookId.Equals(m_CurrentBookID))
                    {
                        oBooks.Remove(oBooks[i]);
                        break;
                    }
                }

                if (oBooks != null && oBooks.Count > 0)
                {
                    m_CurrentBookID = oBooks[0].bookId;
                    oCombinedWareBookBean = GetCurDataCntr().GetBook(m_CurrentBookID);
                    if (oCombinedWareBookBean == null)
                    {
                        LogHelper.LogError("应该是绝对不可能的");
                        return;
                    }
                    m_CurrentChooseAllChapterDic.Clear();
                    oCombinedWareChapterBean = oCombinedWareBookBean.chapters;
                    for (int i = 0; i < oCombinedWareChapterBean.Count; i++)
                    {
                        CombinedWareChapterBean oCombinedWareChapter = oCombinedWareChapterBean[i];
                        targetChapterId = oCombinedWareChapter.id.ToString();
                        List<CombinedWareBean> oCombinedWareBean = oCombinedWareChapter.combinedWares;
                        if (m_CurrentChooseAllChapterDic.ContainsKey(targetChapterId))
                        {
                            m_CurrentChooseAllChapterDic[targetChapterId] = oCombinedWareBean;
                        }
                        else
                        {
                            m_CurrentChooseAllChapterDic.Add(targetChapterId, oCombinedWareBean);
                        }
                    }

                    // The widget matches this list by unit name, as for the first book above.
                    List<string> oUnitList = oCombinedWareChapterBean.Select(c => c.name).ToList();
                    wdgBookUnit.SetUnitChapterNameList(oUnitList, m_CurrentBookID);
                }
            }

            // Picks the first chapter, in the dictionary's enumeration order, whose combined-ware
            // list is non-empty. If every chapter is empty, no chapter selection is queued.
            foreach (var dic in m_CurrentChooseAllChapterDic)
            {
                if (dic.Value.Count != 0)
                {
                    bIsEmptyCombinationWareBean = false;
                    targetChapterId = dic.Key;
                    break;
                }
            }

            if (!bIsEmptyCombinationWareBean)
            {
                // The book is set before the chapter, and the chapter is then selected by its ID
                // string through SelectedValue.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.SetBook(m_CurrentBookID);
                    wdgBookUnit.lstSelectChapter.SelectedValue = targetChapterId;    
                }));
            }

            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.DoUpdateDetailsUI();
            }));

            // Only the list for the current type receives this book's data. The other list keeps
            // what it last loaded until the type is switched back.
            if (m_CoursewareTypeTag == SharedCombinedWareTag)
            {
                m_SharedCombinedWare.InitData(sBookID);
            }
            else
            {
                m_OwnedCombinedWare.InitData(sBookID);
            }
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                UserRecordBeans.instance.SetBookID(UserRecordBeans.WisdomCourseType, m_CurrentBookID);
            }));
        }

        private void DoUpdateDetailsUI(bool bShowCombinedwareList = true)
        {
            // In details mode only gDetailsView is shown. Otherwise, with bShowCombinedwareList
            // true, the list root matching m_CoursewareTypeTag is shown and its control is
            // re-attached if it was removed, while the other root is hidden. With false, both list
            // roots are hidden, as DoShowDIYCombinedware does for the empty state.
            gDetailsView.Visibility = m_IsInDetailsView ? Visibility.Visible : Visibility.Collapsed;
            gCombinedwareList.Visibility = m_IsInDetailsView ? Visibility.Collapsed : Visibility.Visible;
            if (bShowCombinedwareList)
            {
                if (m_CoursewareTypeTag == SharedCombinedWareTag)
                {
                    bdSharedCoursewareRoot.Visibility = Visibility.Visible;
                    if (!gSharedCoursewareRoot.Children.Contains(m_SharedCombinedWare))
                    {
                        gSharedCoursewareRoot.Children.Add(m_SharedCombinedWare);
                    }
                    m_SharedCombinedWare.Visibility = Visibility.Visible;
                    bdOwnedCoursewareRoot.Visibility = Visibility.Hidden;
                    m_OwnedCombinedWare.Visibility = Visibility.Hidden;
                }
                else
                {
                    bdOwnedCoursewareRoot.Visibility = Visibility.Visible;
                    if (!gOwnedCoursewareRoot.Children.Contains(m_OwnedCombinedWare))
                    {
                        gOwnedCoursewareRoot.Children.Add(m_OwnedCombinedWare);
                    }
                    m_OwnedCombinedWare.Visibility = Visibility.Visible;
                    bdSharedCoursewareRoot.Visibility = Visibility.Hidden;
                    m_SharedCombinedWare.Visibility = Visibility.Hidden;
                }
            }
            else
            {
                bdSharedCoursewareRoot.Visibility = Visibility.Hidden;
                bdOwnedCoursewareRoot.Visibility = Visibility.Hidden;
            }
        }

        //自有组合课件显示详情
        public void ShowCombinedwareDetailsView(CombinedWareBean oBean, string sBookId, CombindWareShowMode nMode)
        {
            // Each call clears the details grid and builds a fresh view, so only the newest
            // details view is in the grid. Setting m_IsInDetailsView makes DoUpdateDetailsUI hide
            // the list.
            gDetailsView.Children.Clear();
            m_IsInDetailsView = true;
            m_DetailsView = new CombinedwareDetailsView(false);
            m_DetailsView.OnReturnClick += DoOnDetailsViewReturnClick;
            m_DetailsView.BindingData(oBean, sBookId, nMode);
            gDetailsView.Children.Add(m_DetailsView);
            DoUpdateDetailsUI();
        }

        private void DoOnDetailsViewReturnClick(string sId)
        {
            // State is reset at once, but the grid is cleared on the dispatcher. A non-empty sId
            // is passed to RefreshOneItem on both lists.
            m_IsInDetailsView = false;
            m_DetailsView = null;
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                gDetailsView.Children.Clear();
                this.DoUpdateDetailsUI();
                if (!string.IsNullOrEmpty(sId))
                {
                    this.DoRefreshCombinedwareItem(sId);
                }
            }));
        }

        private void DoRefreshCombinedwareItem(string sId)
        {
            m_OwnedCombinedWare.RefreshOneItem(sId);
            m_SharedCombinedWare.RefreshOneItem(sId);
        }

        private CombinedWareDataCntr GetCurDataCntr()
        {
            // Tag 1 (shared) uses CombinedWareDataCntr.sharedInstance, and every other value uses
            // CombinedWareDataCntr.instance. The LoadData calls in this class always go to the
            // cache of instance, whichever container this returns.
            CombinedWareDataCntr oDataCntr = null;
            if (m_CoursewareTypeTag == SharedCombinedWareTag)
            {
                oDataCntr = CombinedWareDataCntr.sharedInstance;
            }
            else
            {
                oDataCntr = CombinedWareDataCntr.instance;
            }
            return oDataCntr;
        }

        private void DoOnBookChanged(string sBookID,ref List<string> oUnitList)
        {
            // ref form, driven by the selector's BookChanged event. Unlike the non-ref form, it
            // does not return when the book has no data. In that case oUnitList is cleared and
            // left empty, the empty state is shown, and the rest still runs. When the book has
            // chapters, oUnitList receives chapter ID strings from GetUnitChapterNameListByBookId,
            // and the dictionary is rebuilt with the same IDs.
            m_CurrentBookID = sBookID;
            if (m_IsInDetailsView && m_DetailsView != null)
            {
                m_DetailsView.DoReturnFromDetailsView(false);
            }

            List<BookBean> oBooks = new List<BookBean>();
            bool bHadData = this.HaveCombinedCourseware(sBookID,oBooks);
            if (bHadData)
            {
                this.DoShowDIYCombinedware(false);
            }
            else
            {
                this.DoShowDIYCombinedware(true);
            }

            oUnitList.Clear();
            m_CurrentChooseAllChapterDic.Clear();
            CombinedWareBookBean oCombinedWareBookBean = GetCurDataCntr().GetBook(m_CurrentBookID);
            string targetChapterId = "";

            bool bIsEmpty = false;
            // Null-safe read of the chapters. A missing book leaves the list null and bIsEmpty
            // false.
            List<CombinedWareChapterBean> oCombinedWareChapterBean = oCombinedWareBookBean != null ? oCombinedWareBookBean.chapters : null;
            if (oCombinedWareBookBean != null && oCombinedWareChapterBean != null && oCombinedWareChapterBean.Count > 0)
            {
                bIsEmpty = true;
            }
            bool bIsEmptyCombinationWareBean = true;

            // Chapter ID strings of the same book, read through the same container. They are
            // copied into the caller's list only when the book has chapters.
            List<string> oGetUnitList = GetUnitChapterNameListByBookId(sBookID);
            if (bIsEmpty)
            {
                for (int i = 0; i < oCombinedWareChapterBean.Count; i++)
                {
                    CombinedWareChapterBean oCombinedWareChapter = oCombinedWareChapterBean[i];
                    string targetChapterId2 = oCombinedWareChapter.id.ToString();
                    List<CombinedWareBean> oCombinedWareBean = oCombinedWareChapter.combinedWares;
                    if (m_CurrentChooseAllChapterDic.ContainsKey(targetChapterId2))
                    {
                        m_CurrentChooseAllChapterDic[targetChapterId2] = oCombinedWareBean;
                    }
                    else
                    {
                        m_CurrentChooseAllChapterDic.Add(targetChapterId2, oCombinedWareBean);
                    }
                }
                for (int i = 0; i < oGetUnitList.Count; i++)
                {
                    oUnitList.Add(oGetUnitList[i]);
                }

                foreach (var dic in m_CurrentChooseAllChapterDic)
                {
                    if (dic.Value.Count != 0)
                    {
                        bIsEmptyCombinationWareBean = false;
                        targetChapterId = dic.Key;
                        break;
                    }
                }
            }

            if (!bHadData)
            {
                DoShowDIYCombinedware(true);
            }
            else if (!bIsEmpty && oBooks != null && oBooks.Count > 0)
            {
                oUnitList.Clear();
                string sCurBookID = oBooks[0].bookId;
                oCombinedWareBookBean = null;
                oCombinedWareBookBean = GetCurDataCntr().GetBook(sCurBookID);
                if (oCombinedWareBookBean == null)
                {
                    LogHelper.LogError("应该是绝对不可能的");
                    return;
                }
                m_CurrentChooseAllChapterDic.Clear();
                oCombinedWareChapterBean.Clear();
                oCombinedWareChapterBean = oCombinedWareBookBean.chapters;
                for (int i = 0; i < oCombinedWareChapterBean.Count; i++)
                {
                    CombinedWareChapterBean oCombinedWareChapter = oCombinedWareChapterBean[i];
                    string chapterId = oCombinedWareChapter.id.ToString();
                    List<CombinedWareBean> oCombinedWareBean = oCombinedWareChapter.combinedWares;
                    if (m_CurrentChooseAllChapterDic.ContainsKey(chapterId))
                    {
                        m_CurrentChooseAllChapterDic[chapterId] = oCombinedWareBean;
                    }
                    else
                    {
                        m_CurrentChooseAllChapterDic.Add(chapterId, oCombinedWareBean);
                    }
                }

                oGetUnitList = GetUnitChapterNameListByBookId(sCurBookID);
                for (int i = 0; i < oGetUnitList.Count; i++)
                {
                    oUnitList.Add(oGetUnitList[i]);
                }
            }

            // The selection is queued only when some chapter has combined wares, and an empty
            // targetChapterId is not applied.
            if (!bIsEmptyCombinationWareBean)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.SetBook(sBookID);
                    if (!string.IsNullOrEmpty(targetChapterId))
                    {
                        wdgBookUnit.lstSelectChapter.SelectedValue = targetChapterId;
                    }
                }));
            }

            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.DoUpdateDetailsUI();
            }));

            if (m_CoursewareTypeTag == SharedCombinedWareTag)
            {
                m_SharedCombinedWare.InitData(sBookID);
            }
            else
            {
                m_OwnedCombinedWare.InitData(sBookID);
            }
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                UserRecordBeans.instance.SetBookID(UserRecordBeans.WisdomCourseType, sBookID);
            }));
        }

        private List<string> GetUnitChapterNameListByBookId(string sBookId)
        {
            // Returns chapter IDs converted to strings, in chapter order, not chapter names. An
            // unknown book gives an empty list.
            List<string> oUnitList = new List<string>();
            CombinedWareBookBean oCombinedWareBookBean = GetCurDataCntr().GetBook(sBookId);
            if (oCombinedWareBookBean != null)
            {
                List<CombinedWareChapterBean> oCombinedWareChapterBean = oCombinedWareBookBean.chapters;
                for (int i = 0; i < oCombinedWareChapterBean.Count; i++)
                {
                    oUnitList.Add(oCombinedWareChapterBean[i].id.ToString());
                }
            }
            return oUnitList;
        }

        private bool JudgeChapterIsEmpty(string sUnitID)
        {
            // True only for a chapter ID that is in the dictionary with zero combined wares.
            // Unknown IDs give false.
            bool bIsEmpty = false;
            if (m_CurrentChooseAllChapterDic.ContainsKey(sUnitID) && m_CurrentChooseAllChapterDic[sUnitID].Count == 0)
            {
                bIsEmpty = true;
            }
            return bIsEmpty;
        }

        private void DoOnOwnedUnitChanged(string sUnitID)
        {
            // Only the visible list moves the selector, so UnitChanged events from the hidden list
            // are ignored.
            if (m_OwnedCombinedWare.Visibility == Visibility.Visible)
            {
                wdgBookUnit.SetCurUnit(sUnitID);
            }
        }

        private void DoOnSharedUnitChanged(string sUnitID)
        {
            if (m_SharedCombinedWare.Visibility == Visibility.Visible)
            {
                wdgBookUnit.SetCurUnit(sUnitID);
            }
        }

        private void SetNewCreateCombinationCouresewareBookId(string sNewCreateCombinationCouresewareBookId)
        {
            m_NewCreateCombinationCouresewareBookId = sNewCreateCombinationCouresewareBookId;
        }

        private void InitShowDIYCoursewareCombination()
        {
            // Clears the chosen materials, without returning them to the warehouse, and enters
            // WatchHadDoneCourseware. Book priority: a pending
            // m_NewCreateCombinationCouresewareBookId, which is cleared after use; else the edited
            // bean's book; else, on first entry, the book stored in UserRecordBeans; else the
            // first book. Afterwards the edit session is closed by nulling m_InitCombinedWareBean
            // and clearing the start-of-edit snapshot.
            m_ComeInDiyPanelNum += 1;

            m_CurrentEditState = EditCombinedCoursewareState.WatchHadDoneCourseware;
            this.stpHadChooseLessonMaterial.Children.Clear();
            m_AllChooseLessonMaterialList.Clear();

            string sBookId = "";

            if (m_InitCombinedWareBean != null)
            {
                sBookId = m_InitCombinedWareBean.bookId;
            }
            else
            {
                // The first book's name is turned back into its ID through the parallel lists.
                sBookId = m_AllGradeNameList[0];
                sBookId = this.GetBookIdByBookName(sBookId);
                if (m_ComeInDiyPanelNum == 1)
                {
                    string sBookIdByLocalRecord = UserRecordBeans.instance.GetBookID(UserRecordBeans.WisdomCourseType);
                    if (!string.IsNullOrEmpty(sBookIdByLocalRecord))
                    {
                        sBookId = sBookIdByLocalRecord;
                    }
                }
            }
             
            if (!string.IsNullOrEmpty(this.m_NewCreateCombinationCouresewareBookId))
            {
                this.DoOnBookChanged(m_NewCreateCombinationCouresewareBookId);
                this.SetNewCreateCombinationCouresewareBookId("");
            }
            else
            {
                this.DoOnBookChanged(sBookId);
            }
            m_InitCombinedWareBean = null;

            this.m_InitEditCombinedWareBeanList.Clear();
        }

        private string GetBookIdByBookName(string sBookName)
        {
            // Finds the first index whose book name equals sBookName and returns the ID at that
            // index. A name that matches nothing falls back to index 0. Example: names [X, Y] with
            // IDs [10, 20] give 20 for Y and 10 for Z.
            string sName = "";
            int index = 0;
            for (int i = 0; i < m_AllGradeNameList.Count; i++)
            {
                if (m_AllGradeNameList[i].Equals(sBookName))
                {
                    index = i;
                    break;
                }
            }
            
            sName = m_AllBookIdList[index];

            return sName;
        }

        private void DoShowDIYCombinedware(bool bIsEmptyCourseware)
        {
            // Analytics records an empty-state screen only for the empty case. The UI work is
            // queued with a local copy of the flag. For non-empty data the owned list control is
            // re-attached if needed, and DoUpdateDetailsUI(!empty) hides both list roots when the
            // book is empty.
            if (bIsEmptyCourseware)
            {
                GoogleAnalytics.Instance.LeaveAndEnterScreenBatch(PanelType.PC_智汇组合, " 空状态 ", "");
            }

            bool innerIsEmpty = bIsEmptyCourseware;
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.DoUpdateEmptyUI(innerIsEmpty);
                if (!innerIsEmpty)
                {
                    if (!gOwnedCoursewareRoot.Children.Contains(m_OwnedCombinedWare))
                    {
                        gOwnedCoursewareRoot.Children.Add(m_OwnedCombinedWare);
                    }
                }
                this.DoUpdateDetailsUI(!innerIsEmpty);
            }));
        }

        private void DoUpdateEmptyUI(bool bIsEmptyCourseware)
        {
            // The steps panel changes only when the empty state is shown: visible for owned,
            // hidden for shared. Leaving the empty state keeps its last value, while the hint
            // texts always follow m_CoursewareTypeTag.
            bdEmptyCoursewareRoot.Visibility = bIsEmptyCourseware ? Visibility.Visible : Visibility.Hidden;

            if (bIsEmptyCourseware)
            {
                this.spCombinedwareSteps.Visibility = m_CoursewareTypeTag == OwnedCombinedWareTag ? Visibility.Visible : Visibility.Hidden;
            }

            tbSharedEmptyHint1.Visibility = m_CoursewareTypeTag == SharedCombinedWareTag ? Visibility.Visible : Visibility.Hidden;
            tbSharedEmptyHint2.Visibility = m_CoursewareTypeTag == SharedCombinedWareTag ? Visibility.Visible : Visibility.Hidden;
            tbOwnedEmptyHint.Visibility = m_CoursewareTypeTag == OwnedCombinedWareTag ? Visibility.Visible : Visibility.Hidden;
        }
        #endregion

        #region //编辑界面代码
        public void SetEditCombinedCoursewareState(EditCombinedCoursewareState oEnum)
        {
            m_CurrentEditState = oEnum;
        }

        private void InitShareTypeUI(CombinedWareBean oCombinedWareBean)
        {
            // openFlag 1 or 2 counts as public here. The radios are shown, with 1 checking
            // rbIsShared and 2 checking rbNotShared. Any other flag hides the radios and shows
            // openState as text.
            if (oCombinedWareBean == null)
            {
                // create. 
                this.tbShareState.Visibility = Visibility.Collapsed;
                this.rbIsShared.Visibility = Visibility.Visible;
                this.rbNotShared.Visibility = Visibility.Visible;
                this.rbIsShared.IsChecked = true;
                this.rbNotShared.IsChecked = false;
            }
            else
            {
                // modify.
                bool bIsPublic = (oCombinedWareBean.openFlag == 1 || 
                    oCombinedWareBean.openFlag == 2);
                this.tbShareState.Visibility = bIsPublic ? Visibility.Collapsed : Visibility.Visible;
                this.rbIsShared.Visibility = bIsPublic ? Visibility.Visible : Visibility.Collapsed;
                this.rbNotShared.Visibility = bIsPublic ? Visibility.Visible : Visibility.Collapsed;
                if (bIsPublic)
                {
                    this.rbIsShared.IsChecked = (oCombinedWareBean.openFlag == 1);
                    this.rbNotShared.IsChecked = (oCombinedWareBean.openFlag == 2);
                }
                else
                {
                    this.tbShareState.Text = oCombinedWareBean.openState;
                }
            }
        }

        private void DoOpenPreview()
        {
            // Used when the editor opens. The preview is shown, its header and material icons are
            // refreshed, and the toggle text gets its close label.
            tbPreviewHintText.Text = "关闭预览";
            Edit_PreviewRootGrid.Visibility = Visibility.Visible;
            UpdateShowPreviewUpPartEffect();
            UpdateShowPreviewDownPartEffect();
        }

        //初始化组合课件面板
        private void InitCoursewareCombinationPanel(CombinedWareBean oCombinedWareBean)
        {
            // Resets every editor control while m_NeedClearCoursewareTeacherText suppresses the
            // TextChanged handlers. Defaults: NewCreateCourseware, background 1, share type 1, and
            // the current book as the book to return to. A non-null bean switches to
            // ModificateCourseware and snapshots its elements. Book, chapter, section, texts,
            // share options and background are filled from it, and its elements are re-added
            // through AddLessonMaterialList, whose rejections are ignored.
            m_InitCombinedWareBean = oCombinedWareBean;
            // ItemsSource is set to null before the list is reassigned. Assigning the same list
            // object again would not change the property, so the combo would not rebuild its
            // items. The SelectionChanged handlers return early while ItemsSource is null.
            Edit_ChooseGradeComboBox.ItemsSource = null;
            Edit_ChooseGradeComboBox.ItemsSource = m_AllGradeNameList;
            Edit_ChooseChapterComboBox.ItemsSource = null;
            cbbSections.ItemsSource = null;
            lblKnowledge.Content = "空~";
            tbPreviewSection.Text = "";
            tbPreviewKnowledge.Text = "";
            cbShowSection.Visibility = Visibility.Hidden;
            cbShowKnowledge.Visibility = Visibility.Hidden;
            m_NeedClearCoursewareTeacherText = true;
            Edit_CoursewareNameTextBox.Text = "";
            Edit_TeacherNameTextBox.Text = "";
            this.mtbIntroduction.Text = "";
            Edit_Btn1ChooseImage.Visibility = Visibility.Visible;
            Edit_Btn2ChooseImage.Visibility = Visibility.Hidden;
            Edit_PreviewRootGrid.Visibility = Visibility.Hidden;
            SaveBtn.IsEnabled = true;
            SaveBtnDownPos.IsEnabled = true;
            stpHadChooseLessonMaterial.Children.Clear();
            m_CurrentEditState = EditCombinedCoursewareState.NewCreateCourseware;
            m_InitEditCombinedWareBeanList.Clear();
            m_NewCreateCombinationCouresewareBookId = m_CurrentBookID;
            m_AgainEditModification = false;
            m_ShareTypeTag = 1;
            if (m_InitCombinedWareBean != null)
            {
                m_NewCreateCombinationCouresewareBookId = m_InitCombinedWareBean.bookId;
                m_CurrentEditState = EditCombinedCoursewareState.ModificateCourseware;
                // A new List copy, so removals from the snapshot in DeleteLessonMatialList leave
                // the bean's own elements list untouched.
                m_InitEditCombinedWareBeanList = new List<LessonMaterial>(m_InitCombinedWareBean.elements);
                MaterialLibraryView.GetInstance().UpdateEditProgress(true);
                this.InitBookAndChapterComboBox();
                string sTitle = m_InitCombinedWareBean.title;
                Edit_CoursewareNameTextBox.Text = sTitle;
                string sTeacher = m_InitCombinedWareBean.teacher;
                Edit_TeacherNameTextBox.Text = sTeacher;
                string sIntroduction = m_InitCombinedWareBean.description;
                this.mtbIntroduction.Text = sIntroduction;
                m_ShareTypeTag = oCombinedWareBean.openFlag;
                this.InitShareTypeUI(oCombinedWareBean);
                int bgPicId = m_InitCombinedWareBean.backGroundPicId;
                Edit_Btn1ChooseImage.Visibility = (bgPicId == 1 ? Visibility.Visible : Visibility.Hidden);
                Edit_Btn2ChooseImage.Visibility = (bgPicId == 2 ? Visibility.Visible : Visibility.Hidden);
                List<LessonMaterial> oMaterials = m_InitCombinedWareBean.elements;
                List<LessonMaterial> materialsRefused = new List<LessonMaterial>();
                string strError = "";
                // Elements go through the same eight-item and duplicate checks as new additions,
                // and rejected ones are dropped without a message.
                AddLessonMaterialList(oMaterials, out materialsRefused, out strError);
            }
            else
            {
                // 新创建一个课件的时候
                this.InitShareTypeUI(null);
            }
            // DoOpenPreview calls the truncation helpers directly. The name and teacher written
            // above are therefore still limited to 15 and 10 characters, even though their
            // TextChanged handlers were suppressed.
            DoOpenPreview();
            UpdateShowCancleAndSaveBtnPos();
            m_NeedClearCoursewareTeacherText = false;
            bdEmptyCoursewareRoot.Visibility = Visibility.Hidden;
        }
        
        private void InitBookAndChapterComboBox()
        {
            // Selecting the grade name raises ChooseGradeComboBox_SelectionChanged, which fills
            // the chapter combo and resets sections. Only then can the unit name be selected,
            // which fills the section combo. Section IDs "" and "0" mean no section, and a stored
            // -1 matches none either. A found section's selection runs DoOnSetSection, and the
            // stored show flags then override the defaults it set.
            string bookId = m_InitCombinedWareBean.bookId as string;
            string gardeNameStr = "";
            for (int i = 0; i < m_AllBookBeanList.Count; ++i)
            {
                if (m_AllBookBeanList[i].bookId.Equals(bookId))
                {
                    m_CurrentChooseBookBean = m_AllBookBeanList[i];
                    gardeNameStr = m_CurrentChooseBookBean.bookName;
                    break;
                }
            }
            Edit_ChooseGradeComboBox.SelectedValue = gardeNameStr;
            m_AllUnitBeanList = m_CurrentChooseBookBean.unitList;
            string unitId = "" + m_InitCombinedWareBean.unitId;
            string unitName = "";
            for (int i = 0; i < m_AllUnitBeanList.Count; ++i)
            {
                if (m_AllUnitBeanList[i].unitId.Equals(unitId))
                {
                    m_CurUnitBean = m_AllUnitBeanList[i];
                    unitName = m_CurUnitBean.unitName;
                    break;
                }
            }
            Edit_ChooseChapterComboBox.SelectedValue = unitName;

            string sectionTitle = "";
            if (m_CurUnitBean != null)
            {
                m_SectionBeanList = m_CurUnitBean.sectionList;
                string sectionId = m_InitCombinedWareBean.sectionId.ToString();
                if (sectionId != "" && sectionId != "0")
                {
                    for (int i = 0; i < m_SectionBeanList.Count; ++i)
                    {
                        if (m_SectionBeanList[i].sectionId.Equals(sectionId))
                        {
                            m_CurSectionBean = m_SectionBeanList[i];                       
                            sectionTitle = m_CurSectionBean.sectionTitle;
                            break;
                        }
                    }
                }
            }
            cbbSections.SelectedValue = sectionTitle;
            if (string.IsNullOrEmpty(sectionTitle))
            {
                cbShowSection.Visibility = Visibility.Hidden;
                cbShowKnowledge.Visibility = Visibility.Hidden;
            }
            else
            {
                cbShowSection.Visibility = Visibility.Visible;
                cbShowSection.IsChecked = m_InitCombinedWareBean.isShowSubsection;
                cbShowKnowledge.Visibility = string.IsNullOrEmpty(m_InitCombinedWareBean.knowledge) ? Visibility.Hidden : Visibility.Visible;
                cbShowKnowledge.IsChecked = m_InitCombinedWareBean.isShowKnowledge;
            }
        }

        private void DoOnSetSection()
        {
            // Shows the section checkbox when a section is selected, and the knowledge checkbox
            // when that section has a knowledge title, checking each by default. Without a
            // knowledge title the label gets its placeholder text. The preview section and
            // knowledge lines follow the visibility and state of their checkboxes.
            cbShowSection.Visibility = m_CurSectionBean != null ? Visibility.Visible : Visibility.Hidden;
            if (cbShowSection.Visibility == Visibility.Visible)
            {
                cbShowSection.IsChecked = true;
            }
            bool sectionHasKnowledge = (m_CurSectionBean != null && !string.IsNullOrEmpty(m_CurSectionBean.knowledgeTitle));
            cbShowKnowledge.Visibility = sectionHasKnowledge ? Visibility.Visible : Visibility.Hidden;
            if (sectionHasKnowledge)
            {
                cbShowKnowledge.IsChecked = true;
            }
            if (sectionHasKnowledge)
            {
                lblKnowledge.Content = m_CurSectionBean.knowledgeTitle;
            }
            else
            {
                lblKnowledge.Content = "空~";
            }

            tbPreviewSection.Visibility = (cbShowSection.Visibility == Visibility.Visible && cbShowSection.IsChecked == true) ? Visibility.Visible : Visibility.Collapsed;
            tbPreviewSection.Text = m_CurSectionBean != null ? m_CurSectionBean.sectionTitle : "";
            tbPreviewKnowledge.Visibility = (cbShowKnowledge.Visibility == Visibility.Visible && cbShowKnowledge.IsChecked == true) ? Visibility.Visible : Visibility.Collapsed;
            tbPreviewKnowledge.Text = m_CurSectionBean != null ? m_CurSectionBean.knowledgeTitle : "";
        }


        //课件年级选择状态改变会影响课件上面的图片显示 显示提示的红点和章节位置对应
        private void ChooseGradeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Returns while ItemsSource is null or nothing is selected, which covers the reset in
            // InitCoursewareCombinationPanel.
            if (Edit_ChooseGradeComboBox.ItemsSource == null || Edit_ChooseGradeComboBox.SelectedItem == null)
            {
                return;
            }

            string sCurrentGradeName = Edit_ChooseGradeComboBox.SelectedItem.ToString();
            // Matches the first book whose name contains the selected name, so a name that is part
            // of an earlier book's name resolves to that earlier book. No match keeps the previous
            // book. The chapter list is then rebuilt and the sections are cleared.
            for (int i = 0; i < m_AllBookBeanList.Count; i++)
            {
                if (m_AllBookBeanList[i].bookName.Contains(sCurrentGradeName))
                {
                    m_CurrentChooseBookBean = m_AllBookBeanList[i];
                    break;
                }
            }
            InitChapterListByChooseGrade(sCurrentGradeName);
            InitSectionListByUnit();
        }

        private void Edit_ChooseChapterComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (Edit_ChooseChapterComboBox.ItemsSource == null || Edit_ChooseChapterComboBox.SelectedItem == null)
            {
                return;
            }

            string unitName = Edit_ChooseChapterComboBox.SelectedItem.ToString();
            // Exact name match against the current book's units. No match keeps the previous unit
            // before the sections are rebuilt.
            for (int i = 0; i < m_AllUnitBeanList.Count; i++)
            {
                if (m_AllUnitBeanList[i].unitName == unitName)
                {
                    m_CurUnitBean = m_AllUnitBeanList[i];
                    break;
                }
            }
            InitSectionListByUnit();
        }

        private void InitChapterListByChooseGrade(string sCurrentGrade)
        {
            // The unit is cleared first, so the section list built right after is empty until a
            // chapter is chosen.
            m_CurUnitBean = null;
            Edit_ChooseChapterComboBox.ItemsSource = null;
            List<string> oChapterNameList = GetChapterNameListByGrade(sCurrentGrade);
            Edit_ChooseChapterComboBox.ItemsSource = oChapterNameList;
        }

        private void cbbSections_SelectionChanged(object sender, SelectionChangedEventArgs e) 
        {
            if (cbbSections.ItemsSource == null || cbbSections.SelectedItem == null)
            {
                return;
            }

            string sectionTitle = cbbSections.SelectedItem.ToString();
            // Only a title that matches a section of the current unit updates the selection and
            // the preview.
            for (int i = 0; i < m_SectionBeanList.Count; i++)
            {
                if (m_SectionBeanList[i].sectionTitle == sectionTitle)
                {
                    m_CurSectionBean = m_SectionBeanList[i];
                    DoOnSetSection();
                    break;
                }
            }
        }

        private void InitSectionListByUnit()
        {
            // Clears the section and refreshes the checkboxes, both hidden, before listing the
            // titles. With no unit, the section combo gets an empty list.
            m_CurSectionBean = null;
            DoOnSetSection();
            List<string> oSectionNameList = new List<string>();
            if (m_CurUnitBean != null)
            {
                m_SectionBeanList = m_CurUnitBean.sectionList;
                for (int i = 0; i < m_SectionBeanList.Count; i++)
                {
                    oSectionNameList.Add(m_SectionBeanList[i].sectionTitle);
                }
            }
            cbbSections.ItemsSource = oSectionNameList;
        }

        //当课件名称改变 实时更新预览界面显示
        private void Edit_CoursewareNameTextBox_TextChanged(object sender,TextChangedEventArgs e)
        {
            // Skipped while the editor is being reset. Otherwise the name is truncated and
            // mirrored into the preview title.
            if (m_NeedClearCoursewareTeacherText)
            {
                return;
            }

            UpdateCoursewareTextBlock();
        }

        private void mtbIntroduction_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (m_NeedClearCoursewareTeacherText)
            {
                return;
            }

            UpdateIntroductionTextBlock();
        }

        //当老师名称改变 实时更新预览界面显示
        private void Edit_TeacherNameTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (m_NeedClearCoursewareTeacherText)
            {
                return;
            }

            UpdateTeacherTextBlock();
        }

        //课件名称失去焦点时 课件标题字符为空, 应该只有在输入错误但是又保存了的时候会用到
        private void Edit_CoursewareNameTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Only clears the preview title when the box is empty. Non-empty text is already
            // mirrored by UpdateCoursewareTextBlock.
            string sInputCoursewareName = this.Edit_CoursewareNameTextBox.Text;
            if(string.IsNullOrEmpty(sInputCoursewareName) || Edit_TitleTextBlock == null)
            {
                Edit_TitleTextBlock.Text = "";
            }
        }

        //老师名称失去焦点时 老师名称字符为空
        private void Edit_TeacherNameTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            string sInputTeacherName = this.Edit_TeacherNameTextBox.Text;
            if(string.IsNullOrEmpty(sInputTeacherName) || Edit_TeacherNameTextBlock == null)
            {
                Edit_TeacherNameTextBlock.Text = "";
            }
        }

        private List<string> GetChapterNameListByGrade(string sGradeNameStr)
        {
            // Also refreshes m_AllUnitBeanList, which the chapter and section handlers later
            // search by name. With no book chosen, the list is empty.
            List<string> oChapterNameList = new List<string>();
            if (m_CurrentChooseBookBean == null)
            {
                return oChapterNameList;
            }
            m_AllUnitBeanList = m_CurrentChooseBookBean.unitList;
            for (int i = 0; i < m_AllUnitBeanList.Count; i++)
            {
                oChapterNameList.Add(m_AllUnitBeanList[i].unitName);
            }

            return oChapterNameList;
        }

        #region //原数据无 存的是特定的数据在背景选择那部分用到
        private void BgChooseBtn1_Click(object sender, RoutedEventArgs e)
        {
            // The two background choices are exclusive, so selecting one hides the other's marker.
            // The preview background is refreshed without running the name truncation again.
            Edit_Btn1ChooseImage.Visibility = Visibility.Visible;
            if (Edit_Btn2ChooseImage.Visibility == Visibility.Visible)
            {
                Edit_Btn2ChooseImage.Visibility = Visibility.Hidden;
            }
            UpdateShowPreviewUpPartEffect(false);
        }

        private void BgChooseBtn2_Click(object sender, RoutedEventArgs e)
        {
            Edit_Btn2ChooseImage.Visibility = Visibility.Visible;
            if (Edit_Btn1ChooseImage.Visibility == Visibility.Visible)
            {
                Edit_Btn1ChooseImage.Visibility = Visibility.Hidden;
            }
            UpdateShowPreviewUpPartEffect(false);
        }
        #endregion

        #region//底端布局相关显示菜单布局相关
        //预览显示与隐藏
        private void PreviewBtn_Click(object sender, RoutedEventArgs e)
        {
            // Toggles the preview, and opening it refreshes both preview parts. The save and
            // cancel buttons then move: the top pair shows while the preview is hidden, the bottom
            // pair while it is open.
            Visibility oVisibility = Edit_PreviewRootGrid.Visibility;
            switch (oVisibility)
            {
                case Visibility.Hidden:
                    tbPreviewHintText.Text = "关闭预览";
                    Edit_PreviewRootGrid.Visibility = Visibility.Visible;
                    UpdateShowPreviewUpPartEffect();
                    UpdateShowPreviewDownPartEffect();
                     break;
                default:
                    tbPreviewHintText.Text = "查看预览";
                    Edit_PreviewRootGrid.Visibility = Visibility.Hidden;
                    break;
            }
            UpdateShowCancleAndSaveBtnPos();
        }

        private void cbShowSection_CheckedChanged(object sender, RoutedEventArgs e)
        {
            // The null checks let this run before both named elements are assigned, such as while
            // InitializeComponent is still loading the XAML.
            if (tbPreviewSection != null && cbShowSection != null)
            {
                tbPreviewSection.Visibility = (cbShowSection.Visibility == Visibility.Visible && cbShowSection.IsChecked == true) ?
                    Visibility.Visible : Visibility.Collapsed;
            }
        }

        private void cbShowKnowledge_CheckedChanged(object sender, RoutedEventArgs e)
        {
            if (tbPreviewKnowledge != null && cbShowKnowledge != null)
            {
                tbPreviewKnowledge.Visibility = (cbShowKnowledge.Visibility == Visibility.Visible && cbShowKnowledge.IsChecked == true) ?
                    Visibility.Visible : Visibility.Collapsed;
            }
        }

        private void UpdateShowCancleAndSaveBtnPos()
        {
            bool bIsOpen = Edit_PreviewRootGrid.Visibility == Visibility.Hidden;

            CancleBtn.Visibility = bIsOpen ? Visibility.Visible : Visibility.Hidden;
            SaveBtn.Visibility = bIsOpen ? Visibility.Visible : Visibility.Hidden;
            CancleBtnDownPos.Visibility = !bIsOpen ? Visibility.Visible : Visibility.Hidden;
            SaveBtnDownPos.Visibility = !bIsOpen ? Visibility.Visible : Visibility.Hidden;
        }
        #endregion

        #region //上端预览UI部分
        private void UpdateCoursewareTextBlock()
        {
            // Keeps at most 15 characters: Remove(iMax, Length - iMax) drops the tail. For
            // example, an 18-character name loses its last 3 and a prompt is shown. Writing the
            // trimmed text back raises TextChanged again, and that pass finds 15 characters and
            // does not trim.
            string sCoursewareName = Edit_CoursewareNameTextBox.Text;
            if (string.IsNullOrEmpty(sCoursewareName) || Edit_TitleTextBlock == null)
            {
                Edit_TitleTextBlock.Text = "";
                return;
            }

            int iMax = 15;
            if (sCoursewareName.Length > iMax)
            {
                //已超出名称长度文字不可见对应的处理
                sCoursewareName = sCoursewareName.Remove(iMax, sCoursewareName.Length - iMax);
                PromptingUser.Instance.ShowImageLine("课件的名称大于15个字了！", 3);
            }

            Edit_CoursewareNameTextBox.Text = sCoursewareName;
            Edit_TitleTextBlock.Text = sCoursewareName;
        }

        private void UpdateTeacherTextBlock()
        {
            // Same scheme as the name with a 10-character limit. For example, a 12-character
            // teacher name keeps its first 10 and shows a prompt.
            string sTeacherName = Edit_TeacherNameTextBox.Text;
            if (string.IsNullOrEmpty(sTeacherName) || Edit_TeacherNameTextBlock == null)
            {
                Edit_TeacherNameTextBlock.Text = "";
                return;
            }

            int iMax = 10;
            if (sTeacherName.Length > iMax)
            {
                //已超出名称长度文字不可见对应的处理
                sTeacherName = sTeacherName.Remove(iMax, sTeacherName.Length - iMax);
                PromptingUser.Instance.ShowImageLine("老师的名称大于10个字了！", 3);
            }

            Edit_TeacherNameTextBox.Text = sTeacherName;
            Edit_TeacherNameTextBlock.Text = sTeacherName;
        }

        private void UpdateIntroductionTextBlock()
        {
            // Same scheme with a 90-character limit. The trimmed text is written back to the same
            // box, because the introduction has no separate preview text block here.
            string sIntroduction = mtbIntroduction.Text;
            if (string.IsNullOrEmpty(sIntroduction) || mtbIntroduction == null)
            {
                mtbIntroduction.Text = "";
                return;
            }

            int iMax = 90;
            if (sIntroduction.Length > iMax)
            {
                //已超出名称长度文字不可见对应的处理
                sIntroduction = sIntroduction.Remove(iMax, sIntroduction.Length - iMax);
                PromptingUser.Instance.ShowImageLine("介绍说明大于90个字了！", 3);
            }

            mtbIntroduction.Text = sIntroduction;
        }

        private void UpdateCoursewareAndTeacherTextBlock()
        {
            UpdateCoursewareTextBlock();
            UpdateTeacherTextBlock();
        }

        /// <summary>
        /// Background index is 1 when only the first marker is visible and 2 when only the second
        /// is. With neither visible, a prompt is shown and the image is left unchanged. Any other
        /// combination uses the second image's source.
        /// </summary>
        private void UpdateShowPreviewUpPartEffect(bool bNeedRefreshCoursewareAndTeacherUI = true)
        {
            //课件名称和老师名称
            if (bNeedRefreshCoursewareAndTeacherUI)
            {
                UpdateCoursewareAndTeacherTextBlock();
            }

            //课件背景图处理
            int iIndex = -1;
            if (Edit_Btn1ChooseImage.Visibility == Visibility.Hidden && Edit_Btn2ChooseImage.Visibility == Visibility.Hidden)
            {
                PromptingUser.Instance.ShowImageLine("请选择一个背景", 3);
                return;
            }
            else if (Edit_Btn1ChooseImage.Visibility == Visibility.Visible && Edit_Btn2ChooseImage.Visibility == Visibility.Hidden)
            {
                iIndex = 1;
            }
            else if (Edit_Btn1ChooseImage.Visibility == Visibility.Hidden && Edit_Btn2ChooseImage.Visibility == Visibility.Visible)
            {
                iIndex = 2;
            }
            Edit_ShowCoursewareBgRootImage.Source = (iIndex == 1) ? Edit_Btn1ChooseBgImage.Source : Edit_Btn2ChooseBgImage.Source;
        }
        #endregion

        #region //最下面的课件包图片+滚动
        private void UpdateShowPreviewDownPartEffect()
        {
            // Rebuilds one 17×17 icon per chosen material, in list order. For courseware materials
            // with an icon URL, a file named after that URL in the courseware's folder is tried
            // first, and a trial BitmapImage load inside try/catch decides whether it is used.
            // When that file does not exist, or the material has no courseware icon URL, the
            // material's icon path is loaded as a relative URI on the dispatcher.
            stpMaterials.Children.Clear();
            int count = m_AllChooseLessonMaterialList.Count;
            for (int i = 0; i < count; ++i)
            {
                LessonMaterial lessonMaterial = m_AllChooseLessonMaterialList[i];
                Image currImage = new Image();
                currImage.Width = 17;
                currImage.Height = 17;
                currImage.Margin = new Thickness(0, 0, 5, 0);
                this.stpMaterials.Children.Add(currImage);
                var path = lessonMaterial.icon;

                if (lessonMaterial.courseware != null && !string.IsNullOrEmpty(lessonMaterial.courseware.iconUrl))
                {
                    if (lessonMaterial.type == LessonMaterialType.CourseWare)
                    {
                        // 课件的话，优先检查本地文件是否已存在。
                        string fileUrl = lessonMaterial.courseware.iconUrl;
                        string path2 = EnvironmentPath.persistentCoursewarePath + "/" + lessonMaterial.courseware.realID + "/";
                        string fileName = FileHelper.FileNameFromUrl(fileUrl);
                        string fileUrl2 = path2 + "/" + fileName;
                        if (FileHelper.FileExists(fileUrl2))
                        {
                            Uri fileUri = new Uri(fileUrl2, UriKind.Absolute);
                            bool bIsLocalFound = true;
                            try
                            {
                                var image = new BitmapImage();
                                image.BeginInit();
                                image.UriSource = new Uri(fileUrl2, UriKind.Absolute);
                                image.EndInit();
                            }
                            catch
                            {
                                bIsLocalFound = false;
                            }
                            finally
                            {
                                if (bIsLocalFound == true)
                                {
                                    currImage.Source = new BitmapImage(fileUri);
                                }
                            }
                        }
                        else
                        {
                            this.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                var ICONImage = new BitmapImage();
                                ICONImage.BeginInit();
                                ICONImage.UriSource = new Uri(path, UriKind.Relative);
                                ICONImage.EndInit();
                                currImage.Source = ICONImage;
                            }));
                        }
                    }
                }
                else
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        var ICONImage = new BitmapImage();
                        ICONImage.BeginInit();
                        ICONImage.UriSource = new Uri(path, UriKind.Relative);
                        ICONImage.EndInit();
                        currImage.Source = ICONImage;
                    }));
                }
            }
        }
        #endregion

        #region //已经选择的课件包
        private bool JudgeAddIsSuccess(LessonMaterial oLessonMaterial, out string sMessageStr)
        {
            // Checks in order. Reaching m_MaxSaveLessonMaterialNum, or the same object already
            // being chosen, gives the limit message. Another item with the same type and id gives
            // the duplicate message. Otherwise the material is appended and the message is empty.
            // Example: with 8 chosen, a ninth is rejected before the duplicate check.
            bool bIsSuccess = false;

            int iLengthIndex = m_AllChooseLessonMaterialList.Count;
            if (iLengthIndex >= this.m_MaxSaveLessonMaterialNum || m_AllChooseLessonMaterialList.Contains(oLessonMaterial))
            {
                string sMessage = "每个组合课件最多可选择" + m_MaxSaveLessonMaterialNum + "个资源哦~";
                sMessageStr = sMessage;
                return bIsSuccess;
            } 
            for (int i = 0; i < m_AllChooseLessonMaterialList.Count; i++)
            {
                if (oLessonMaterial.type == m_AllChooseLessonMaterialList[i].type && oLessonMaterial.id == m_AllChooseLessonMaterialList[i].id)
                {
                    sMessageStr = "请不要重复添加相同资源！";
                    return bIsSuccess;
                }
            }

            sMessageStr = "";
            if (!m_AllChooseLessonMaterialList.Contains(oLessonMaterial))
            {
                m_AllChooseLessonMaterialList.Add(oLessonMaterial);
            }
            else
            {
                sMessageStr = "再次编辑组合课件失败！";
                return bIsSuccess;
            }

            bIsSuccess = true;
            return bIsSuccess;
        }

        private void UpdateShowAllChooseLessonMaterial()
        {
            // Rebuilds every item so the move buttons stay correct after a change. The first item
            // has no up button, the last has no down button, and a single item has neither. The
            // preview icons are then rebuilt from the same list.
            int count = m_AllChooseLessonMaterialList.Count;
            stpHadChooseLessonMaterial.Children.Clear();
            for (int i = 0; i < count; i++)
            {
                HadChooseLessonMaterialItem oShowItem = new HadChooseLessonMaterialItem();
                bool bShowUpMoveBtn = !(i == 0);
                bool bShowDownMoveBtn = !(i == count - 1);
                oShowItem.BindData(m_AllChooseLessonMaterialList[i], bShowUpMoveBtn, bShowDownMoveBtn);
                oShowItem.VerticalAlignment = VerticalAlignment.Top;
                stpHadChooseLessonMaterial.Children.Add(oShowItem);
            }
            UpdateShowPreviewDownPartEffect();
        }
        #endregion

        #region //点击底部面板上的按钮
        private void CancleBtn_Click(object sender, RoutedEventArgs e)
        {
            // The analytics event is logged after the dialog closes, whatever its result. A null
            // or isNew bean counts as cancelling a new courseware.
            CancleEditCombinedCoursewareWindow oCancleEditWindow = new CancleEditCombinedCoursewareWindow();
            oCancleEditWindow.ShowDialog();

            if (m_InitCombinedWareBean == null || m_InitCombinedWareBean.isNew)
            {
                GoogleAnalytics.Instance.LogEventBatch("PC2.1_智汇备课  取消备新课 ");
            }
            else
            {
                GoogleAnalytics.Instance.LogEventBatch("PC2.1_智汇备课 二次编辑并取消备课 " + m_InitCombinedWareBean.bookId + " " + m_InitCombinedWareBean.title);
            }
        }
        #endregion

        #region //点击保存按钮动作 新创建组合课件或者再次编辑组合课件
        private bool CheckEditInfos(out string coursewareName, out string teacherName, out string sDescription, out int chooseBgIndex)
        {
            // Validates in display order and stops at the first failure with a prompt: book,
            // chapter, non-empty name, then a background. Teacher and description may be empty. On
            // success chooseBgIndex is 1 or 2 when exactly one marker is visible, and stays -1
            // otherwise.
            coursewareName = "";
            teacherName = "";
            sDescription = "";
            chooseBgIndex = -1;
            bool bGradeIsNull = false;
            if (Edit_ChooseGradeComboBox.ItemsSource == null || Edit_ChooseGradeComboBox.SelectedItem == null)
            {
                PromptingUser.Instance.ShowImageLine("您还没有选择教材哦", 3);
                return bGradeIsNull;
            }
            string gradeNameStr = Edit_ChooseGradeComboBox.SelectedItem.ToString();
            if (string.IsNullOrEmpty(gradeNameStr))
            {
                PromptingUser.Instance.ShowImageLine("您还没有选择教材哦", 3);
                return bGradeIsNull;
            }

            if (Edit_ChooseChapterComboBox.ItemsSource == null || Edit_ChooseChapterComboBox.SelectedItem == null)
            {
                PromptingUser.Instance.ShowImageLine("还没有选择教学章节哦", 3);
                return bGradeIsNull;
            }
            string chapterName = Edit_ChooseChapterComboBox.SelectedItem.ToString();
            if (string.IsNullOrEmpty(chapterName))
            {
                PromptingUser.Instance.ShowImageLine("还没有选择教学章节哦", 3);
                return bGradeIsNull;
            }

            coursewareName = Edit_CoursewareNameTextBox.Text;
            if (string.IsNullOrEmpty(coursewareName))
            {
                PromptingUser.Instance.ShowImageLine("您还没有输入课件名称哦", 3);
                return bGradeIsNull;
            }

            teacherName = Edit_TeacherNameTextBox.Text;
            sDescription = this.mtbIntroduction.Text;
            if (Edit_Btn1ChooseImage.Visibility == Visibility.Hidden && Edit_Btn2ChooseImage.Visibility == Visibility.Hidden)
            {
                PromptingUser.Instance.ShowImageLine("请选择一个背景图！", 3);
                return bGradeIsNull;

            }
            if (Edit_Btn1ChooseImage.Visibility == Visibility.Visible && Edit_Btn2ChooseImage.Visibility == Visibility.Hidden)
            {
                chooseBgIndex = 1;
            }
            else if (Edit_Btn1ChooseImage.Visibility == Visibility.Hidden && Edit_Btn2ChooseImage.Visibility == Visibility.Visible)
            {
                chooseBgIndex = 2;
            }
            return true;
        }

        // 发布过后，要先同步共享作品列表中的bookId课件集合，把刚发布的，或刚变更的课件集合下来。
        // 新发布情形下：
        // 如果是共享课程，同步当前教材的作品列表。
        // 如果不是共享课程，就不用同步任何列表。
        // 编辑更新的情形下：
        // 如果是共享课程，同步当前教材的作品列表，教材有更改时也同步原教材的作品列表。
        // 如果是自有课程，教材有更改时同步原bookId作品列表。
        private void DoSyncRelatedBooks(CombinedWareBean oBean, string sPreBookId, bool bGradeChanged, bool bIsPublic)
        {
            // bIsPublic comes from SaveBtn_Click as openFlag IsOpen or InCancel. These requests
            // are made right after the publish request is issued, not in its success handler.
            if (bIsPublic)
            {
                // 当前教材的课程集合；
                CombinedWareToServer.GetInstance().GetOpenCombinedwaresByBook(oBean.bookId);
                // 原始教材ID的课程集合；
                if (bGradeChanged) // 共享课程教材ID有更改。
                {
                    CombinedWareToServer.GetInstance().GetOpenCombinedwaresByBook(sPreBookId);
                }
            }
            else if(bGradeChanged) // 私有课程，只能看到自己的课程。
            {
                // 原始教材ID的课程；教材ID有更改。
                CombinedWareToServer.GetInstance().GetCombinedwaresByBook(sPreBookId);
            }
        }
        
        // 判断是否是已公开课件在二次编辑，特别是标题和课件简介等有所改动
        private bool ShouldConfirmEdit(CombinedWareBean oOther)
        {
            bool shouldConfirm = false;
            // Only an existing bean whose openFlag is IsOpen can need confirmation. New
            // coursewares and null input give false.
            if (m_InitCombinedWareBean != null && m_InitCombinedWareBean.openFlag == CombinedWareBean.IsOpen && oOther != null)
            {
                shouldConfirm = m_InitCombinedWareBean.IsDiffInMajorFields(oOther);
            }

            return shouldConfirm;
        }

        private void SaveBtn_Click(object sender, RoutedEventArgs e)
        {
            // Both save buttons are disabled for the whole attempt. The finally block re-enables
            // them one second later from a background thread, so this also happens after
            // validation failures and cancelled confirmations.
            SaveBtn.IsEnabled = false;
            SaveBtnDownPos.IsEnabled = false;
            try
            {
                string coursewareName, teacherName, sDescription;
                int chooseBgIndex;
                if (!CheckEditInfos(out coursewareName, out teacherName, out sDescription, out chooseBgIndex))
                {
                    return;
                }
                int lessonMaterialCount = m_AllChooseLessonMaterialList.Count;
                if (lessonMaterialCount == 0 || m_AllBookBeanList == null)
                {
                    PromptingUser.Instance.ShowImageLine("没有选择资源，无法保存上传！", 3);
                    return;
                }
                // m_CurUnitBean comes from the chapter combo's handler, and CheckEditInfos has
                // already ensured a chapter is selected.
                int unitId = int.Parse(m_CurUnitBean.unitId);
                CombinedWareBean combinedWareBean = new CombinedWareBean(unitId, coursewareName, teacherName, chooseBgIndex, sDescription, m_ShareTypeTag);
                // No section is saved as -1.
                combinedWareBean.sectionId = m_CurSectionBean != null ? int.Parse(m_CurSectionBean.sectionId) : -1;
                // Show flags use 1 for shown and 2 for hidden, and a checkbox that is not visible
                // always saves 2.
                int isShowSectionValue = cbShowSection.IsChecked.GetValueOrDefault() && cbShowSection.IsChecked.HasValue ? 1 : 2;
                int isShowKnowledgeValue = cbShowKnowledge.IsChecked.GetValueOrDefault() && cbShowKnowledge.IsChecked.HasValue ? 1 : 2;
                combinedWareBean.isShowSubsectionFlag = (cbShowSection.Visibility == Visibility.Visible) ? isShowSectionValue : 2;
                combinedWareBean.isShowKnowledgeFlag = (cbShowKnowledge.Visibility == Visibility.Visible) ? isShowKnowledgeValue : 2;
                for (int i = 0; i < lessonMaterialCount; i++)
                {
                    combinedWareBean.AddElement(m_AllChooseLessonMaterialList[i]);
                }

                string sPreBookId = "";
                if (m_InitCombinedWareBean != null)
                {
                    sPreBookId = m_InitCombinedWareBean.bookId;
                    // An unchanged bean (IsSame with false) returns to the list without uploading,
                    // unless a delete was attempted during this edit.
                    if (m_InitCombinedWareBean.IsSame(combinedWareBean, false))
                    {
                        if (!m_AgainEditModification)
                        {
                            UpdateCombinationPanel(true, true, m_InitCombinedWareBean);
                            MaterialLibraryView.GetInstance().UpdateEditProgress(false);
                            return;
                        }
                    }

                    if (ShouldConfirmEdit(combinedWareBean))
                    {
                        var confirmWindow = new EditCombinedConfirmWindow();
                        if (confirmWindow.ShowDialog() == false)
                        {
                            // 点了取消。
                            return;
                        }
                    }

                    // A changed book becomes the book the list opens on afterwards.
                    string oldBookId = m_InitCombinedWareBean.bookId;
                    string newBookId = combinedWareBean.bookId;
                    if (!oldBookId.Equals(newBookId))
                    {
                        SetNewCreateCombinationCouresewareBookId(newBookId);
                    }
                    // The edits are copied into the original bean, so that object is the one
                    // uploaded.
                    m_InitCombinedWareBean.Copy(combinedWareBean, false, false);
                    m_InitCombinedWareBean.isLocal = true;
                }

                CombinedWareBean oBean = m_InitCombinedWareBean != null ? m_InitCombinedWareBean : combinedWareBean;

                string gradeNameStr = Edit_ChooseGradeComboBox.SelectedItem.ToString();
                oBean.grade = gradeNameStr;

                oBean.unitName = Edit_ChooseChapterComboBox.SelectedItem.ToString();

                tbPreviewHintText.Text = "关闭预览";

                // The book change is measured against the pre-edit book ID. For a new courseware
                // sPreBookId is empty, so this is false.
                bool bGradeChanged = !string.IsNullOrEmpty(sPreBookId) && oBean.bookId != sPreBookId;
                bool bIsPublic = oBean.openFlag == CombinedWareBean.IsOpen || oBean.openFlag == CombinedWareBean.InCancel;

                // An existing bean still flagged isNew also goes through the create path.
                if (m_InitCombinedWareBean == null || m_InitCombinedWareBean.isNew)
                {
                    //发布至服务器
                    CombinedWareAdderToServer oToServer = new CombinedWareAdderToServer();
                    SetNewCreateCombinationCouresewareBookId(oBean.bookId);
                    oToServer.OnSuccess += OToServer_OnSuccess;
                    oToServer.OnFailed += OToServer_OnFailed;
                    GoogleAnalytics.Instance.LogEventBatch("PC2.1_智汇备课 保存备新课 " + oBean.bookId + " " + oBean.title);
                    oToServer.PublishCombinedWareToServer(oBean, true);
                }
                else
                {
                    CombinedWareEditorToServer oToServer = new CombinedWareEditorToServer();
                    oToServer.OnSuccess += OToServer_OnSuccessForEdit;
                    oToServer.OnFailed += OToServer_OnFailedForEdit;
                    GoogleAnalytics.Instance.LogEventBatch("PC2.1_智汇备课 二次编辑并保存备课 " + oBean.bookId + " " + oBean.title);
                    oToServer.PublishCombinedWareToServer(oBean, true);
                }

                this.DoSyncRelatedBooks(oBean, sPreBookId, bGradeChanged, bIsPublic);
                GoogleAnalytics.Instance.LeaveAndEnterScreenBatch(PanelType.PC_智汇组合, " 信息编辑页 " + gradeNameStr, " " + coursewareName);
            }
            finally
            {
                // The one-second wait runs on its own thread, so the UI thread is not blocked.
                // Dispatcher.Invoke is needed because the buttons belong to the UI thread.
                Thread innerThread = new Thread(new ThreadStart(() =>
                    {
                        Thread.Sleep(1000);
                        this.Dispatcher.Invoke(new Action(() =>
                            {
                                SaveBtn.IsEnabled         = true;
                                SaveBtnDownPos.IsEnabled  = true;
                            }));
                    }));
                innerThread.Start();
            }
        }
        #endregion

        private void RewardIllustration_Click(object sender, RoutedEventArgs e)
        {
            // Modal window sized to the main window and centred on the window that hosts this
            // control.
            MagicTeacher.Views.Other.RewardPoints.RewardPointsWindow oWindow = new MagicTeacher.Views.Other.RewardPoints.RewardPointsWindow();
            oWindow.Height = MainWindow.instance.Height;
            oWindow.Width = MainWindow.instance.Width;
            oWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            oWindow.Owner = Window.GetWindow(this);
            oWindow.ShowDialog();
        }

        #region //新创建课件
        private void OToServer_OnSuccess(List<CombinedWareBean> oWareBeans)
        {
            // Server callbacks are marshalled to the UI thread. After success a fresh data request
            // is sent and the success dialog is shown. When tag 1 (shared) is the current type,
            // btnMicroCourse is checked.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                //要发送共享作品列表的查询请求，来刷新新创建的组合课件
                CombinedWareToServer.GetInstance().PrepareData(false);

                var oWindow = new NewCreateCombinationCoursewarePublishSucessWindow();
                oWindow.ShowDialog();
                if (m_CoursewareTypeTag == 1)
                {
                    //自有没有 手动转
                    this.btnMicroCourse.IsChecked = true;
                }
            }));
        }

        private void OToServer_OnFailed(List<CombinedWareBean> oWareBeans) 
        {
            // The local cache is reloaded before the failure dialog opens. A false result leaves
            // the editor: the list view is shown and the edit progress is turned off. Any other
            // result keeps the editor open.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                CombinedWareDataCntr.instance.cacheData.LoadData();//加载本地化数据备份
                //显示发布失败界面
                CombinationCoursewarePublishFailWindow oFailWindow = new CombinationCoursewarePublishFailWindow();
                bool? bDialResult = oFailWindow.ShowDialog();
                //如果点击放弃编辑刷新界面跳回
                if (bDialResult == false)
                {
                    GetInstance().UpdateCombinationPanel(true, true);
                    MaterialLibraryView.GetInstance().UpdateEditProgress(false);
                }
            }));
        }
        #endregion

        #region //修改课件
        private void OToServer_OnSuccessForEdit(List<CombinedWareBean> oWareBeans, bool bShowAuditMsg)
        {
            // bShowAuditMsg is passed to the success window before it is shown.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                var oWindow = new EditCombinationCoursewarePublishSucessfulWindow();
                oWindow.showAuditMsg = bShowAuditMsg;
                oWindow.ShowDialog();
            }));
        }

        private void OToServer_OnFailedForEdit(List<CombinedWareBean> oWareBeans) 
        {
            // Same as the create-failure handler, except that the local cache is not reloaded.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                CombinationCoursewarePublishFailWindow oFailWindow = new CombinationCoursewarePublishFailWindow();
                bool? bDialResult = oFailWindow.ShowDialog();
                //如果点击放弃编辑刷新界面跳回
                if (bDialResult == false)
                {
                    GetInstance().UpdateCombinationPanel(true, true);
                    MaterialLibraryView.GetInstance().UpdateEditProgress(false);
                }
            }));
        }
        #endregion
        #endregion
    }
}
