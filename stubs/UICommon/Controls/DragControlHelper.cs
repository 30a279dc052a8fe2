// UICommon is the maker's own small WPF library; its source is not part of this repository, so
// this is a stand-in written from its callers (WPFImage/UserImage.xaml): a helper placed in a
// Canvas that lets the user drag the element pressed in that Canvas and reports each move.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using UICommon.Utils;

namespace UICommon.Controls
{
    public delegate void DragChangedEventHandler(object Sender, DragChangedEventArgs e);

    public class DragChangedEventArgs : RoutedEventArgs
    {
        public DragChangedEventArgs(RoutedEvent routedEvent, Rect newBound)
            : base(routedEvent)
        {
            NewBound = newBound;
        }

        public Rect NewBound { get; private set; }
    }

    /// <summary>
    /// Draws nothing itself. A left press on another child of its Canvas makes that child the
    /// target; moving the mouse with the button down moves the target (Canvas.Left/Top) by the
    /// mouse's travel and raises DragChanging with the target's new bound.
    /// </summary>
    public class DragControlHelper : FrameworkElement
    {
        public static readonly RoutedEvent DragChangingEvent = EventManager.RegisterRoutedEvent(
            "DragChanging", RoutingStrategy.Bubble, typeof(DragChangedEventHandler), typeof(DragControlHelper));

        private Canvas m_Canvas;
        private FrameworkElement m_Target;
        private Point m_LastPoint;

        public DragControlHelper()
        {
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        public event DragChangedEventHandler DragChanging
        {
            add { AddHandler(DragChangingEvent, value); }
            remove { RemoveHandler(DragChangingEvent, value); }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            m_Canvas = Parent as Canvas;
            if (m_Canvas != null)
            {
                m_Canvas.PreviewMouseLeftButtonDown += Canvas_MouseDown;
                m_Canvas.PreviewMouseMove += Canvas_MouseMove;
                m_Canvas.PreviewMouseLeftButtonUp += Canvas_MouseUp;
            }
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (m_Canvas != null)
            {
                m_Canvas.PreviewMouseLeftButtonDown -= Canvas_MouseDown;
                m_Canvas.PreviewMouseMove -= Canvas_MouseMove;
                m_Canvas.PreviewMouseLeftButtonUp -= Canvas_MouseUp;
                m_Canvas = null;
            }
        }

        private void Canvas_MouseDown(object sender, MouseButtonEventArgs e)
        {
            m_Target = ElementBounds.FindChild(m_Canvas, e.OriginalSource as DependencyObject, this);
            if (m_Target != null)
            {
                m_LastPoint = e.GetPosition(m_Canvas);
                m_Canvas.CaptureMouse();
            }
        }

        private void Canvas_MouseMove(object sender, MouseEventArgs e)
        {
            if (m_Target == null || e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }
            Point oPoint = e.GetPosition(m_Canvas);
            Rect oNewBound = ElementBounds.Get(m_Target);
            oNewBound.Offset(oPoint.X - m_LastPoint.X, oPoint.Y - m_LastPoint.Y);
            m_LastPoint = oPoint;
            Canvas.SetLeft(m_Target, oNewBound.X);
            Canvas.SetTop(m_Target, oNewBound.Y);
            RaiseEvent(new DragChangedEventArgs(DragChangingEvent, oNewBound));
        }

        private void Canvas_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (m_Target != null)
            {
                m_Target = null;
                m_Canvas.ReleaseMouseCapture();
            }
        }
    }
}
