/*
 * A single message-center entry: it fills its labels from a ServerMsg, loads an optional picture,
 * and greys its text once the message is read. Clicking the entry opens the message link if it is
 * a valid web address, then marks it read. The first change to read raises
 * OnMessageCenterItemClick, which MessageCenter counts.
 */
using BraneTor;
using System;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace MagicTeacher
{
    /// <summary>
    /// MessageCenterItem.xaml 的交互逻辑
    /// </summary>
    public partial class MessageCenterItem : UserControl
    {
        #region 事件

        public event MessageCenterItemDelegate OnMessageCenterItemClick;

        #endregion

        private ServerMsg m_Msg;

        public MessageCenterItem()
        {
            InitializeComponent();
        }

        public MessageCenterItem(ServerMsg oMsg): this()
        {
            m_Msg = oMsg;
            // This runs before any handler is attached, so an already read message only gets the
            // grey text and raises no event.
            if (oMsg.isRead)
            {
                SetTextColor();
            }
            CreateMessage(oMsg);
        }

        private void CreateMessage(ServerMsg oMsg)
        {
            lblTitle.Content = oMsg.title;
            lblTime.Content = oMsg.sendTime;
            tbMsg.Text = oMsg.content;
            // The picture is added only when picUrl is set; WPFDowloadManager fills the empty
            // Image using messageCenterPath as the save folder.
            if (!string.IsNullOrEmpty(oMsg.picUrl))
            {
                stpImageContent.Children.Clear();
                Image oImg = new Image();
                oImg.Margin = new System.Windows.Thickness(0, 7, 0, 18);
                string savePath = EnvironmentPath.messageCenterPath;
                WPFDowloadManager.GetInstance().DownloadImage(this, oMsg.picUrl, oImg, savePath);
                stpImageContent.Children.Add(oImg);
            }
        }

        private void gMessage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            OpenUrl();
            SetTextColor();
        }

        private void OpenUrl()
        {
            Uri oUri;
            // Only an absolute http or https link is handed to Process.Start; empty, relative or
            // other-scheme links are ignored.
            if (!string.IsNullOrEmpty(m_Msg.linkUrl)
                && Uri.TryCreate(m_Msg.linkUrl, UriKind.Absolute, out oUri)
                && (oUri.Scheme == Uri.UriSchemeHttp || oUri.Scheme == Uri.UriSchemeHttps))
            {
                System.Diagnostics.Process.Start(m_Msg.linkUrl);
            }
        }

        public void SetTextColor()
        {
            BrushConverter bc = new BrushConverter();
            lblTitle.Foreground = (Brush)bc.ConvertFromString("#8d8d8d");
            lblTime.Foreground = (Brush)bc.ConvertFromString("#c6c6c6");
            tbMsg.Foreground = (Brush)bc.ConvertFromString("#8d8d8d");
            // The flag is set before the event is raised, so repeated clicks or AllReadMessage
            // calls report each message only once.
            if (!m_Msg.isRead)
            {
                m_Msg.isRead = true;
                if (OnMessageCenterItemClick != null)
                {
                    OnMessageCenterItemClick();
                }
            }
        }

        public bool IsMsgRead()
        {
            return m_Msg.isRead;
        }
    }
}
