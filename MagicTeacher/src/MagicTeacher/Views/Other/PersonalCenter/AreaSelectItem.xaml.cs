/*
 * A list entry whose button shows a caption and, when clicked, passes that button to a handler set
 * through Init.
 */
using System.Windows.Controls;


namespace MagicTeacher.Views.Other.PersonalCenter
{
    /// <summary>
    /// AreaSelectItem.xaml 的交互逻辑
    /// </summary>
    public partial class AreaSelectItem : UserControl
    {
        private int m_Id;
        public delegate void ClickRadioBtnHandler(Button oRadio);
        /// <summary>
        /// 单击事件
        /// </summary>
        public ClickRadioBtnHandler ClickRadioBtn;
        public AreaSelectItem()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Call this after construction to set the caption, the id and the click handler; a later
        /// call replaces the earlier handler.
        /// </summary>
        public void Init(string sString, int nId, ClickRadioBtnHandler oHandler)
        {
            btnRadio.Content = sString;
            m_Id = nId;
            ClickRadioBtn = oHandler;
        }

        private void btnRadio_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // If Init has not been called, the click does nothing.
            if (ClickRadioBtn != null) {
                ClickRadioBtn(btnRadio);
            }
        }
    }
}
