/*
 * Shows an image inside a user control and mirrors its position and size into an ImageInfoModel.
 * SetImage loads the file and, through DoCalcPropSize, shrinks the image when it would exceed 90%
 * of the given outer area, then seeds the model at (0,0). After that, the drag handler stores the
 * new top-left point and the size-changed handler reuses that point. Both pass the image's
 * rendered size through SetModel, so the model tracks the latest drag position and the actual
 * size.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.IO;
using UICommon.Controls;
using System.ComponentModel;
using BraneTor;

namespace WPFImage
{
    /// <summary>
    /// UserImage.xaml 的交互逻辑
    /// </summary>
    public partial class UserImage : UserControl
    {
        /// <summary>
        /// Top-left of the last drag bound; the size-changed handler reuses it so that a resize
        /// keeps the dragged position in the model.
        /// </summary>
        public Point previousMousePoint = new Point(0, 0);
        /// <summary>
        /// Position and size record for the image, written only through SetModel; outside code can
        /// read it but cannot replace it.
        /// </summary>
        public ImageInfoModel imgModel { get; private set; }
        public UserImage()
        {
            InitializeComponent();
            // Fill stretches the bitmap to whatever Width and Height SetImage assigns, so the
            // shown proportions come from those computed sizes.
            this.img.Stretch = System.Windows.Media.Stretch.Fill;
            this.imgModel = new ImageInfoModel();
        }

        /// <summary>
        /// 等比例缩小
        /// </summary>
        bool DoCalcPropSize(double dWidth, double dHeight,
            double dOutWidth, double dOutHeight,
            out double dPropWidth, out double dPorpHeight)
        {
            // Scales down only when the image's larger ratio to the outer area exceeds 0.9,
            // fitting that side to 90% and keeping the aspect ratio; e.g. 1000x500 in 800x800
            // gives ratios 1.25 and 0.625, so width becomes 720, height 360 and it returns true,
            // while 400x300 gives 0.5 and 0.375 and returns false.
            bool bRet = false;
            dPropWidth = dWidth;
            dPorpHeight = dHeight;
            double dRate = 0.9;
            //大于缩小比例
            double dWidthRate = dWidth / dOutWidth;
            double dHeightRate = dHeight / dOutHeight;
            if (dWidthRate > dHeightRate)
            {
                if (dWidthRate > dRate)
                {
                    dPropWidth = dOutWidth * dRate;
                    dPorpHeight = dPropWidth * dHeight / dWidth;
                    bRet = true;
                }
            }
            else
            {
                if (dHeightRate > dRate)
                {
                    dPorpHeight = dOutHeight * dRate;
                    dPropWidth = dPorpHeight * dWidth / dHeight;
                    bRet = true;
                }
            }
            return bRet;
        }
        public void SetImage(string sPath,double dOutWidth,double dOutHeight)
        {
            // A null or empty path clears the image and leaves the model untouched.
            if(string.IsNullOrEmpty(sPath))
            {
                img.Source = null;
                return;
            }
            img.Source = new BitmapImage(new Uri(sPath, UriKind.RelativeOrAbsolute));
            // The file is opened a second time with System.Drawing only to read its pixel width
            // and height, so sPath must be a path that FileStream can open.
            using (FileStream file = new FileStream(sPath, FileMode.Open, FileAccess.Read))
            {
                var imgSource = System.Drawing.Image.FromStream(file);
                double dWidth = imgSource.Width;
                double dHeight = imgSource.Height;
                //缩小为宽高分别*0.9的图
                double dPropWidth = dWidth;
                double dPorpHeight = dHeight;
                // When no shrinking is needed, img.Width and img.Height take the original size,
                // which the model also receives.
                if (DoCalcPropSize(dWidth, dHeight, dOutWidth, dOutHeight, out dPropWidth, out dPorpHeight))
                {
                    this.img.Width = dPropWidth;
                    this.img.Height = dPorpHeight;
                }
                else
                {
                    this.img.Width = dWidth;
                    this.img.Height = dHeight;
                }
                // A zero margin is read from a new Rectangle and applied to the image, which
                // places it with no offset.
                var rect = new System.Windows.Shapes.Rectangle();
                rect.Margin = new Thickness(0, 0, 0, 0);
                img.Margin = rect.Margin;
                SetModel(0, 0, dPropWidth, dPorpHeight);
            }
        }
        /// <summary>
        /// Positions are cast to int, which drops the fraction toward zero, and sizes are rounded
        /// to two decimals; e.g. (12.7, 3.2, 100.456, 50) stores X 12, Y 3, W 100.46 and H 50.
        /// </summary>
        public void SetModel(double x,double y,double w,double h)
        {
            this.imgModel.X = (int)x;
            this.imgModel.Y = (int)y;
            this.imgModel.H = Math.Round(h,2);
            this.imgModel.W = Math.Round(w,2);
        }
        #region 事件

        //缩放回调
        private void DragControlHelper_DragChanging(object Sender, DragChangedEventArgs e)
        {
            // Keeps the new top-left of the dragged bound and records it together with the image's
            // rendered size.
            this.previousMousePoint = new Point(e.NewBound.X, e.NewBound.Y);
            SetModel(this.previousMousePoint.X, this.previousMousePoint.Y,
                this.img.ActualWidth, this.img.ActualHeight);
        }
        #endregion

        #region 设计辅助类
        /// <summary>
        /// The attributes give category and description text to UIs that browse properties through
        /// System.ComponentModel.
        /// </summary>
        [DefaultProperty("内容")]
        public class ImageInfoModel
        {
            int x;
            int y;
            double h;
            double w;

            [Description("坐标位置")]
            [Category("内容")]
            public int X
            {
                get { return x; }
                set { x = value; }
            }
            [Category("内容")]
            [Description("坐标位置")]
            public int Y
            {
                get { return y; }
                set { y = value; }
            }
            [Category("内容")]
            [Description("宽度")]
            public double W
            {
                get { return w; }
                set { w = value; }
            }
            [Category("内容")]
            [Description("图片高度")]
            public double H
            {
                get { return h; }
                set { h = value; }
            }
        }
        /// <summary>
        /// Plain data holder with its own id, a parent id, a grouping flag and two name strings.
        /// </summary>
        public class OrgModel
        {
            public Guid id { get; set; }
            public Guid Parentid { get; set; }
            public bool IsGrouping { get; set; }
            public string DisplayName { get; set; }
            public string SurName { get; set; }
        }

        #endregion

        #region 窗口拉伸
        //窗口发生变化之后，更新小窗口的坐标
        #region 窗口拉大和缩小
        private void img_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // After a resize, the stored position is the last drag point (the origin before any
            // drag) and the size is the image's new rendered size.
            SetModel(this.previousMousePoint.X, this.previousMousePoint.Y,
                this.img.ActualWidth, this.img.ActualHeight);
        }
        #endregion
        #endregion
    }
}
