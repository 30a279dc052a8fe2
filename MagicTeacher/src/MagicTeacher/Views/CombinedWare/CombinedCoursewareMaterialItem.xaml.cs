/*
 * Renders one lesson material as a card and plays it when the play button is clicked. InitData
 * stores the material, computes the lock state, then draws the icon; UpdateShow depends on
 * m_IsLocked being set first. A courseware is locked when it is not free and its book is not bound
 * to the current user. While locked, a click only shows a prompt. For a courseware with an icon
 * URL, the cached file under the persistent courseware folder is preferred, and the load is
 * deferred through the Dispatcher when that file is absent. Other material types load their own
 * icon path as a relative URI.
 */
using BraneTor;
using MagicTeacher.CombinedWare;
using MagicTeacher.Src.Utils.UIHelper;
using System;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace MagicTeacher.Views.CombinedWare
{
	public partial class CombinedCoursewareMaterialItem : UserControl
	{
        /// <summary>
        /// Starts false in the constructor and is recomputed only by CheckLockedState.
        /// </summary>
        private bool m_IsLocked;
		private LessonMaterial m_LessonMaterial;
		public CombinedCoursewareMaterialItem()
		{
			InitializeComponent();
			this.m_IsLocked = false;
		}
		/// <summary>
		/// Relies on InitData having stored a material before the button can be clicked.
		/// </summary>
		private void btnPlayClick(object sender, System.Windows.RoutedEventArgs e)
		{
            if (this.m_IsLocked)
            {
                string warn = "课件解锁后才能使用哦~";
                PromptingUser.Instance.ShowImageLine(warn, 3);
                return;
            }
			this.m_LessonMaterial.Play();
		}
		private void UpdateShow()
		{
			LessonMaterialType type = this.m_LessonMaterial.type;
			string sPicPath = this.m_LessonMaterial.icon;

			if (type == LessonMaterialType.CourseWare)
			{
				// Only courseware cards touch imgLock, so other types keep the visibility declared
				// in XAML.
				this.imgLock.Visibility = this.m_IsLocked ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
				if (this.m_LessonMaterial.courseware != null
					&& !string.IsNullOrEmpty(this.m_LessonMaterial.courseware.iconUrl))
				{
					sPicPath = this.m_LessonMaterial.courseware.iconUrl;
					// The cached icon is looked up in a folder named after the courseware's
					// realID, joined with the file name FileHelper derives from the icon URL.
					string defaultIconPath = EnvironmentPath.persistentCoursewarePath + "/" + this.m_LessonMaterial.courseware.realID + "/";
					if (string.IsNullOrEmpty(sPicPath))
					{
						return;
					}

					string downloadImgName = FileHelper.FileNameFromUrl(sPicPath);
					string imgFileName = defaultIconPath + "/" + downloadImgName;
					if (FileHelper.FileExists(imgFileName))
					{
						Uri iconSource = new Uri(imgFileName, UriKind.Absolute);
						// The flag stays true when the trial decode below succeeds. In that case a
						// fresh BitmapImage from the same URI is shown. If EndInit throws, the
						// exception is swallowed and imgBackground keeps its previous source.
						bool bIsLoadError = true;
						try
						{
							BitmapImage ImageBitmap = new BitmapImage();
							ImageBitmap.BeginInit();
							ImageBitmap.UriSource = new Uri(imgFileName, UriKind.Absolute);
							ImageBitmap.EndInit();
						}
						catch (System.Exception ex)
						{
							bIsLoadError = false;
						}
						finally
						{
							if (bIsLoadError)
							{
								imgBackground.Source = new BitmapImage(iconSource);
							}
						}
					}
					else
					{
						// With no cached file, loading is queued on the Dispatcher so UpdateShow
						// returns at once. It tries the remote icon URL first and falls back to
						// the material's own icon file.
						this.Dispatcher.BeginInvoke(new Action(() =>
						{
							BitmapFrame frame = FileHelper.LoadImageFromUri(this.m_LessonMaterial.courseware.iconUrl);
							if (frame != null)
							{
								this.imgBackground.Source = frame;
							}
							else
							{
								BitmapImage pic = FileHelper.LoadImageFromFile(m_LessonMaterial.icon);
								if (pic != null)
								{
									this.imgBackground.Source = pic;
								}
							}
						}));
						return;
					}
				}
			}
			else
			{
				this.Dispatcher.BeginInvoke(new Action(() =>
				{
					BitmapImage Logo = new BitmapImage();
					Logo.BeginInit();
					Logo.UriSource = new Uri(sPicPath, UriKind.Relative);
					Logo.EndInit();
					this.imgBackground.Source = Logo;
				}));
			}
		}
		/// <summary>
		/// Sets m_IsLocked only for a courseware with a non-null bean; in every other case the
		/// previous value is kept.
		/// </summary>
		private void CheckLockedState()
		{
            if (this.m_LessonMaterial == null)
            {
                return;
            }
            if (this.m_LessonMaterial.type == LessonMaterialType.CourseWare)
            {
                CoursewareBean coursewareBean = this.m_LessonMaterial.courseware;
                if (coursewareBean == null)
                {
                    return;
                }
                // Example: isFree false with the book not bound gives locked; isFree true gives
                // unlocked whatever the binding.
                this.m_IsLocked = !coursewareBean.isFree && !UserMsgToServer.Instance.userInfo.BookIsBinded(coursewareBean.thisBookID);
            }
		}
		public void InitData(LessonMaterial oLessonMaterial)
		{
			this.m_LessonMaterial = oLessonMaterial;
			this.CheckLockedState();
			this.UpdateShow();
		}
	}
}
