/*
 * Flies a material's icon from a list item to a target element to show it being added to a lesson.
 * A shared instance is set up once through InitData with the canvas, the target and the image to
 * animate; MoveToAim then loads the material's icon into that image through SetImageIcon, animates
 * it across, hides it and calls the caller's handler. SetImageIcon tries a cached courseware icon,
 * then the network, then a bundled file, and uses a relative URI for other material types.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using MagicTeacher.CombinedWare;

namespace MagicTeacher.Src.Business.Other.Animation
{
    /// <summary>
    /// 把教学素材添加到课程中的动画
    /// </summary>
    class AddLessonMaterailAni
    {
        private const double Scale_Speed = 2.0f;
        private Canvas m_Canves;
        private UIElement m_Target;

        private static AddLessonMaterailAni s_Instance = null;

        private Image m_Image;

        /// <summary>
        /// Created on first access and kept for the life of the process.
        /// </summary>
        public static AddLessonMaterailAni Instance
        {
            get
            {
                if (s_Instance == null)
                {
                    s_Instance = new AddLessonMaterailAni();
                }
                return s_Instance;
            }
        }


        /// <summary>
        /// 数据初始化，供外界调用
        /// </summary>
        public void InitData(Canvas oCav,UIElement oTarget, Image oPPTImage, Image oVideoImage, Image oCourseWareImage, Image oMicrolectureImage)
        {
            m_Canves = oCav;
            m_Target = oTarget;
            // oPPTImage becomes the image that every MoveToAim call animates, whatever the
            // material type.
            m_Image = oPPTImage;
        }

        /// <summary>
        /// 设置图片
        /// </summary>
        /// <param name="oMaterial"></param>
        public void SetImageIcon(LessonMaterial oMaterial, Image oImage)
        {
            string imageUrl = oMaterial.icon;

            if (oMaterial.type == LessonMaterialType.CourseWare)
            {
                // A courseware without icon data returns here and leaves oImage showing whatever
                // it had.
                if (oMaterial.courseware != null && !string.IsNullOrEmpty(oMaterial.courseware.iconUrl))
                {
                    imageUrl = oMaterial.courseware.iconUrl;
                }
                else
                {
                       return;
                }


                string dirPath = BraneTor.EnvironmentPath.persistentCoursewarePath + "/" + oMaterial.courseware.realID + "/";

                if (string.IsNullOrEmpty(imageUrl))
                {
                    return;
                }

                //获取文件名
                string sFileName = FileHelper.FileNameFromUrl(imageUrl);
                string filepath = dirPath + "/" + sFileName;

                //设置图片
                if (FileHelper.FileExists(filepath))
                {
                    #region imageuri测试返回null
                    //用file方式加载图片。
                    Uri uri = new Uri(filepath, UriKind.Absolute);
                    bool succ = true;

                    try
                    {
                        // A trial decode of the local file; if it throws, the icon is left
                        // unchanged instead of being given a source that fails.
                        BitmapImage bi = new BitmapImage();
                        bi.BeginInit();
                        bi.UriSource = new Uri(filepath, UriKind.Absolute);
                        bi.EndInit();

                    }
                    catch
                    {
                        succ = false;
                    }
                    finally
                    {
                        if (succ == true)
                        {
                            oImage.Source = new BitmapImage(uri);

                        }
                    }
                    #endregion

                }
                else 
                {
                    //从网络加载
                    BitmapFrame bitFrm = FileHelper.LoadImageFromUri(oMaterial.courseware.iconUrl);
                    // When the icon is not cached, the remote iconUrl is tried first and, if that
                    // yields null, the bundled file named by oMaterial.icon.
                    if (bitFrm != null)
                    {
                        oImage.Source = bitFrm;

                    }
                    else
                    {
                        //从安装包图片加载
                        BitmapImage bit = FileHelper.LoadImageFromFile(oMaterial.icon);
                        if (bit != null)
                        {
                            oImage.Source = bit;
                        }
                    }
                }
            }
            else
            {
                BitmapImage oImg = new BitmapImage();
                oImg.BeginInit();
                // Other material types use oMaterial.icon directly as a relative URI, with no
                // local or network fallback.
                oImg.UriSource = new Uri(oMaterial.icon, UriKind.Relative);
                oImg.EndInit();
                oImage.Source = oImg;
            }
        }

        /// <summary>
        /// 运动至目标位置
        /// </summary>
        public void MoveToAim(UIElement oItem,LessonMaterial oMaterial,ref bool bNoCanClick,Action Handler,int nResType = -1)
        {
            Image oImg = m_Image;

            SetImageIcon(oMaterial, m_Image);

            if (oImg == null)
            {
                return;
            }

            // The caller's flag is set to true through ref before the flight starts; this method
            // never sets it back.
            bNoCanClick = true;
            oImg.Visibility = Visibility.Visible;

            //Item坐标
            Point oItemPointCurrent = new Point(0, 0);
            Point oTargetPointCurrent = new Point(0, 0);

            Window oWindow;
            try
            {
                oWindow = Window.GetWindow(m_Canves);
                // Both points are the elements' top-left corners in window coordinates; they are
                // written below as Canvas.Left and Canvas.Top, so they line up when the canvas's
                // origin matches the window's. If either transform fails, both fall back to (0,0)
                // and the flight lasts the 1 ms minimum.
                oItemPointCurrent = oItem.TransformToAncestor(oWindow).Transform(new Point(0, 0));
                oTargetPointCurrent = m_Target.TransformToAncestor(oWindow).Transform(new Point(0, 0));
            }
            catch (Exception e)
            {
                LogHelper.Log(e.Message);
                oItemPointCurrent = new Point(0, 0);
                oTargetPointCurrent = new Point(0, 0);
            }

            double ndb = Math.Sqrt(Math.Pow(oTargetPointCurrent.X - oItemPointCurrent.X, 2) + Math.Pow(oTargetPointCurrent.Y - oItemPointCurrent.Y, 2));
            // This reduces to one millisecond per pixel, distance/1000*500*2. E.g. from (100,100)
            // to (400,500) the distance is 500, giving 500 ms; anything under 1 ms is raised to 1.
            double ndbSenond = ndb / 1000.0f * 500 * Scale_Speed;
            ndbSenond = ndbSenond < 1 ? 1 : ndbSenond;

            #region //2.3 Story Board编写
            Storyboard rectStoryboard = new Storyboard();

            //X轴方向
            DoubleAnimation oXAnimation = new DoubleAnimation(oItemPointCurrent.X, oTargetPointCurrent.X, new Duration(TimeSpan.FromMilliseconds(ndbSenond)));
            // X eases in while Y eases out over the same duration, so the icon first moves mostly
            // vertically and then sweeps across, tracing a curve instead of a straight line.
            oXAnimation.EasingFunction = new CircleEase
            {
                EasingMode = EasingMode.EaseIn
            };
            Storyboard.SetTarget(oXAnimation, oImg);
            Storyboard.SetTargetProperty(oXAnimation, new PropertyPath("(Canvas.Left)"));
            rectStoryboard.Children.Add(oXAnimation);

            //Y轴方向
            DoubleAnimation oYAnimation = new DoubleAnimation(oItemPointCurrent.Y, oTargetPointCurrent.Y, new Duration(TimeSpan.FromMilliseconds(ndbSenond)));
            oYAnimation.EasingFunction = new CircleEase
            {
                EasingMode = EasingMode.EaseOut
            };
            Storyboard.SetTarget(oYAnimation, oImg);
            Storyboard.SetTargetProperty(oYAnimation, new PropertyPath("(Canvas.Top)"));
            rectStoryboard.Children.Add(oYAnimation);

            // On completion the icon is hidden again and Handler runs; Handler may be null.
            rectStoryboard.Completed += (object s, EventArgs e) =>
            {
                oImg.Visibility = Visibility.Hidden;
                if (null != Handler)
                {
                    Handler();
                }
            };

            rectStoryboard.Begin();
            #endregion
        }
    }
}
