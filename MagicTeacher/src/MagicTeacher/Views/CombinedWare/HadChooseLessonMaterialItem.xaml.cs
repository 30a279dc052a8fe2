/*
 * Shows one already-chosen material as a row in the combination list, with move-up, move-down and
 * delete buttons. BindData sets the visibility of the move buttons, the title, the tooltip and the
 * icon. For a courseware with an icon URL, it prefers the cached file in the courseware's realID
 * folder; otherwise the load is deferred to the Dispatcher from the URL, then from the material's
 * own icon. The buttons forward the bound material to the CoursewareCombination singleton. When
 * the title block is resized, a title too wide for it is shortened with a middle ellipsis.
 */
using MagicTeacher.Src.Utils.UIHelper;
using MagicTeacher.CombinedWare;
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows;
using System.Threading;

namespace MagicTeacher.Views.CombinedWare
{
    public partial class HadChooseLessonMaterialItem : UserControl
	{
		private LessonMaterial m_Material;
		public HadChooseLessonMaterialItem()
		{
			InitializeComponent();
		}
		/// <summary>
		/// The caller decides which move buttons appear, so the first row can hide "up" and the
		/// last row can hide "down".
		/// </summary>
		public void BindData(LessonMaterial oMaterial, bool bShowUpMoveBtn, bool bShowDownMoveBtn )
		{
			this.m_Material = oMaterial;
			this.btnUpMove.Visibility = (bShowUpMoveBtn ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden);
			this.btnDownMove.Visibility = (bShowDownMoveBtn ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden);
			string text = oMaterial.title;
			if (string.IsNullOrEmpty(text))
			{
				// Both the text and the tooltip fall back to this placeholder when the title is
				// empty.
				text = "获取名称失败(未知资源)";
			}
			this.tbLessonMatericalName.Text = text;
			this.btnShowTip.ToolTip = text;
            LessonMaterialType type = oMaterial.type; ;
            string sPicPath = oMaterial.icon;
            if (type == LessonMaterialType.CourseWare)
            {
				if (oMaterial.courseware != null
					&& !string.IsNullOrEmpty(oMaterial.courseware.iconUrl))
                {
                    sPicPath = oMaterial.courseware.iconUrl;
                    string defaultIconPath = BraneTor.EnvironmentPath.persistentCoursewarePath + "/" + oMaterial.courseware.realID + "/";
                    if (string.IsNullOrEmpty(sPicPath))
                    {
                        return;
                    }

                    string downloadImgName = FileHelper.FileNameFromUrl(sPicPath);
                    string imgFileName = defaultIconPath + "/" + downloadImgName;
                    if (FileHelper.FileExists(imgFileName))
                    {
                        Uri iconSource = new Uri(imgFileName, UriKind.Absolute);

                        // On a successful trial decode, imageHead gets a new BitmapImage from the
                        // same file. A decode exception is swallowed and leaves imageHead
                        // unchanged.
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
                                imageHead.Source = new BitmapImage(iconSource);
                            }
                        }

                    }
                    else
                    {
                        // Queued so BindData does not wait for the download; the remote URL is
                        // tried before the material's own icon file.
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            BitmapFrame frame = FileHelper.LoadImageFromUri(oMaterial.courseware.iconUrl);
                            if (frame != null)
                            {
                                this.imageHead.Source = frame;
                            }
                            else
                            {
                                BitmapImage pic = FileHelper.LoadImageFromFile(oMaterial.icon);
                                if (pic != null)
                                {
                                    this.imageHead.Source = pic;
                                }
                            }
                        }));
                    }

					// The 26×26 size is applied at once, even when the image itself arrives later
					// from the queued load.
					this.imageHead.Width = 26;
					this.imageHead.Height = 26;

                    return;
                }  
            }
            else
            {
                // Non-courseware materials resolve their icon path relative to the application.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    BitmapImage Logo = new BitmapImage();
                    Logo.BeginInit();
                    Logo.UriSource = new Uri(sPicPath, UriKind.Relative);
                    Logo.EndInit();
                    this.imageHead.Source = Logo;
                }));  
            }
        }
		private void btnUpMove_Click(object sender, RoutedEventArgs e)
		{
			CoursewareCombination.GetInstance("", null).MoveLessonMaterialList(this.m_Material, true);
		}
		private void btnDownMove_Click(object sender, RoutedEventArgs e)
		{
			CoursewareCombination.GetInstance("", null).MoveLessonMaterialList(this.m_Material, false);
		}
		private void btnDelete_Click(object sender, RoutedEventArgs e)
		{
			// Passes false as the second argument, while the confirmation dialog passes true for
			// the same delete call.
			CoursewareCombination.GetInstance("", null).DeleteLessonMatialList(this.m_Material, false);
		}
		private void tbLessonMaterialItemName_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			Size size = e.NewSize;
			TextBlock textBlock = sender as TextBlock;
			if (textBlock != null)
			{
				string text = this.m_Material.title;
				if (string.IsNullOrEmpty(text))
				{
					return;
				}
				Typeface typeface = new Typeface(textBlock.FontFamily, textBlock.FontStyle, textBlock.FontWeight, textBlock.FontStretch);
				FormattedText formattedText = new FormattedText(text, Thread.CurrentThread.CurrentCulture, textBlock.FlowDirection, typeface, textBlock.FontSize, textBlock.Foreground);
				// The full title is measured with the block's current font and compared with the
				// new width, so truncation happens only when it would overflow.
				if (size.Width < formattedText.Width)
				{
					string text2 = textBlock.Text;
					// The head length comes from FindPosition on the displayed text. The tail
					// length comes from the same call on that text reversed.
					int num = TextHelper.FindPosition(text2, typeface, textBlock);
					char[] source = text2.ToCharArray();
					string text3 = new string(source.Reverse<char>().ToArray<char>());
					int num2 = TextHelper.FindPosition(text3, typeface, textBlock);
					// Example: with the title "ABCDEFGHIJ", a head of 3 and a tail of 2, the row
					// shows "ABC...IJ".
					string text4 = text.Substring(0, num) + "..." + text.Substring(text.Length - num2, num2);
					this.tbLessonMatericalName.Text = text4;
					return;
				}
				if (!string.IsNullOrEmpty(text))
				{
					// When the block is wide enough again, the full title is restored over any
					// earlier shortened text.
					this.tbLessonMatericalName.Text = text;
				}
			}
		}
	}
}
