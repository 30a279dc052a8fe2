/*
 * Shows one combined courseware card and runs its download, playback, edit, like, share and delete
 * actions. InitData stores the bean. UpdateItemUI then either reattaches to a download that
 * WPFDownloadVedioHelper already tracks, or asks CombinedwareDldMsgBuilder which files are still
 * missing, and afterwards fills in the text, background and material icons. The card moves between
 * three states (downloadable, downloading, downloaded) through ShowMaskImage, which records the
 * state in m_CurtState and swaps the overlay icons; the button handlers read that state to decide
 * whether to start a download, play, or refuse. Download events and other callbacks reach the UI
 * through the control's Dispatcher, while the public UpdateButtons, RefreshItemUI and Hide methods
 * adjust visibility and size from outside.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using BraneTor;
using Download;
using MagicTeacher.Views.Courseware;
using MagicTeacher.Src.Commons;
using MagicTeacher.CombinedWare;
using MagicTeacher.Src.Utils.UIHelper;
using Animation;
using MagicTeacher.MyResources;
using MagicTeacher.Views.Other.CommonWindow;
using Newtonsoft.Json;
using MagicTeacher.Src.Business.ThumbsUp;

namespace MagicTeacher.Views.CombinedWare
{
	/// <summary>
	/// CombinedWareItem.xaml 的交互逻辑
	/// </summary>
	public partial class CombinedWareItem : UserControl
	{
		/// <summary>
		/// The bean this card shows. InitData sets it, and most handlers read it without a null
		/// check, so InitData must run first.
		/// </summary>
		private CombinedWareBean m_CombinedBean = null;

		// 当前状态 1:可下载 2:下载中 3:已下载 分别对应不同的按钮显示方式
		private int m_CurtState = 1;

		/// <summary>
		/// True only while the card is in the downloading state. The hover handlers check it so
		/// that moving the mouse cannot hide the loading overlay.
		/// </summary>
		private bool m_IsDownloading = false;

		//私有变量，保存当前资源Item含有的ResourceUnit对象，用来控制资源的下载
		private ResourceDownloadInfo m_CurVedioDownloadInfo;

		//展示模式
		private CombindWareShowMode m_ShowMode;

		/// <summary>
		/// Blocks a second like request while one is pending. It is cleared on success (on the
		/// dispatcher), on failure, or when the daily limit refuses the like.
		/// </summary>
		private bool m_IsThumbsUping = false;

		public CombinedWareItem()
		{
			InitializeComponent();
			// Owned mode is the default until UpdateButtons sets another mode; btnDetails_Click
			// passes this value on to the details view.
			m_ShowMode = CombindWareShowMode.OwnedMode;
		}

		/// <summary>
		/// 判断是否正在加载
		/// </summary>
		public bool CheckCurrentStateIsLoading()
		{
			// True only in the downloading state, which only ShowMaskImage sets; edit and delete
			// use this check to refuse while files are being fetched.
			return (m_CurtState == (int)eCombinedState.IsSyncModeType) ?  true:false;
		}

		public int GetCurState()
		{
			return m_CurtState;
		}
		
		#region  按钮处理

		/// <summary>
		/// 编辑组合课件
		/// </summary>
		private void btnEdit_Click(object sender, RoutedEventArgs e)
		{
			if(CheckCurrentStateIsLoading())
			{
				BraneTor.PromptingUser.Instance.ShowImageLine("正在下载课件，请稍后再试！", 3);
				return;
			}
		    var unitId = m_CombinedBean.unitId;
            var title = m_CombinedBean.title;
            var teacher = m_CombinedBean.teacher;
            var backGroundPicId = m_CombinedBean.backGroundPicId;
            var description = m_CombinedBean.description;
            var openFlag = m_CombinedBean.openFlag;

            // The combination panel receives a separate bean built from the same fields, filled by
            // Copy and then by adding each element in order, rather than m_CombinedBean itself.
            var copyBean = new CombinedWareBean(unitId, title, teacher, backGroundPicId, description, openFlag);
            copyBean.Copy(m_CombinedBean, true, true);
            for (int i = 0; i < m_CombinedBean.elements.Count; i++)
            {
                copyBean.AddElement(m_CombinedBean.elements[i]);
            }
            CoursewareCombination.GetInstance("").UpdateCombinationPanel(true, false, copyBean);
		}

		#region 详情

		/// <summary>
		/// 显示组合课件详情窗体
		/// </summary>
        private void btnDetails_Click(object sender, RoutedEventArgs e)
        {
            // stpLoad is made visible only in the downloading state set by ShowMaskImage, so this
            // check matches CheckCurrentStateIsLoading.
            if (stpLoad.Visibility == System.Windows.Visibility.Visible)
            {
                BraneTor.PromptingUser.Instance.ShowImageLine("资源下载中，请稍等~", 3);
                return;
            }
            if (null != m_CombinedBean)
			{
				CoursewareCombination.GetInstance("").ShowCombinedwareDetailsView(m_CombinedBean, m_CombinedBean.bookId, m_ShowMode);
			}
		}

		#endregion

		#region 点赞
		
		private void btnThumbsup_Click(object sender, RoutedEventArgs e)
		{
			if (m_IsThumbsUping)
			{
				return;
			}
            // The flag is set before the limit check so that a quick second click is ignored while
            // the request is in flight.
            m_IsThumbsUping = true;
			
            //如果检测可以点赞
            if (ThumbsUpManager.Instance.IsAddable("CombinedWare", m_CombinedBean.id))
            {
                CombinedWareLikeToServer oLikeToServer = new CombinedWareLikeToServer();
                oLikeToServer.OnSuccess += DoOnThumbupSuccess;
                oLikeToServer.OnFailed += DoOnThumbupFailed;

                // The outcome arrives through OnSuccess or OnFailed, and each handler clears
                // m_IsThumbsUping.
                oLikeToServer.ThumbUpCombinedWareToServer(m_CombinedBean);
            }
            else
            {
                BraneTor.PromptingUser.Instance.ShowImageLine("今日点赞数已达上限，明天继续吧！", 3);
                m_IsThumbsUping = false;
            }

            // This is logged whether or not the like was actually sent.
            GoogleAnalytics.Instance.LogEventBatch("PC2.1_智汇备课 点赞组合课件 " + m_CombinedBean.bookId + " " + m_CombinedBean.title);
		}

        private void DoOnThumbupSuccess(CombinedWareBean oBean)
        {
            PromptingUser.Instance.ShowImageLine("点赞成功", 3);

            // Updating the label, recording the like with ThumbsUpManager (which IsAddable
            // consults next time) and releasing the guard all run on the control's dispatcher.
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                DoUpdateLikeNum();
                ThumbsUpManager.Instance.AddThumbsUp("CombinedWare", m_CombinedBean.id);
                m_IsThumbsUping = false;
            }), null);
        }

        private void DoOnThumbupFailed(CombinedWareBean oBean)
        {
            m_IsThumbsUping = false;
        }

        private void DoUpdateLikeNum()
        {
            // Shows whatever likeNum the bean currently holds; this method does not change it. A
            // count of 0 or less leaves the label empty and collapsed, so 0 shows nothing and 7
            // shows "7".
            int nNum = m_CombinedBean.likeNum;
            string sValue = (nNum > 0) ? nNum.ToString() : "";
            lblThumbsup.Content = sValue;
            lblThumbsup.Visibility = (nNum > 0) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        }

		#endregion

		#region 分享

		/// <summary>
		/// 分享组合课件
		/// </summary>
		private void btnShare_Click(object sender, RoutedEventArgs e)
		{
            QRCodeWindow wn = new QRCodeWindow();
            // The QR window takes the main window's size and is shown modally, centered over this
            // card's window.
            wn.Height = MainWindow.instance.Height;
            wn.Width = MainWindow.instance.Width;

            // The share-page format string is filled with the user's appUserID and the bean id, in
            // that order, and the result is encoded as a 300 by 300 QR image.
            string sContent = string.Format(ChangeToServerUrl.GetUrlForCombinedWareSharePage(), ClientToServer.Instance.GetUserInfo().appUserID, m_CombinedBean.id);
            wn.imgQRCode.Source = QRCodeManager.Instance.CreateQRCode(sContent, 300, 300);

            wn.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            wn.Owner = Window.GetWindow(this);
            wn.ShowDialog();
        }

		#endregion

		#region 删除

		/// <summary>
		/// 删除组合课件
		/// </summary>
		private void btnDelete_Click(object sender, RoutedEventArgs e)
		{
			if(CheckCurrentStateIsLoading())
			{
				BraneTor.PromptingUser.Instance.ShowImageLine("正在下载课件，请稍后再试！", 3);
				return;
			}
			if (m_CombinedBean != null)
			{
				// Beans whose openFlag is IsOpen or InCancel are refused here; UpdateButtons
				// likewise shows btnDelete only for IsPrivate or InExamine beans in owned mode.
				if (m_CombinedBean.openFlag == CombinedWareBean.IsOpen || m_CombinedBean.openFlag == CombinedWareBean.InCancel)
				{
					BraneTor.PromptingUser.Instance.ShowImageLine("仅非公开资源可删除哦~", 3);
					return;
				}
			}

			DeleteCombinedCoursewareHintWindow oDelWin = new DeleteCombinedCoursewareHintWindow();
			oDelWin.InitData(m_CombinedBean);
			// The dialog is modal, so the analytics event below is logged only after it closes,
			// whatever the user chose.
			oDelWin.ShowDialog();

			GoogleAnalytics.Instance.LogEventBatch("PC2.1_智汇备课  删除组合课件 " + m_CombinedBean.bookId + " " + m_CombinedBean.title);
		}

		#endregion

		#endregion

		#region 下载课件的按钮
		/// <summary>
		/// 下载课件或者进行课件播放的按钮
		/// </summary>
		private void ShowDiyCoursewareBtn_Click(object sender, RoutedEventArgs e)
		{
			// In the downloadable state a click starts a download with SetDownloadingState as the
			// callback; in the downloaded state it plays full screen; in the downloading state it
			// does nothing except the analytics log below.
			switch (m_CurtState)
			{
				case (int)eCombinedState.IsCacheModeType://描述：当前是可下载文件， 显示蒙版和下载图标
					WPFDownloadVedioHelper.Instance.DownloadCombinedware(m_CombinedBean, SetDownloadingState);
					break;

				case (int)eCombinedState.IsDldAllModeType://描述：当前是已下载资源，显示蒙版和播放图标
					CombinedwarePlayer.Instance.ShowFullScreen(m_CombinedBean);
					break;
			}
			GoogleAnalytics.Instance.LogEventBatch("PC2.1_智汇备课  播放组合课件 " + m_CombinedBean.bookId + " " + m_CombinedBean.title);
		}


		/// <summary>
		/// 设置下载状态
		/// </summary>
		/// <param name="oVedioDownloadInfo"></param>
		private void SetDownloadingState(ResourceDownloadInfo oVedioDownloadInfo)
		{
			// The info is kept so the progress handler can read curDownloadingText from the same
			// controller.
			m_CurVedioDownloadInfo = oVedioDownloadInfo;
			// Any handler pair already attached to this controller is removed first. UpdateItemUI also calls
			// this when it finds a download already running for this id.
			oVedioDownloadInfo.combinedwareDownloadCtr.OnDownloadAllEnd -= new Download.DownloadEnd(combinedwareDownloadCtr_OnDownloadAllEnd);
			oVedioDownloadInfo.combinedwareDownloadCtr.OnDownloadProgressChanged -= new Download.HttpConnect.DownloadProgressChanged(combinedwareDownloadCtr_OnDownloadProgressChanged);
			oVedioDownloadInfo.combinedwareDownloadCtr.OnDownloadAllEnd += new Download.DownloadEnd(combinedwareDownloadCtr_OnDownloadAllEnd);
			oVedioDownloadInfo.combinedwareDownloadCtr.OnDownloadProgressChanged += new Download.HttpConnect.DownloadProgressChanged(combinedwareDownloadCtr_OnDownloadProgressChanged);
			// Switches straight to the downloading state without going through the dispatcher.
			ShowMaskImage((int)eCombinedState.IsSyncModeType);
		}
		/// <summary>
		/// 下载进度发生变化
		/// </summary>
		/// <param name="dProgress"></param>
		private void combinedwareDownloadCtr_OnDownloadProgressChanged(float dProgress)
		{
			// Progress is applied through the dispatcher. dProgress is multiplied by 100 and
			// formatted with no decimals, so 0.456 becomes "(46%)" after the controller's current
			// text.
			this.Dispatcher.BeginInvoke((Action)delegate()
			{
				tbLoad.Text = m_CurVedioDownloadInfo.combinedwareDownloadCtr.curDownloadingText + "(" + (dProgress * 100).ToString("f0") + "%)";
			}, null);
		}
		/// <summary>
		/// 文件全部下载成功OR下载失败
		/// </summary>
		/// <param name="sMsg"></param>
		private void combinedwareDownloadCtr_OnDownloadAllEnd(string sMsg)
		{
			// The entry is looked up again by id rather than taken from m_CurVedioDownloadInfo.
			ResourceDownloadInfo downloadInfo = WPFDownloadVedioHelper.Instance.FindCombinedWare(m_CombinedBean.id);
			if (null != downloadInfo)
			{
				// Each outcome resets the card. NotFound and Error go back to downloadable, and
				// Stopped sets the entry to Ready and also goes back to downloadable. Success or
				// All marks the entry Finished, writes the resource stamps and switches to
				// downloaded.
				if (sMsg.Equals(DownloadEndMsg.NotFound))
				{
					WPFDownloadVedioHelper.Instance.MakeListOneNull(downloadInfo);
					Action oAction = () =>
					{
						ShowMaskImageAnsy((int)eCombinedState.IsCacheModeType);
						PromptComWin1 oWin = new PromptComWin1("本地资源下载链接失效，\r\n请先在智汇备课中取消资源，然后删除。");
						oWin.Owner = Window.GetWindow(this);
						oWin.ShowDialog();
					};

					// Invoke, not BeginInvoke, so this handler waits until the modal prompt is
					// closed.
					this.Dispatcher.Invoke(oAction);
				}
				else if (sMsg.Equals(DownloadEndMsg.Error))
				{
					WPFDownloadVedioHelper.Instance.MakeListOneNull(downloadInfo);
					ShowMaskImageAnsy((int)eCombinedState.IsCacheModeType);
					//提示下载失败
					BraneTor.PromptingUser.Instance.ShowImageLine(m_CombinedBean.title + "下载失败！", 3);
				}
				else if (sMsg.Equals(DownloadEndMsg.Stopped))
				{
					downloadInfo.state = DownloadState.Ready;
					ShowMaskImageAnsy((int)eCombinedState.IsCacheModeType);
					BraneTor.PromptingUser.Instance.ShowImageLine(m_CombinedBean.title + "已停止下载！", 3);
				}
				else if (sMsg.Equals(DownloadEndMsg.Success) || sMsg.Equals(DownloadEndMsg.All))
				{
					downloadInfo.state = DownloadState.Finished;
					DoMarkMyResTime(downloadInfo);
					ShowMaskImageAnsy((int)eCombinedState.IsDldAllModeType);
				}
				// Every outcome, including an unrecognized message, ends with the entry cleared
				// from the helper's list.
				WPFDownloadVedioHelper.Instance.MakeListOneNull(downloadInfo);
			}
			// This runs even when no entry was found for the id. If the overlay is still showing
			// after a success, the card is switched to the downloaded state again.
			if (sMsg.Equals(DownloadEndMsg.Success) || sMsg.Equals(DownloadEndMsg.All))
			{
				if (imgMask.Visibility == System.Windows.Visibility.Visible)
				{
					ShowMaskImageAnsy((int)eCombinedState.IsDldAllModeType);
				}
			}
		}

        /// <summary>
        /// 保存组合课件中所包含的我的资源的下载更新时间，以判断是否更改
        /// </summary>
        private void DoMarkMyResTime(ResourceDownloadInfo oInfo)
        {
            // For each element of type UserResource that has an m_MyResource, writes its
            // userResUpdateTime into the file named by GetResourceStampFile, so a later comparison
            // can tell whether that resource changed after this download.
            if (oInfo != null && oInfo.GetCombinedWareBean() != null)
            { 
                CombinedWareBean oBean = oInfo.GetCombinedWareBean();
                if (oBean.HaveUserResource())
                {
                    for (int i = 0; i < oBean.elements.Count; i++)
                    {
                        if (oBean.elements[i].type == LessonMaterialType.UserResource && oBean.elements[i].m_MyResource != null)
                        {
                            MyResourcesBean res = oBean.elements[i].m_MyResource;
                            string sStampFile = MyResourcesContainer.GetResourceStampFile(res);
                            FileHelper.WriteText(sStampFile, res.userResUpdateTime);
                        }
                    }
                }
            }
        }

		#endregion

		#region 页面显示
		/// <summary>
		/// 显示素材简介
		/// </summary>
		private void DoShowIntroduction()
		{
			// Nothing happens while tbIntroduction is hidden, and an empty or null description
			// clears the text.
			if (tbIntroduction.Visibility == System.Windows.Visibility.Visible)
			{
				string sIntroduction = m_CombinedBean.description;
                if (string.IsNullOrEmpty(sIntroduction))
                {
                    tbIntroduction.Text = "";
                    return;
                }

				double dTextWidth = VisualHelper.MeasureTextWidth(sIntroduction, 12, "Microsoft YaHei");
				// Text wider than twice the box width is cut by character ratio to about 1.9
				// widths. For example, a 200-wide box with a 100-character text measuring 600
				// gives n = 100 * 200 * 1.9 / 600 = 63.3, rounded to 63 characters plus "...".
				if (dTextWidth > tbIntroduction.Width * 2)
				{
					int n = Convert.ToInt32((sIntroduction.Length * tbIntroduction.Width * 1.9d / dTextWidth));
					sIntroduction = sIntroduction.Substring(0, n) + "...";
				}
				tbIntroduction.Text = sIntroduction;
			}

		}

		private void DoShowBtmSection()
		{
			tbSection.Text = m_CombinedBean.sectionTitle;
			tbKnowledge.Text = m_CombinedBean.knowledge;
		}

		/// <summary>
		/// Each panel line is collapsed when its flag is off, and its text is set only when it is
		/// shown.
		/// </summary>
		private void DoShowPanelSection()
		{
			//小节名称
			tbPanelSection.Visibility = m_CombinedBean.isShowSubsection ? Visibility.Visible : System.Windows.Visibility.Collapsed;
			if(m_CombinedBean.isShowSubsection)
			{
				tbPanelSection.Text = m_CombinedBean.sectionTitle;
			}
			//知识点
			tbPanelKnowledge.Visibility = m_CombinedBean.isShowKnowledge ? Visibility.Visible : System.Windows.Visibility.Collapsed;
			if(m_CombinedBean.isShowKnowledge)
			{
				tbPanelKnowledge.Text = m_CombinedBean.knowledge;
			}
		}

		/// <summary>
		/// 设置完数据后，更新UI
		/// </summary>
		private void UpdateShowData()
		{
			//标题
			var sTitle = m_CombinedBean.title;
			tbTitle.Text = sTitle;

            //上层显示
            DoShowPanelSection();
            DoShowIntroduction();

            //最下方显示数据
            DoShowBtmSection();
			//点赞
			DoUpdateLikeNum();

			//背景图
            var nBackGroundPicID = m_CombinedBean.backGroundPicId;
            // A backGroundPicId of 1 selects the first picture; any other value, including 0,
            // selects the second.
            var sPic1 = @"/Resource/Images/CombinedWare/CW_BackGroundPic_1.png";
            var sPic2 = @"/Resource/Images/CombinedWare/CW_BackGroundPic_2.png";
            var sPic = nBackGroundPicID == 1 ? sPic1 : sPic2;

			BitmapImage imgPic = new BitmapImage();
			imgPic.BeginInit();
			imgPic.UriSource = new Uri(sPic, UriKind.Relative);
			imgPic.EndInit();
			ImageBg.Source = imgPic;
			//时间
			var sTime = TextHelper.Time2Date(m_CombinedBean.createTime);
			tbTime.Text = sTime;

			//素材类型
			List<LessonMaterial> arrMaterials = m_CombinedBean.elements;
			// One 17 by 17 image per element is added before its source is known, so the icons
			// keep element order even though most of them load later through the dispatcher.
			stpMaterials.Children.Clear();
			int nLen = arrMaterials.Count;
			for (int i = 0; i < nLen; i++)
			{
				Image imgMaterial = new Image() {Width = 17, Height = 17, Margin = new Thickness(0,0,5,0) };
				stpMaterials.Children.Add(imgMaterial);

				var oMaterial = arrMaterials[i];
				var typeMaterial = oMaterial.type;
				var sIcon = oMaterial.icon;

                if (typeMaterial == LessonMaterialType.CourseWare)
                {
                    // A courseware element with no courseware object, or with an empty iconUrl,
                    // keeps a blank image.
                    if (oMaterial.courseware != null && !string.IsNullOrEmpty(oMaterial.courseware.iconUrl))
                    {
                        //综合课件
						sIcon = oMaterial.icon;
						// iconUrl was checked as non-empty above, so the cache file name here
						// always comes from iconUrl.
						if (!string.IsNullOrEmpty(oMaterial.courseware.iconUrl)) { sIcon = oMaterial.courseware.iconUrl; }
						
                        // The cached icon is looked for under the persistent courseware folder
                        // named by realID.
                        string sIconPath = EnvironmentPath.persistentCoursewarePath + "/" + oMaterial.courseware.realID + "/";
                        string sIconName = FileHelper.FileNameFromUrl(sIcon);
                        //判断本地缓存
                        string sLocalFile = sIconPath + "/" + sIconName;
                        if (FileHelper.FileExists(sLocalFile))
                        {
                            var imgUri = new Uri(sLocalFile, UriKind.Absolute);
                            bool bLoaded = true;
                            // The file is first decoded into a throwaway BitmapImage; if that
                            // throws, the image stays blank.
                            try
                            {
                                BitmapImage bitmap = new BitmapImage();
                                bitmap.BeginInit();
                                bitmap.UriSource = new Uri(sLocalFile, UriKind.Absolute);
                                bitmap.EndInit();
                            }
                            catch { bLoaded = false; }
                            if (bLoaded)
                            {
                                imgMaterial.Source = new BitmapImage(imgUri);
                            }

                        }
                        else //异步下载
                        {
                            // With no cached file, loading from iconUrl is deferred to the
                            // dispatcher, falling back to the element's icon file when that load
                            // returns null.
                            this.Dispatcher.BeginInvoke((Action)(() =>
                                {
                                    BitmapFrame oBitFrame = FileHelper.LoadImageFromUri(oMaterial.courseware.iconUrl);
                                    if (oBitFrame != null)
                                    {
                                        imgMaterial.Source = oBitFrame;
                                    }
                                    else
                                    {
                                        BitmapImage oBitImg = FileHelper.LoadImageFromFile(oMaterial.icon);
                                        if (oBitImg != null)
                                        {
                                            imgMaterial.Source = oBitImg;
                                        }
                                    }
                                }));
                        }
						
                    }
                    
                }
                else
                {
                    // Other element types load their icon from the icon file, also deferred to the
                    // dispatcher.
                    this.Dispatcher.BeginInvoke((Action)(() =>
                        {
                            BitmapImage oBitImg = FileHelper.LoadImageFromFile(oMaterial.icon);
                            if (oBitImg != null)
                            {
                                imgMaterial.Source = oBitImg;
                            }
                        }));
                }
			}
		}

		#endregion

		#region 上传服务器


		/// <summary>
		/// 上传服务器成功
		/// </summary>
		private void OToServer_OnSuccess(List<CombinedWareBean> oWareBeans)
		{

			// On success the upload hint is hidden, PrepareData is called and this bean is removed
			// from the cache data, all on the dispatcher.
			this.Dispatcher.BeginInvoke((Action)(() =>
			{
				imgHintUpLoading.Visibility = Visibility.Hidden;
				tbHintUpLoadingText.Visibility = Visibility.Hidden;
				CombinedWareToServer.GetInstance().PrepareData();
				CombinedWareDataCntr.instance.cacheData.Delete(m_CombinedBean);
			}), null);
		}

		/// <summary>
		/// 上传服务器失败
		/// </summary>
		private void OToServer_OnFailed(List<CombinedWareBean> oWareBeans)
		{
			this.Dispatcher.BeginInvoke((Action)(() =>
			{
				// On failure the cache data is reloaded from its source instead.
				CombinedWareDataCntr.instance.cacheData.LoadData();
			}), null);
		}

		#endregion
		

		#region 公共方法

		/// <summary>
		/// 通过bean初始化数据
		/// </summary>
		public void InitData(CombinedWareBean oCombinedWareBean)
		{
			// This must run before the other members, which read m_CombinedBean.
			m_CombinedBean = oCombinedWareBean;
			UpdateItemUI();
		}

		/// <summary>
		/// 判断是否是当前bean对应的UI
		/// </summary>
		public bool IsSameCombinedBean(string sId)
		{
			// Compares against the bean's id, so it throws if InitData has not run.
			return (sId == m_CombinedBean.id);
		}

		/// <summary>
		/// 更新状态
		/// </summary>
		public void UpdateItemUI()
		{
			// A download already tracked for this id is reattached, so a newly created card for
			// the same bean resumes showing progress.
			ResourceDownloadInfo downloadInfo = WPFDownloadVedioHelper.Instance.FindCombinedWare(m_CombinedBean.id);
			if (null != downloadInfo)
			{
				SetDownloadingState(downloadInfo);
			}
			else
			{
				// Otherwise a new builder works out which files are still missing. Its result
				// arrives in oCombinedwareMsgBuilder_OnMsgBuilderOver, which picks the
				// downloadable or downloaded state.
				var combinedwareDldMsg = new CombinedwareDldMsgBuilder();
				combinedwareDldMsg.OnMsgBuilderOver += new DownloadMessageBuilder.MsgBuilderOver(oCombinedwareMsgBuilder_OnMsgBuilderOver);
				combinedwareDldMsg.CreateMsg(m_CombinedBean);
			}
			// Text, icons and the like count are refreshed in both cases.
			UpdateShowData();
		}

		/// <summary>
		/// 刷新UI状态
		/// </summary>
		public void RefreshItemUI(int nWidth)
		{
			gCombinedInfo.Visibility = System.Windows.Visibility.Collapsed;
			this.Width = nWidth;
			// The height keeps a 1.779 width-to-height ratio and is rounded, so a width of 320
			// gives 179.88, which becomes 180.
			int nHeight = Convert.ToInt32(nWidth / 1.779);
			this.Height = nHeight;
			DoChangeUISize(nWidth, nHeight);
		}

        public void HideBorderLines()
        {
            // Walks backward so that RemoveAt does not shift children not yet checked; only direct
            // Border children of gBaseGrid are removed.
            for (int i = gBaseGrid.Children.Count - 1; i >= 0; i--)
            {
                if (gBaseGrid.Children[i] is Border)
                {
                    gBaseGrid.Children.RemoveAt(i);
                }
            }
            imgSideLines.Visibility = Visibility.Hidden;
        }

		#endregion


		#region 其他

        /// <summary>
        /// The nested grids and every full-card overlay get the same size, so the masks and the
        /// click button cover the whole card. Vertical offsets scale with the height while font
        /// sizes stay fixed: at a height of 180 the title starts at 45, the details at 81 and the
        /// material icons at 21.6.
        /// </summary>
        private void DoChangeUISize(int nWidth, int nHeight)
        {
            //保证最外层容器大小不变
            gContentGrid.Width = nWidth;
            gContentGrid.Height = nHeight;

			gBaseGrid.Width = nWidth;
			gBaseGrid.Height = nHeight;

			gMainGrid.Width = nWidth;
			gMainGrid.Height = nHeight;
            gMainGrid.RowDefinitions[0].Height = new GridLength(nHeight);

			ImageBg.Width = nWidth;
			ImageBg.Height = nHeight;

			imgMask.Width = nWidth;
			imgMask.Height = nHeight;

			btnShowDiyCourseware.Width = nWidth;
			btnShowDiyCourseware.Height = nHeight;

			imgPlayMask.Width = nWidth;
			imgPlayMask.Height = nHeight;

			gLoadBackground.Width = nWidth;
			gLoadBackground.Height = nHeight;

            //标题
            tbTitle.Margin = new System.Windows.Thickness(0, nHeight * 0.25, 0, 0);
            tbTitle.FontSize = 28;
            //顶部显示
            tbPanelSection.FontSize = 20;
            tbPanelSection.Width = nWidth;
            tbPanelSection.Height = 32;
            tbPanelKnowledge.FontSize = 16;
            tbPanelKnowledge.Width = nWidth;
            tbPanelKnowledge.Height = 30;

            //描述信息
            spDetails.Margin = new System.Windows.Thickness(0, nHeight * 0.45, 0, 0);

            //素材类型
            stpMaterials.Margin = new System.Windows.Thickness(0, nHeight * 0.12, 0, 0);
        }

		public void UpdateButtons(CombindWareShowMode nMode)
		{
			m_ShowMode = nMode;

			// Like and share are shown for open beans, or for any bean in shared mode.
			bool bSharedMode = nMode == CombindWareShowMode.SharedMode;

			//点赞 公开的可见，否则都不可见
            btnThumbsup.Visibility = m_CombinedBean.isOpen || bSharedMode ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
			// This visibility is set without looking at likeNum, so after this call the label can
			// be visible with empty content when the count is 0.
			lblThumbsup.Visibility = m_CombinedBean.isOpen || bSharedMode ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
			//分享 公开的可见，否则都不可见
            btnShare.Visibility = m_CombinedBean.isOpen || bSharedMode ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

			//我的组合课件可见
			bool bOwnedMode = nMode == CombindWareShowMode.OwnedMode;
            //非公开的标记可删除
            btnDelete.Visibility = (bOwnedMode && (m_CombinedBean.openFlag == CombinedWareBean.IsPrivate || m_CombinedBean.openFlag == CombinedWareBean.InExamine)) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
			// Edit, like delete above, appears only in owned mode.
			btnEdit.Visibility = bOwnedMode ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
			//精华
            btnPerfect.Visibility = m_CombinedBean.isDigest ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            gPerfert.Visibility = m_CombinedBean.isDigest ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
			//标记
            imgSideLines.Visibility = m_CombinedBean.isDigest ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed; 
            // State badges are shown in owned mode; in shared mode only for InCancel beans; in any
            // other mode never.
            bool bShowFlag = bOwnedMode;
            if (bSharedMode && m_CombinedBean != null)
            {
				if(m_CombinedBean.openFlag == CombinedWareBean.InCancel)
				{
						bShowFlag = true;
				}
				else
				{
						bShowFlag = false;
				}	
            }

			// btnState2 is always collapsed, so a private bean shows no badge; in shared mode only
			// btnState4 can appear.
			btnState1.Visibility = (bShowFlag && m_CombinedBean.openFlag == CombinedWareBean.IsOpen) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;//公开
			btnState2.Visibility = System.Windows.Visibility.Collapsed;//非公开
			btnState3.Visibility = (bShowFlag && m_CombinedBean.openFlag == CombinedWareBean.InExamine) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;//审核
			btnState4.Visibility = (bShowFlag && m_CombinedBean.openFlag == CombinedWareBean.InCancel) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;//已撤回
		}


		public void HideFlags()
		{
			// Hides the digest badge and the four state badges, leaving gPerfert and imgSideLines
			// as they are.
			btnPerfect.Visibility = System.Windows.Visibility.Collapsed;
			btnState1.Visibility = System.Windows.Visibility.Collapsed;
			btnState2.Visibility = System.Windows.Visibility.Collapsed;
			btnState3.Visibility = System.Windows.Visibility.Collapsed;
			btnState4.Visibility = System.Windows.Visibility.Collapsed;
		}

		public void HidePanelSection()
		{
			tbPanelSection.Visibility = System.Windows.Visibility.Collapsed;
            tbPanelKnowledge.Visibility = System.Windows.Visibility.Collapsed;
		}

		#endregion

		#region 下载排错信息

		/// <summary>
		/// 下载排错信息
		/// </summary>
		/// <param name="arrUrl">需下载的集体地址</param>
		private void oCombinedwareMsgBuilder_OnMsgBuilderOver(List<DownloadInfo> arrUrl)
		{
			// An empty list means every file is already present locally, so the card shows as
			// downloaded; otherwise it shows as downloadable.
			LogHelper.Log("组合课件初始化：" + arrUrl.Count);
			if (arrUrl.Count == 0)
			{
				ShowMaskImageAnsy((int)eCombinedState.IsDldAllModeType);
			}
			else
			{
				ShowMaskImageAnsy((int)eCombinedState.IsCacheModeType);
			}
			LogHelper.Log("组合课件初--------始化：" + m_CurtState);
		}


		#endregion

		#region 下载展示
		/// <summary>
		/// 下载展示
		/// </summary>
		/// <param name="nIndex"></param>
		private void ShowMaskImageAnsy(int nIndex)
		{
			// Defers the state change to the dispatcher, so m_CurtState changes only when this
			// runs, not when the method is called.
			this.Dispatcher.BeginInvoke((Action)(() =>
				{
					ShowMaskImage(nIndex);
				}), null);
		}

		/// <summary>
		/// 下载展示
		/// </summary>
		/// <param name="nIndex"></param>
		private void ShowMaskImage(int nIndex)
		{
			// The state is recorded even for a value that no case handles; the default branch
			// leaves the visuals unchanged.
			m_CurtState = nIndex;
			switch (nIndex)
			{
				default:
					break;
				//未下载状态
				case (int)eCombinedState.IsCacheModeType:
					{
						m_IsDownloading = false;
						ShowMask(false);

						imgPlay.Visibility = System.Windows.Visibility.Collapsed;
						imgCache.Visibility = System.Windows.Visibility.Visible;
						stpLoad.Visibility = System.Windows.Visibility.Collapsed;
						break;
					}
				//下载中状态
				case (int)eCombinedState.IsSyncModeType:
					{
						m_IsDownloading = true;
						// Starts rotating imgLoad as the busy indicator beside the progress text.
						ImgRotateAni.BeginRotation(imgLoad); //让下载旁的图片转动
						ShowMask(true);

						imgPlay.Visibility = System.Windows.Visibility.Collapsed;
						imgCache.Visibility = System.Windows.Visibility.Collapsed;
						stpLoad.Visibility = System.Windows.Visibility.Visible;
						break;
					}
				//下载完成状态
				case (int)eCombinedState.IsDldAllModeType:
					{
						m_IsDownloading = false;
						ShowMask(false);

						imgPlay.Visibility = System.Windows.Visibility.Visible;
						imgCache.Visibility = System.Windows.Visibility.Collapsed;
						stpLoad.Visibility = System.Windows.Visibility.Collapsed;
						break;
					}
			}
		}

		private void ShowMask(bool bShow)
		{
			if (bShow)
			{
				// The three overlays always change together.
				imgMask.Visibility = System.Windows.Visibility.Visible;
				imgPlayMask.Visibility = System.Windows.Visibility.Visible;
				gImageMask.Visibility = System.Windows.Visibility.Visible;
			}
			else
			{
				imgMask.Visibility = System.Windows.Visibility.Collapsed;
				imgPlayMask.Visibility = System.Windows.Visibility.Collapsed;
				gImageMask.Visibility = System.Windows.Visibility.Collapsed;
			}
		}

		private void ShowDiyCoursewareBtn_MouseEnter(object sender, MouseEventArgs e)
		{
			// While downloading, the mask must stay up, so hovering toggles it only in the other
			// states.
			if (!m_IsDownloading)
			{
				ShowMask(true);
			}
		}

		private void ShowDiyCoursewareBtn_MouseLeave(object sender, MouseEventArgs e)
		{
			if (!m_IsDownloading)
			{
				ShowMask(false);
			}
		}
		#endregion
	}
}
