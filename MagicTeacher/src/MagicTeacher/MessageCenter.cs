/*
 * Shows the cached server messages as MessageCenterItem controls in a StackPanel and counts how
 * many of the shown ones are still unread. The single lazily created instance loads saved messages
 * in its constructor. GetNewMessage asks the server for a new list, and RefreshMessage rebuilds
 * the items from InformationManager.serverMsg, unread first, up to m_CreatMax. Each item's first
 * change to read lowers the unread count, and OnMessgeAllRead is raised when it reaches zero.
 */
using BraneTor;
using System.Collections.Generic;
using System.Windows.Controls;

namespace MagicTeacher
{
    class MessageCenter
    {
        #region 事件
        public event MessageCenterDelegate OnMessgeAllRead;
        #endregion

        private static MessageCenter s_Instance;
        /// <summary>
        /// The instance is made on the first call, so InformationManager.ReadSaveMsg runs only when
        /// the message center is first used.
        /// </summary>
        public static MessageCenter GetInstance()
        {
            if (s_Instance == null)
            {
                s_Instance = new MessageCenter();
            }
            return s_Instance;
        }

        private List<MessageCenterItem> m_MessageList;
        private int m_CreatMax = 10;
        private int m_CreatSum;
        private int m_NotReadSum;
        private MessageCenter()
        {
            m_MessageList = new List<MessageCenterItem>();
            InformationManager.ReadSaveMsg();
        }

        public void GetNewMessage()
        {
            // Only the OLD and PEP publisher types fetch messages; any other type leaves the cache
            // as it is.
            PublisherTypeEnum type = ChangeToServerUrl.PublisherType;
            switch (type)
            {
                case PublisherTypeEnum.OLD:
                case PublisherTypeEnum.PEP:
                    ClientToServer.Instance.informationToServer.GetUserMsgList();
                    break;
                default:
                    break;
            }
        }


  
        public void RefreshMessage(StackPanel oStackPanel)
        {
            // Counters restart on every refresh, so m_NotReadSum counts only the unread items
            // shown in this pass.
            m_CreatSum = 0;
            m_NotReadSum = 0;
            m_MessageList.Clear();
            List<int> oUnReadList = new List<int>();
            //先输出未读的消息
            for (int i = 0; i < InformationManager.serverMsg.Count;i++)
            {
                if (m_CreatSum == m_CreatMax)
                {
                    break;
                }
                if (!InformationManager.serverMsg[i].isRead)
                {
                    CreatItem(oStackPanel, InformationManager.serverMsg[i]);
                    m_NotReadSum++;
                }
                else
                {
                    // The list collects indexes of messages already read, which the second pass
                    // shows after every unread one.
                    oUnReadList.Add(i);
                }
            }
            // Example: with a cap of 10 and 4 unread among 15 messages, 4 unread and then 6 read
            // items are shown; if the first pass already hit 10, this loop returns at once.
            for (int i = 0; i < oUnReadList.Count;i++)
            {
                if (m_CreatSum == m_CreatMax)
                {
                    return;
                }
                CreatItem(oStackPanel, InformationManager.serverMsg[oUnReadList[i]]);
            }
        }

        private void CreatItem(StackPanel oStackPanel, ServerMsg oServerMsg)
        {
            MessageCenterItem oItem = new MessageCenterItem(oServerMsg);
            oItem.OnMessageCenterItemClick += DoOnMessageCenterClick;
            oStackPanel.Children.Add(oItem);
            m_MessageList.Add(oItem);
            m_CreatSum++;
        }

        private void DoOnMessageCenterClick()
        {
            // Each item raises this only on its first change from unread to read, so reaching zero
            // means every unread item shown has been read.
            m_NotReadSum--;
            if (m_NotReadSum == 0)
            {
                if (OnMessgeAllRead != null)
                {
                    OnMessgeAllRead();
                }
            }
        }

        public void AllReadMessage()
        {
            for (int i = 0; i < m_MessageList.Count;i++ )
            {
                // SetTextColor marks each unread item read, so the count falls to zero and
                // OnMessgeAllRead fires.
                m_MessageList[i].SetTextColor();
            }
        }
    }
}
