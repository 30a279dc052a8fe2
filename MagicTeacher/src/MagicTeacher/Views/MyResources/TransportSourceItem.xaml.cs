/*
 * One row for a pending upload: it shows the item's title and a type icon, keeps its UpLoadInfo,
 * and on delete hands itself to the hosting TransportWindow, which updates the count and the
 * shared list.
 */
using BraneTor;
using MagicTeacher.MyResources;
using System.Windows;
using System.Windows.Controls;

namespace MagicTeacher.Views.MyResources
{
    /// <summary>
    /// TransportSourceItem.xaml 的交互逻辑
    /// </summary>
    public partial class TransportSourceItem : UserControl
    {
        public UpLoadInfo m_UpLoadInfo { get; private set; }

        public TransportWindow m_TransportWindow;

        public TransportSourceItem(UpLoadInfo oUpLoadInfo)
        {
            InitializeComponent();
            tbRecourcesName.Text = oUpLoadInfo.sTitle;
            m_UpLoadInfo = oUpLoadInfo;
            // sResType must be a numeric string, since int.Parse throws otherwise.
            MyResourcesContainer.Instance.SetIcon(imgSign, int.Parse(oUpLoadInfo.sResType));
        }

        private void btnDelect_Click(object sender, RoutedEventArgs e)
        {
            m_TransportWindow = Window.GetWindow(this) as TransportWindow;
            m_TransportWindow.DelectItem(this);
        }
    }
}
