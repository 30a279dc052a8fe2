/*
 * A WPF text box that paints its placeholder as grey text in its own background brush while the
 * text is empty. The placeholder is redrawn whenever the text or the placeholder string changes.
 * TextAreaMarginConfig sets only the left and right padding, and the drawn placeholder follows
 * that padding. TextBoxMonitor is an attached property that colours any control's border by a
 * check result.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MagicTeacher.Componets
{
    /// <summary>
    /// A text box that shows a grey placeholder while it is empty.
    /// </summary>
    public class MyTextBox : TextBox
    {
        /// <summary>
        /// Changing the placeholder calls UpdatePlaceholder, so a new value shows at once and does
        /// not wait for the next text change.
        /// </summary>
        public static readonly DependencyProperty PlaceholderTextProperty = DependencyProperty.Register(
            "PlaceholderText", typeof(string), typeof(MyTextBox), new PropertyMetadata("", (d, e) => ((MyTextBox)d).UpdatePlaceholder()));

        public static readonly DependencyProperty IsWatchImproveVisiableProperty = DependencyProperty.Register(
            "IsWatchImproveVisiable", typeof(bool), typeof(MyTextBox), new PropertyMetadata(true));

        private MyMarginConfig m_TextAreaMarginConfig;

        public string PlaceholderText
        {
            get { return (string)GetValue(PlaceholderTextProperty); }
            set { SetValue(PlaceholderTextProperty, value); }
        }

        public bool IsWatchImproveVisiable
        {
            get { return (bool)GetValue(IsWatchImproveVisiableProperty); }
            set { SetValue(IsWatchImproveVisiableProperty, value); }
        }

        /// <summary>
        /// Left and right space between the border and the text.
        /// </summary>
        public MyMarginConfig TextAreaMarginConfig
        {
            get { return m_TextAreaMarginConfig; }
            set
            {
                m_TextAreaMarginConfig = value;
                // Only the left and right values come from the config; the top and bottom keep
                // whatever padding is already set.
                Padding = new Thickness(value.Left, Padding.Top, value.Right, Padding.Bottom);
            }
        }

        public MyTextBox()
        {
            // Every text change decides again between the placeholder brush and the normal
            // background.
            TextChanged += (s, e) => UpdatePlaceholder();
        }

        private void UpdatePlaceholder()
        {
            if (string.IsNullOrEmpty(Text) && !string.IsNullOrEmpty(PlaceholderText))
            {
                // The margin copies Padding, so the grey text starts where typed text would start.
                TextBlock oText = new TextBlock { Text = PlaceholderText, Foreground = Brushes.Gray, Margin = Padding };
                Background = new VisualBrush(oText) { Stretch = Stretch.None, AlignmentX = AlignmentX.Left, AlignmentY = AlignmentY.Center };
            }
            else
            {
                // ClearValue drops only the local brush, so the background falls back to the style
                // or default value rather than becoming empty.
                ClearValue(BackgroundProperty);
            }
        }
    }

    public class MyMarginConfig
    {
        public double Left { get; set; }
        public double Right { get; set; }
    }

    /// <summary>
    /// The check result of a text box: 1 valid (green border), 0 not checked, -1 wrong (red border).
    /// </summary>
    public static class TextBoxMonitor
    {
        public static readonly DependencyProperty JudgeResultProperty = DependencyProperty.RegisterAttached(
            "JudgeResult", typeof(int), typeof(TextBoxMonitor), new PropertyMetadata(0, OnJudgeResultChanged));

        private static void OnJudgeResultChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Targets that are not Controls have no border, so they are ignored.
            Control oControl = d as Control;
            if (oControl == null)
                return;
            int nResult = (int)e.NewValue;
            // Only the sign counts: 0 clears the local brush, 2 turns the border green just like
            // 1, and -5 turns it red.
            if (nResult == 0)
                oControl.ClearValue(Control.BorderBrushProperty);
            else
                oControl.BorderBrush = nResult > 0 ? Brushes.MediumSeaGreen : Brushes.Red;
        }
    }
}
