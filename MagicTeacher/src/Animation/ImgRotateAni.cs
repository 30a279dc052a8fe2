/*
 * Spins an Image or a Canvas endlessly by animating the Angle of a new RotateTransform from 0 to
 * 360 degrees; the two overloads build the same Storyboard and differ only in the element type
 * they accept.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Windows.Media;

namespace Animation
{
    /// <summary>
    /// 针对图片做的动画
    /// </summary>
    class ImgRotateAni
    {
        /// <summary>
        /// 图片旋转
        /// </summary>
        public static void BeginRotation(Image oImage)
        {
            var stb = new Storyboard();
            stb.RepeatBehavior = RepeatBehavior.Forever;
            // The animation lasts 2 seconds, but SpeedRatio 2 plays it twice as fast, so each full
            // turn takes 1 second and RepeatBehavior.Forever restarts it without end.
            stb.SpeedRatio = 2.0f;

            var myDoubleAnimation = new DoubleAnimation();
            myDoubleAnimation.From = 0;
            myDoubleAnimation.To = 360;
            myDoubleAnimation.Duration = new Duration(new TimeSpan(0, 0, 2));

            // Any transform the element already had is replaced, and the path
            // RenderTransform.Angle resolves only because RenderTransform is now this
            // RotateTransform; it turns about its default centre unless RenderTransformOrigin
            // moves it.
            RotateTransform rotate = new RotateTransform();
            //设置图片的动画
            oImage.RenderTransform = rotate;
            Storyboard.SetTarget(myDoubleAnimation, oImage);
            //旋转对象（这里是对角度）
            Storyboard.SetTargetProperty(myDoubleAnimation, new PropertyPath("RenderTransform.Angle"));

            stb.Children.Add(myDoubleAnimation);

            stb.Begin(oImage);
        }

        /// <summary>
        /// 图片旋转(针对canvas)
        /// </summary>
        public static void BeginRotation(Canvas oImage)
        {
            var stb = new Storyboard();
            stb.RepeatBehavior = RepeatBehavior.Forever;
            stb.SpeedRatio = 2.0f;

            var myDoubleAnimation = new DoubleAnimation();
            myDoubleAnimation.From = 0;
            myDoubleAnimation.To = 360;
            myDoubleAnimation.Duration = new Duration(new TimeSpan(0, 0, 2));

            RotateTransform rotate = new RotateTransform();
            //设置图片的动画
            oImage.RenderTransform = rotate;
            Storyboard.SetTarget(myDoubleAnimation, oImage);
            //旋转对象（这里是对角度）
            Storyboard.SetTargetProperty(myDoubleAnimation, new PropertyPath("RenderTransform.Angle"));

            stb.Children.Add(myDoubleAnimation);

            stb.Begin(oImage);
        }
    }
}
