/*
 * Lets the user remove a logged-in device. SetText fills three slots from the shared
 * DeviceToServer.deviceMsg list: slot 0 is the entry whose deviceID matches the current user, and
 * slots 1 and 2 are the first two other entries. A radio button sets m_CurIndex, Remove switches
 * to the confirm panel, and Confirm posts the slot's sadId with this window as the IClientPost
 * receiver. ClientPostResult handles the reply. "removeDevices" deletes the entry from the shared
 * list, shifts the stored indexes, and either tells the user to quit (slot 0) or raises
 * OnChangeDeviceNum. "getDeviceList" redraws the slots.
 */
using BraneTor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace MagicTeacher
{
    /// <summary>
    /// RemoveDeviceDialog.xaml 的交互逻辑
    /// </summary>
    public partial class RemoveDeviceDialog : Window,IClientPost
    {/// <summary>
        /// 设备数量改变事件
        /// </summary>
        public event ChangeDeviceNum OnChangeDeviceNum;
        /// <summary>
        /// 设备数量改变回调
        /// </summary>
        public delegate void ChangeDeviceNum();
        /// <summary>
        /// 设备信息
        /// </summary>
        List<DeviceMsg> m_DeviceMsg = new List<DeviceMsg>(3);

        /// <summary>
        /// Parallel to m_DeviceMsg: for each slot, the position of its entry in
        /// DeviceToServer.deviceMsg, or -1 while unset. ClientPostResult uses it to find which list
        /// element to delete.
        /// </summary>
        List<int> m_DeviceMsgIndex = new List<int>();

        /// <summary>
        /// m_MaxCount is the number of slots; m_CurIndex is the selected slot, with -1 meaning
        /// none.
        /// </summary>
        int m_MaxCount = 3;
        int m_CurIndex = -1;

        /// <summary>
        /// 构造函数
        /// </summary>
        public RemoveDeviceDialog()
        {
            InitializeComponent();
            // Both lists are pre-filled because the slot assignments in SetText use the indexer,
            // which throws on a list that does not yet have that many elements.
            for (int i = 0; i < m_MaxCount; i++)
            {
                m_DeviceMsgIndex.Add(-1);
                m_DeviceMsg.Add(null);
            }

            //状态
            ShowInit();
            //设置设备信息
            SetMsg();
        }

        /// <summary>
        /// 设置设备信息
        /// </summary>
        private void SetMsg()
        {
            SetText();
        }


        /// <summary>
        /// 设置设备显示的内容
        /// </summary>
        private void SetText()
        {
            int iSum = 0;

            // The current user's device id decides which list entry goes into slot 0.
            string deviceId = UserMsgToServer.Instance.userInfo.deviceID;

            // All three rows are shown first. The checks after the loop hide the rows that
            // received no device.
            bdDevice1.Visibility = Visibility.Visible;
            bdDevice2.Visibility = Visibility.Visible;
            bdDevice3.Visibility = Visibility.Visible;

            for (int i = 0; i < DeviceToServer.deviceMsg.Count;i++ )
            {
                // The matching entry fills slot 0 with its name only. Its time box is not set, and
                // ShowStpRemoveConfirm shows "current device" for it instead.
                if (DeviceToServer.deviceMsg[i].deviceID.Equals(deviceId))
                {
                    tbkDeviceName1.Text = DeviceToServer.deviceMsg[i].deviceName;
                    m_DeviceMsg[0] = DeviceToServer.deviceMsg[i];
                    m_DeviceMsgIndex[0] = i;
                    continue;
                }
                // iSum counts the other devices. The third and later ones are skipped, so at most two
                // are shown. Example: [A, cur, B, C] gives slot 0 = cur, 1 = A, 2 = B. With [A, B, C,
                // cur], slot 0 = cur, 1 = A, 2 = B.
                iSum++;
                if (iSum > 2)
                {
                    continue;
                }

                if (iSum == 1)
                {
                    tbkDeviceName2.Text = DeviceToServer.deviceMsg[i].deviceName;
                    tbkDeviceTime2.Text = DeviceToServer.deviceMsg[i].loginTime.ToString();
                    LogHelper.Log("sum"+iSum.ToString());
                }

                if (iSum == 2)
                {
                    tbkDeviceName3.Text = DeviceToServer.deviceMsg[i].deviceName;
                    tbkDeviceTime3.Text = DeviceToServer.deviceMsg[i].loginTime.ToString();
                    LogHelper.Log("sum" + iSum.ToString());
                }

                // Only slots 1 and 2 are reached here, because iSum above 2 was skipped.
                m_DeviceMsg[iSum] = DeviceToServer.deviceMsg[i];
                m_DeviceMsgIndex[iSum] = i;

            }

            // iSum counts all non-current entries, including skipped ones. So 0 hides rows 2 and
            // 3, 1 hides row 3, and 2 or more leaves every row visible.
            if (iSum == 0)
            {
                bdDevice2.Visibility = Visibility.Hidden;
                bdDevice3.Visibility = Visibility.Hidden;
            }
            if (iSum == 1)
            {
                 bdDevice3.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// 关闭对话框
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            ShowStpRemoveConfirm();
        }

        private void ShowStpRemoveConfirm()
        {
            stpDeviceList.Visibility = Visibility.Hidden;
            stpRemoveConfirm.Visibility = Visibility.Visible;

            // Requires m_CurIndex to be 0–2. The Remove button is enabled only after
            // RadioButton_Checked has set it in that range.
            tbkRemoveDeviceName.Text = m_DeviceMsg[m_CurIndex].deviceName;

            if (m_CurIndex != 0)//设备不是当前登录的设备
            {
                tbkRemoveTime.Text = m_DeviceMsg[m_CurIndex].loginTime.ToString();
            }
            else
            {
                tbkRemoveTime.Text = "当前设备";
            }

            // The confirm choice is pre-selected each time the panel opens.
            rbtnConfirmChechked.IsChecked = true;
        }

        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton rbtn = (RadioButton)sender;

            // The slot is chosen by the control's Name. An unknown name sets -1, which disables
            // Remove below.
            switch (rbtn.Name)
            {
                case "rbCheck1":
                    m_CurIndex = 0;
                    this.rbCheck1.IsChecked = true;

                    this.rbCheck2.IsChecked = false;
                    this.rbCheck3.IsChecked = false;
                    break;
                case "rbCheck2":
                    m_CurIndex = 1;

                    this.rbCheck2.IsChecked = true;

                    this.rbCheck1.IsChecked = false;
                    this.rbCheck3.IsChecked = false;
                    break;
                case "rbCheck3":
                    m_CurIndex = 2;

                    this.rbCheck3.IsChecked = true;

                    this.rbCheck1.IsChecked = false;
                    this.rbCheck2.IsChecked = false;
                    break;
                default:
                    m_CurIndex = -1;
                    break;
            }

            if (m_CurIndex == -1)
            {
                this.btnRemove.IsEnabled = false;
            }
            else
            {
                this.btnRemove.IsEnabled = true;
            }
        }

        private void btnConfirm_Click(object sender, RoutedEventArgs e)
        {
            List<string> nameList = new List<string>();

            // Always exactly one id, the sadId of the selected slot, so the count check below is
            // always satisfied.
            nameList.Add(m_DeviceMsg[m_CurIndex].sadId.ToString());

            if (nameList.Count >= 1)
            {
                // Passing this as the IClientPost receiver routes the server's reply to
                // ClientPostResult.
                ClientToServer.Instance.deviceToServer.RemoveDevicesPost(nameList.ToArray(), this);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            ShowInit();
        }

        public void ClientPostResult(string sRes)
        {
            // The reply is handled on the UI thread. An empty result is ignored.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (string.IsNullOrEmpty(sRes))
                {
                    return;
                }
                if (sRes.Equals("removeDevices"))
                {
                    RemoveDeviceUI();
                    //删除
                    int removeIndex = m_DeviceMsgIndex[m_CurIndex];

                    int iSum = DeviceToServer.deviceMsg.Count;

                    // A stored index past the end is clamped to the last element, and to 0 if the
                    // list is empty. For example, index 3 with a count of 3 becomes 2.
                    if (removeIndex >= iSum)
                    {
                        removeIndex = iSum - 1;

                        if (removeIndex < 0)
                        {
                            removeIndex = 0;
                        }
                    }

                    DeviceToServer.deviceMsg.RemoveAt(removeIndex);
                    // Indexes above the removed position are shifted down so that the remaining
                    // slots still point at their own entries. For example, slots [2,0,1] with
                    // position 1 removed give slot 0 = 1.
                    for (int k = 0; k < m_MaxCount; k++)
                    {
                        if (m_DeviceMsgIndex[k] > removeIndex)
                        {
                            m_DeviceMsgIndex[k]--;
                        }
                    }
                    ShowInit();

                    // Slot 0 is the device in use, so removing it goes to the quit prompt.
                    // Removing another device shows success and notifies OnChangeDeviceNum
                    // subscribers.
                    if (m_CurIndex == 0)
                    {
                        PromptingUser.Instance.UsetQuitMsg("已经在其他设备上移除！", false);
                    }
                    else
                    {
                        PromptingUser.Instance.ShowImageLine("移除成功！", 3);

                        if (this.OnChangeDeviceNum != null)
                        {
                            this.OnChangeDeviceNum();
                        }
                    }
                    
                }
                else if (sRes.Equals("getDeviceList"))
                {
                    SetMsg();
                }

            }));
        }

        /// <summary>
        /// Hides the radio button and border of a removed slot 1 or 2. Slot 0 is left visible.
        /// </summary>
        private void RemoveDeviceUI()
        {
            if (m_CurIndex != 0)
            {
                if (m_CurIndex == 1)
                {
                    this.rbCheck2.Visibility = Visibility.Hidden;
                    this.bdDevice2.Visibility = Visibility.Hidden;
                }
                if (m_CurIndex == 2)
                {
                    this.rbCheck3.Visibility = Visibility.Hidden;
                    this.bdDevice3.Visibility = Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// Returns to the device list view. It is used at construction, on Cancel, and after a
        /// removal.
        /// </summary>
        private void ShowInit()
        {
            this.stpDeviceList.Visibility = Visibility.Visible;
            this.stpRemoveConfirm.Visibility = Visibility.Hidden;
        }
    }
}
