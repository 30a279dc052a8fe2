/*
 * A WPF control that shows the resources of a chosen book and unit, and swaps its central grid
 * between a resource list and a transfer list. The book/unit widget raises book and unit events. A
 * book change rebuilds the unit id list, reloads the resource view and records the book. A unit
 * change scrolls the view, and scrolling in the view sends the unit back to the widget. Picked
 * files are checked, added to the shared upload list on MyResourcesContainer and passed to a modal
 * transport window. The upload badge is updated through the dispatcher.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using BraneTor;
using MagicTeacher.Models;
using MagicTeacher.Models.Utils.Beans;
using MagicTeacher.MyResources;
using MagicTeacher.Src.Business.Other.Beans;
using MagicTeacher.Src.Utils.Interfaces;
using MagicTeacher.Views.Widgets;
using Microsoft.Win32;
using System.Windows.Threading;

namespace MagicTeacher.Views.MyResources
{
	public partial class MyResourcesMainView : UserControl
    ,IViewProvider
	{
		private MyResourcesView m_MyResourcesView;
		private TransportView m_TransportView;
		private MyResourcesContainer m_DataCtr;
		private string m_CurtUnitId;
		private string m_CurtBookId;
        /// <summary>
        /// This count is changed only by SetUploadCount(bool), one step per call, and is not
        /// clamped. Any value at or below zero collapses the badge.
        /// </summary>
        private int m_CurtUploadCount = 0;//上传列表中未上传的资源数量

        static MyResourcesMainView s_Instance;

		/// <summary>
		/// Init also assigns s_Instance, so any later construction replaces the instance returned
		/// here.
		/// </summary>
		public static MyResourcesMainView GetInstance(){
			if(s_Instance == null){
				s_Instance = new MyResourcesMainView();
			}
			return s_Instance;
		}

		public MyResourcesMainView()
		{
			this.InitializeComponent();
			Init();
		}

		void Init(){
            this.wdgBookUnit.HideARImage();

		    this.wdgBookUnit.ShowOpenPPTTip();

			m_MyResourcesView = new MyResourcesView();
			m_TransportView = new TransportView();
			m_DataCtr = MyResourcesContainer.Instance;

			// These handlers are attached before InitData runs, so they are already in place
			// during the widget's first load.
			this.wdgBookUnit.BookChanged += DoBookChanged;
			this.wdgBookUnit.UnitChanged += DoBookWidgetUnitChanged;
            // A starting count of 0 hides the badge.
            SetUploadCount(m_CurtUploadCount);

			m_MyResourcesView.UnitChanged += DoScrollAreaUnitChanged;

			// The callback is assigned before InitData is called, so it is already set for that
			// call.
			wdgBookUnit.EndInitData = ()=>{
				wdgBookUnit.cboSelectBook.SelectedIndex = 0;
			};
			wdgBookUnit.InitData(MyResourcesContainer.Instance.GetBookBeanList());

            s_Instance = this;
        }
		public int GetBookIndex(){
			return this.wdgBookUnit.cboSelectBook.SelectedIndex;
		}

		public string GetChapter(){
			return m_CurtUnitId;
		}

		public string GetBook(){
			return m_CurtBookId;
		}

        /// <summary>
        /// For example, two calls with true and then one with false leave the count at 1, and the
        /// badge shows "1".
        /// </summary>
        public void SetUploadCount(bool bAdd) {
            if (bAdd) {
                m_CurtUploadCount++;
            } else {
                m_CurtUploadCount--;
            }
            SetUploadCount(m_CurtUploadCount);
        }

		private void SetUploadCount(int nCount)
        {
            // Dispatcher.Invoke runs the delegate synchronously on the UI thread, so callers on
            // worker threads can also update the badge.
            this.Dispatcher.Invoke(
            new Action(
                delegate
                {
                    if (nCount <= 0)
                    {
                        gridUploadCount.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        gridUploadCount.Visibility = Visibility.Visible;
                    }

                    this.tbUpLoadCount.Text = nCount.ToString();
                }
                ));

            
		}

		private void DoBookWidgetUnitChanged(string sUnitID){
			// Chapter list index 0 is handled apart from the others: it scrolls the view to the
			// top instead of to a unit label.
			if(wdgBookUnit.lstSelectChapter.SelectedIndex == 0){
				m_MyResourcesView.ScrollToTop();
			} else {
				m_MyResourcesView.ScrollToUnitLabel(sUnitID);
			}
			m_CurtUnitId = sUnitID;
			// The unit is stored under MyResourceType so that the last selection is kept per
			// resource type.
			UserRecordBeans.instance.SetUnitID(UserRecordBeans.MyResourceType, sUnitID);
		}

		private void DoScrollAreaUnitChanged(string sUnitID){
			// This keeps the widget's selection in step with the unit reached by scrolling.
			wdgBookUnit.SetCurUnit(sUnitID);
		}

		private void DoBookChanged(string sBookId, ref List<string> oUnitList){
            // The buttons are restored first because ReFreshGrid always puts the resource view
            // back into the grid, even if the transfer list was showing.
            ReturnMyResourceBtn();

            ReFreshGrid(sBookId, ref oUnitList);
		}

        public void UploadBookChange() {
            this.Dispatcher.Invoke(
                new Action(
                    delegate
                    {
                        // This replaces the callback set in Init, so after a reload the first book
                        // is re-selected only while the widget is collapsed.
                        wdgBookUnit.EndInitData=new EndInitDataHandler(() => {
                            if (wdgBookUnit.Visibility == Visibility.Collapsed)
                            {
                                wdgBookUnit.cboSelectBook.SelectedIndex = 0;
                            }
                        });
                        wdgBookUnit.InitData(MyResourcesContainer.Instance.GetBookBeanList());
                        wdgBookUnit.ChangeInterface();
                    }
                ));
        }
        

		private void ReFreshGrid(string sBookId, ref List<string> oUnitList){
            MyResourcesContainer.Instance.GetBookBeanList();
            wdgBookUnit.InitData(MyResourcesContainer.Instance.GetBookBeanList());
            // The caller's list is cleared and then refilled with chapter ids in book order. That
            // list becomes the widget's unit list.
            oUnitList.Clear();
            
			// The grid is cleared before the lookup. If the book id is unknown, the method returns
			// with an empty grid and the book is not recorded.
			gridResourceView.Children.Clear();
			
			m_CurtBookId = sBookId;
			if(m_MyResourcesView.m_ScrollViewer != null){
				m_MyResourcesView.m_ScrollViewer.ScrollToVerticalOffset(0);
			}
			
			MyResourcesBookBean oBook = m_DataCtr.GetBook(sBookId);
			if(oBook == null) return;
			
			List<MyResourcesChapterBean> lstChapter = oBook.chapterBeans;
			for(int i = 0; i < lstChapter.Count; i++){
				oUnitList.Add(lstChapter[i].id.ToString());
			}
            //获取配套PPT章节资源集合
            List<MyResourcesChapterBean> lstPptChapter = GetCompanionPptChapterBean(oBook);
            //当切换到一个没有配套资源的版本就不继续初始化，切换到上一个有配套资源的版本
            if (lstPptChapter.Count == 0&&MyResourcesContainer.Instance.GetBookBeanList().Count!=0) {
                // This switches to the first book in the list and stops before the view is added.
                // If the book list is empty, the method goes on with a book that has no companion
                // chapters.
                wdgBookUnit.InitGrade(MyResourcesContainer.Instance.GetBookBeanList()[0].bookId);
                return;
            }
			m_MyResourcesView.InitData(oBook, this);
			gridResourceView.Children.Add(m_MyResourcesView);

			UserRecordBeans.instance.SetBookID(UserRecordBeans.MyResourceType, sBookId);
		}

        //获取配套ppt所在的章节列表
        public List<MyResourcesChapterBean> GetCompanionPptChapterBean(MyResourcesBookBean oBook) {
            // For each unit id in BookInfoList order, every chapter whose id string matches is
            // added, so the result follows unitList order. For example, units ["3","1"] with
            // chapters 1, 2 and 3 give [chapter 3, chapter 1]. A unit id that appears twice adds
            // its chapter twice.
            List<UnitBean> list = BookInfoList.GetInstance().GetBookBean(oBook.bookId).unitList;


            List<MyResourcesChapterBean> chapterBeans = oBook.chapterBeans;
            List<MyResourcesChapterBean> chapterBeansTemp = new List<MyResourcesChapterBean>();
            //带有章节资源id集合
            List<string> listDataUnitName = new List<string>();
            //接口返回的章节Id集合
            List<string> m_lstUnitId = new List<string>();
            for(int i = 0; i < chapterBeans.Count; i++){
                m_lstUnitId.Add(chapterBeans[i].id.ToString());
			}
            //构造配套ppt章节资源id
            for(int i=0;i<list.Count;i++){
                listDataUnitName.Add(list[i].unitId);
            }
            //筛选章节资源id
            for (int a = 0; a < listDataUnitName.Count; a++) {
                for (int i = 0; i < m_lstUnitId.Count; i++) {
                    if(listDataUnitName[a].Equals(m_lstUnitId[i])){
                        chapterBeansTemp.Add(chapterBeans[i]);
                    }
                }
            }
            return chapterBeansTemp;
        }

		#region 处理传输列表
		private void btnTransportList_Click(object sender, RoutedEventArgs e){
            ClickBtnUpLoadList();
		}

        public void ClickBtnUpLoadList() {
            // The transfer view replaces the resource list. Both upload buttons and the
            // transfer-list button are hidden, and only the return button stays visible.
            gridResourceView.Children.Clear();
            gridResourceView.Children.Add(m_TransportView);
            btnTransportVisibility(false);
            btnTransportList.Visibility = Visibility.Collapsed;
            btnReturn.Visibility = Visibility.Visible;
        }

		private void Button_Click_1(object sender, RoutedEventArgs e)
		{
            // On the older OS, upload is blocked with a prompt, and the file dialog never opens.
            if (BraneTor.ApplicationInfo.IsXPLower) {
                BraneTor.PromptingUser.Instance.ShowImageLine("操作系统版本过低，无法上传资源", 3.0f);
                return;
            }

			SelectFiles();
		}

		public void SelectFiles()
        {
			// The shared list is cleared on each pick, so the duplicate-name check compares only
			// files chosen together in one dialog.
			m_DataCtr.m_UpLoadInfoList.Clear();
			
			OpenFileDialog dialog = new OpenFileDialog ();
			dialog.FilterIndex = 1;
			dialog.Filter = m_DataCtr.m_FilterType;
			
            long nDestSize = 0;
            int nResType = 0;
            
			if (dialog.ShowDialog() == true) 
			{
				string[] strSourceFile = dialog.FileNames;
				for (int i = 0; i < strSourceFile.Length; i++)
				{
					UpLoadInfo oInfo = new UpLoadInfo();

					string sSubPath = FileHelper.FileNameFromUrl(strSourceFile[i]);

					FileInfo Finfo = new FileInfo(strSourceFile[i]);
					nDestSize = Finfo.Length;
					// Each of these checks returns from the whole method. Files already added stay
					// in the list, but no window is opened.
					if(nDestSize == 0)
					{
						BraneTor.PromptingUser.Instance.ShowImageLine("单个资源大小是0，无法上传！", 3.0f);
						return;
					}
					else if((nDestSize / 1024 / 1024)> 50)
					{
						BraneTor.PromptingUser.Instance.ShowImageLine("单个资源大小限50M以内哦！", 3.0f);
						return;
					}
					else//检测重复文件名
					{
						int nCount = m_DataCtr.m_UpLoadInfoList.Count;
						for(int j = 0;j<nCount;j++)
						{
							string sSubPathTemp = FileHelper.FileNameFromUrl(m_DataCtr.m_UpLoadInfoList[j].sPath);
							if(sSubPathTemp.Equals(sSubPath))
							{
								BraneTor.PromptingUser.Instance.ShowImageLine("不可以添加两个相同名字的资源哟!", 3.0f);
								return;
							}
						}
					}

					string [] strFileEndTypeTemp = sSubPath.Split('.');
					// The extension is the text after the last dot. A name with no dot yields the
					// whole name.
					string strFileEndType = strFileEndTypeTemp [strFileEndTypeTemp.Length - 1];

					MyResourcesElementType eEleType = m_DataCtr.GetElementType(strFileEndType);
					if(eEleType == MyResourcesElementType.Microlecture)
						nResType = 1;
					else if(eEleType == MyResourcesElementType.CompanionPPT)
						nResType = 2;
					else
					{
						// An extension that is neither type ends the selection silently, with no
						// prompt.
						return;
					}
					
					oInfo.sTitle = sSubPath;
					oInfo.sPath = strSourceFile[i];
					oInfo.sUnitId = ((int)(-1)).ToString();
					// The size is stored in KB, rounded down, so 1536 bytes gives "1".
					oInfo.sSize = (nDestSize / 1024).ToString();
					oInfo.sIsOpen = ((int)(2)).ToString();
					oInfo.sResType = nResType.ToString();

					m_DataCtr.m_UpLoadInfoList.Add(oInfo);
				}

				GoogleAnalytics.Instance.LogEventBatch("PC2.1_我的资源 上传 ");
				
				OpenUploadWindow(m_DataCtr.m_UpLoadInfoList);
			}
		}

		/// <summary>
		/// ShowDialog blocks until the window closes. The window is owned by MainWindow.instance
		/// and centred on it.
		/// </summary>
		public void OpenUploadWindow(List<UpLoadInfo> oInfoList){
			TransportWindow oWindow = new TransportWindow(oInfoList);
			oWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			oWindow.Owner = MainWindow.instance;
			oWindow.ShowDialog();
		}

		#endregion

		private void btnReturn_Click(object sender, RoutedEventArgs e){
			ReturnMyResourceView();
		}

		public void ReturnMyResourceView(){
			gridResourceView.Children.Clear();

			// The same MyResourcesView instance is reused, so its loaded data and scroll state are
			// kept.
			gridResourceView.Children.Add(m_MyResourcesView);
			ReturnMyResourceBtn();
		}

        void btnTransportVisibility(bool bActive) {
            // Both buttons are collapsed first. After that, at most one of them is shown, chosen
            // by OS version. With bActive false, both stay collapsed.
            btnTransport.Visibility = Visibility.Collapsed;
            btnTransportXP.Visibility = Visibility.Collapsed;
            
            if (BraneTor.ApplicationInfo.IsXPLower) {
                if (bActive) {
                    btnTransportXP.Visibility = Visibility.Visible;
                } else {
                    btnTransportXP.Visibility = Visibility.Collapsed;
                }
            } else {
                if (bActive) {
                    btnTransport.Visibility = Visibility.Visible;
                } else {
                    btnTransport.Visibility = Visibility.Collapsed;
                }
            }
        }

        void ReturnMyResourceBtn() {
            btnTransportVisibility(true);
            btnTransportList.Visibility = Visibility.Visible;
            btnReturn.Visibility = Visibility.Collapsed;
        }

        #region IViewProvider Members

        public UIElement GetUI() {
            // The control itself is the UI it provides.
            return this;
        }

        public void SetBook( string sBookID ) {
            
        }

        public void SetUnit( string sUnitID ) {
            
        }
        #endregion
    }
}
