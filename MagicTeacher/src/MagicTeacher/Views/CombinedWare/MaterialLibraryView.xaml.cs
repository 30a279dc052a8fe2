/*
 * Runs the lesson-material folder popup. It lists materials from LessonMaterialWarehouse, shows a
 * count badge or an empty state, and builds a new combined courseware from the checked materials
 * or adds them to the open one. Init subscribes RefreshUI to the warehouse's change event and
 * leaves the popup closed and the view not editing. The first view constructed is kept as a static
 * instance, which the player window and the publish window use to close the popup or reset the
 * edit state. After adding, each checked material missing from the remove list that
 * AddLessonMaterialList returns is deleted from the warehouse.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using MagicTeacher.CombinedWare;

namespace MagicTeacher.Views.CombinedWare
{
	/// <summary>
    /// 组合教案，资料夹显示的内容
    /// </summary>
    public partial class MaterialLibraryView : UserControl
	{
        /// <summary>
        /// Holds the requested popup state; btnLibrary_Click and ShowOrHidePanel keep it matched
        /// with popGarbage.IsOpen.
        /// </summary>
        private bool m_IsPopOpen = false;
        /// <summary>
        /// True while a combined courseware is being built: both new-courseware buttons stay
        /// collapsed and stpEditing is shown.
        /// </summary>
        private bool m_EditingCourse = false;
        /// <summary>
        /// Only the first constructed view is stored here; later instances do not replace it, and
        /// GetInstance returns null until one is created.
        /// </summary>
        private static MaterialLibraryView m_Instance = null;
        /// <summary>
        /// When true, the next ShowOrHidePanel call only clears this flag and returns without
        /// touching the popup.
        /// </summary>
        private bool	m_WindowActivatedLock = false;
        public static MaterialLibraryView GetInstance()
        {
            return m_Instance;
        }

		public MaterialLibraryView()
		{
			this.InitializeComponent();
            if(m_Instance == null)
            {
                m_Instance = this;
            }
		}

        /// <summary>
        /// Each call adds RefreshUI to the warehouse event again. It ends with the popup closed and
        /// the buttons in their not-editing state.
        /// </summary>
        public void Init()
        {
          LessonMaterialWarehouse.GetInstance().OnDataChange += RefreshUI;
          RefreshUI();
          ShowOrHidePanel( false );
          UpdateEditProgress(false);
       }
        /// <summary>
        /// A WPF Popup does not move with its window. Changing HorizontalOffset by one and then
        /// restoring it makes the popup compute its position again after the window moves or
        /// resizes.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
         Window oWin = Window.GetWindow(this);
        if (oWin != null)
        {
          oWin.LocationChanged += (sender2, args) => 
          { 
            lock(popGarbage)
            {
            double x = popGarbage.HorizontalOffset;  
            popGarbage.HorizontalOffset = x + 1;   
            popGarbage.HorizontalOffset = x;
            }
         };
        oWin.SizeChanged += (sender3, e2) => 
        { 
           lock(popGarbage)
           {
           double x = popGarbage.HorizontalOffset;
           popGarbage.HorizontalOffset = x + 1; 
           popGarbage.HorizontalOffset = x;    
           }
         };
      }
    }
        public void PopGarbage_Activated(bool bActive)
        {
        }
        /// <summary>
        /// The toggle starts from the popup's actual IsOpen value and stores the result in
        /// m_IsPopOpen. It then logs whether the folder was opened or closed and redraws the list.
        /// </summary>
        private void btnLibrary_Click(object sender, RoutedEventArgs e)
        {
            lock(popGarbage)
            {
            popGarbage.IsOpen = m_IsPopOpen = !popGarbage.IsOpen;
            }
            string sPopOpen = m_IsPopOpen ? "打开" : "收起";
            GoogleAnalytics.Instance.LogEventBatch("PC2.1_智汇备课备课资料夹" + sPopOpen);
            RefreshUI();
        }

        private void btnShowFlowchart_Click(object sender, RoutedEventArgs e)
        {
            CombinationWorkflowWindow combinationWorkflowWindow = new CombinationWorkflowWindow();
            combinationWorkflowWindow.ShowDialog();
        }
        
        /// <summary>
        /// The editing state is set before any check. Checked materials are then collected while
        /// the material list is locked.
        /// </summary>
        private void btnNewCombinedWare_Click(object sender, RoutedEventArgs e)
        {
            UpdateEditProgress(true);
            //新建组合课件------------------------------------------------
            List<LessonMaterial> oCheckedMaterials = new List<LessonMaterial>();
            lock(LessonMaterialWarehouse.GetInstance().materials)
            {
            var oMaterials = LessonMaterialWarehouse.GetInstance().materials;
            for(var i = 0 ; i < oMaterials.Count ; i++)
            {
                if( oMaterials[i].Checked )
                {
                    oCheckedMaterials.Add( oMaterials[i] );
                }
            }
            }
            // Passing this name and the checked list gets the combination instance; a null result
            // ends the handler, and the editing state stays set.
            var oCombinationCoursewarePanel = CoursewareCombination.GetInstance("OpenCombinationCoursewarePanel", oCheckedMaterials);
            if(oCombinationCoursewarePanel == null)
            {
                return;
            }
            bool bIsOpenCombinedCoursewarePanel = CoursewareCombination.GetInstance("", null).JudgeCombinedCoursewarePanelIsOpen();
            if(bIsOpenCombinedCoursewarePanel)
            {
                bool bIsCombinedCoursewarePanelHadInput = CoursewareCombination.GetInstance("", null).JudgeCombinedCoursewarePanelHadInput();
                // If the open combination panel already has input, the library closes, a hint
                // dialog is shown, and nothing is added.
                if(bIsCombinedCoursewarePanelHadInput)
                {
                    ShowOrHidePanel( false );
                    CombinedCoursewareHintInfoWindow combinedCoursewareHintInfoWindow = new CombinedCoursewareHintInfoWindow();
                    combinedCoursewareHintInfoWindow.ShowDialog();
                    return;
                }
            }  
            // Runs before the empty check, so the combination panel is updated even when nothing
            // is checked and only the prompt follows.
            CoursewareCombination.GetInstance("", null).UpdateCombinationPanel(true, false);
            var iCount = oCheckedMaterials.Count;
            if(iCount == 0)
            {
                BraneTor.PromptingUser.Instance.ShowImageLine("请选择想要添加的资源！", 3.0f);
                return;
            }
            MainWindow.instance.OpenAssignPanelByBtnName("btnWisdomCourse", "" , null);
            if(iCount > 0)
            {
                List <LessonMaterial> tempRemoveList = new List<LessonMaterial> ();
                var oErrorDesc = "";
                // A false result only shows the error text; the deletion loop below still runs.
                var bIsAdd = CoursewareCombination.GetInstance("", null).AddLessonMaterialList(oCheckedMaterials, out tempRemoveList, out oErrorDesc);
                if(!bIsAdd)
                {
                    BraneTor.PromptingUser.Instance.ShowImageLine(oErrorDesc, 3.0f);
                }
                var tempDelList = new List<LessonMaterial> ();
                // Each checked material not in tempRemoveList is deleted from the warehouse. For
                // example, with A, B and C checked and B in tempRemoveList, A and C are deleted
                // and B stays.
                for(int k = 0 ; k < oCheckedMaterials.Count ; k++)
                {
                    if(!tempRemoveList.Contains(oCheckedMaterials[k]))
                    {
                        tempDelList.Add(oCheckedMaterials[k]);
                        LessonMaterialWarehouse.GetInstance().Delete(oCheckedMaterials[k]);
                    }
                }
				LogHelper.LogError("这个有点坑呀，每个年级不一样？哈哈");
            }
            GoogleAnalytics.Instance.LogEventBatch("PC2.1_智汇备课 备课资料夹选资料备新课 ");
        }

        private void btnNewCombinedWareDisable_Click(object sender, RoutedEventArgs e)
        {
            BraneTor.PromptingUser.Instance.ShowImageLine("请您先选择要组合的资源！", 3.0f);
        }

        /// <summary>
        /// Unlike btnNewCombinedWare_Click, this needs the combination panel to be open already and
        /// leaves the editing state unchanged; the add-then-delete steps are the same.
        /// </summary>
        private void btnAddToCourse_Click(object sender, RoutedEventArgs e)
        {
            bool bIsOpenCombinedCoursewarePanel = CoursewareCombination.GetInstance("", null).JudgeCombinedCoursewarePanelIsOpen();
            if(!bIsOpenCombinedCoursewarePanel)
            {
                BraneTor.PromptingUser.Instance.ShowImageLine("当前不在组合课件页面，无法添加！", 3.0f);
                return;
            }
            List<LessonMaterial> oCheckedMaterials = new List<LessonMaterial>();
            lock(LessonMaterialWarehouse.GetInstance().materials)
            {
            var oMaterials = LessonMaterialWarehouse.GetInstance().materials;
            for(var i = 0 ; i < oMaterials.Count ; i++)
            {
                if( oMaterials[i].Checked)
                {
                    oCheckedMaterials.Add( oMaterials[i] );
                }
            }
            }
            var iCount = oCheckedMaterials.Count;
            if(iCount == 0)
            {
                BraneTor.PromptingUser.Instance.ShowImageLine("请选择想要添加的资源！", 3.0f);
                return;
            }
            MainWindow.instance.OpenAssignPanelByBtnName("btnWisdomCourse", "" , null);
            if(iCount > 0)
            {
                string sErrorDesc = "";
                List<LessonMaterial> tempRemoveList = new List<LessonMaterial> ();
                bool bIsAdd = CoursewareCombination.GetInstance("", null).AddLessonMaterialList(oCheckedMaterials, out tempRemoveList, out sErrorDesc);
                if(!bIsAdd)
                {
                    BraneTor.PromptingUser.Instance.ShowImageLine(sErrorDesc, 3.0f);
                }
                for(int k = 0 ; k < oCheckedMaterials.Count ; k++)
                {
                    if(!tempRemoveList.Contains(oCheckedMaterials[k]))
                    {
                        LessonMaterialWarehouse.GetInstance().Delete(oCheckedMaterials[k]);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the item list from the warehouse on each call. With no materials, gdEmpty is
        /// shown and the badge and content are collapsed; the old items remain in the collapsed
        /// panel. Otherwise the badge shows the count, e.g. 3, and three MaterialItems are created
        /// with a 20-unit top gap.
        /// </summary>
        private void RefreshUI()
        {
            lock(popGarbage)
            {
            List<LessonMaterial> oMaterials = LessonMaterialWarehouse.GetInstance().materials;
            
            var iCount = oMaterials.Count;
            if(iCount <= 0)
            {
                tbNumber.Visibility = Visibility.Collapsed;
                imgHotHint.Visibility = Visibility.Collapsed;
                gdEmpty.Visibility = Visibility.Visible;
                stpContent.Visibility = Visibility.Collapsed;
            }
            else
            {
                tbNumber.Visibility = Visibility.Visible;
                imgHotHint.Visibility = Visibility.Visible;
                gdEmpty.Visibility = Visibility.Collapsed;
                stpContent.Visibility = Visibility.Visible;
                tbNumber.Text = iCount.ToString();

                stpMaterialItems.Children.Clear();
                lock(oMaterials)
                {
                for(var i = 0 ; i < oMaterials.Count ; i++)
                {
                    MaterialItem oItem = new MaterialItem();
                    oItem.BindData(oMaterials[i]);
                    oItem.VerticalAlignment = VerticalAlignment.Top;//垂直
                    oItem.Margin = new Thickness(0,20,0,0);
                    stpMaterialItems.Children.Add(oItem);
                }
                }
            }
            }
        }

        /// <summary>
        /// Hides the popup by default. IsOpen is written only when it differs from the requested
        /// state, and the list is redrawn only when the popup opens.
        /// </summary>
        public void ShowOrHidePanel( bool bShow = false )
        {
            if( m_WindowActivatedLock )
            {
                m_WindowActivatedLock = false;
                return;
            }
            m_IsPopOpen = bShow;
            if( popGarbage.IsOpen != m_IsPopOpen)
            {
                lock(popGarbage)
                {
                popGarbage.IsOpen = m_IsPopOpen;
                }
            }
            if( m_IsPopOpen )
            {
                RefreshUI();
            }
        }

        /// <summary>
        /// Both new-courseware buttons are collapsed first. While editing they stay collapsed and
        /// stpEditing is shown; otherwise their state is worked out again after the lock is
        /// released.
        /// </summary>
        public void UpdateEditProgress( bool bEditingCourse = false)
        {
            m_EditingCourse = bEditingCourse;
            bool bIsSetNewCombinedWareBtn = false;

            lock(popGarbage)
            {
            btnNewCombinedWare.Visibility = Visibility.Collapsed;
            btnNewCombinedWareDisable.Visibility = Visibility.Collapsed;
            if(m_EditingCourse)
            {
                stpEditing.Visibility = Visibility.Visible;
            }
            else
            {
                stpEditing.Visibility = Visibility.Collapsed;
                bIsSetNewCombinedWareBtn = true;
            }
            }
            if(bIsSetNewCombinedWareBtn)
            {
                UpdateNewCombinedWareBtnState();
            }
        }

        /// <summary>
        /// Shows btnNewCombinedWare when at least one material is checked, and otherwise the
        /// disabled button, whose click only asks the user to select resources. Hidden is used
        /// rather than Collapsed, so the button that is not shown keeps its layout space.
        /// </summary>
        public void UpdateNewCombinedWareBtnState()
        {
            lock(popGarbage)
            {
            if(m_EditingCourse)
            {
                btnNewCombinedWareDisable.Visibility = Visibility.Collapsed;
                btnNewCombinedWare.Visibility = Visibility.Collapsed;
            }
            else
            {
                // The scan stops at the first checked material, because only whether any exists
                // matters.
                bool bAnalyseCheckedCount = false;
                lock(LessonMaterialWarehouse.GetInstance().materials)
                {
                var oMaterials = LessonMaterialWarehouse.GetInstance().materials;
                for(var i = 0 ; i < oMaterials.Count ; i++)
                {
                    if( oMaterials[i].Checked)
                    {
                        bAnalyseCheckedCount = true;
                        break;
                    }
                }
                }
                btnNewCombinedWareDisable.Visibility = bAnalyseCheckedCount ? Visibility.Hidden : Visibility.Visible;
                btnNewCombinedWare.Visibility = !bAnalyseCheckedCount ? Visibility.Hidden : Visibility.Visible;
            }
            }
        }
    }
}
