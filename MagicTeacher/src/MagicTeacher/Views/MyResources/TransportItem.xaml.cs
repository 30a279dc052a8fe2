/*
 * Shows one upload task as a row with title, type icon, progress bar and size texts, plus delete
 * and retry buttons. Progress values reach the XAML through three binding objects set as
 * DataContexts. GetUpLoadSize, UploadFailure and UploadSuccess are the public entry points for
 * reporting progress; the first two queue their UI updates on the dispatcher. Both success and
 * delete remove the row through TransportView.Instance.
 */
namespace MagicTeacher.Views.MyResources
{
    #region

    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using MagicTeacher.MyResources;
    using MagicTeacher.Src.Utils.UIHelper;

    #endregion

    public partial class TransportItem : UserControl
    {
        #region 控件变量

        private UpLoadInfo m_UploadInfo;

        #endregion

        #region 传递变量

        public string sSize;
        public string m_BookId;

        #endregion

        public TransportItem(UpLoadInfo oUpload)
        {
            this.InitializeComponent();
            
            //挂接当前进度控件
            pbTransport.DataContext = pdd;
            //挂接当前进度文本
            tbSize.DataContext = tb;
            // The binding objects are field initializers, so they already exist when the
            // constructor body assigns them as DataContexts.
            tbTransportSize.DataContext = oTBR;

            m_UploadInfo = oUpload;
            // A null upload leaves the bindings in place but skips filling in the title, size and
            // icon.
            if (m_UploadInfo == null) return;
            tbRecourcesName.Text = m_UploadInfo.sTitle;
            // sSize must parse as a long. Integer division by 1024 truncates, so "2500" gives 2.
            tbSize.Text = (long.Parse(m_UploadInfo.sSize) / 1024) + "kb/s";
            // sResType must parse as an int, which is passed to SetIcon.
            MyResourcesContainer.Instance.SetIcon(imgSign, int.Parse(oUpload.sResType));
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            // The flag is set on the shared UpLoadInfo object before that object is dropped from
            // the container's upload list.
            m_UploadInfo.isDelete = true;
            MyResourcesMainView.GetInstance().SetUploadCount(false);
            MyResourcesContainer.Instance.m_AllInUploadList.Remove(m_UploadInfo);
            TransportView.Instance.DelectChild(this);
        }

        public void UploadFailure()
        {
            // Queued on the dispatcher, so it can be called from any thread. The red failure bar
            // is frozen at the progress reached, and the retry button appears.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                btnReUpload.Visibility = Visibility.Visible;
                pbTransportFail.Visibility = Visibility.Visible;
                pbTransportFail.Value = pbTransport.Value;
                tbSize.Text = "上传文件失败";
                tbSize.Foreground = (Brush)(new BrushConverter()).ConvertFrom("#f24848");
            }));
        }

        public void UploadSuccess()
        {
            TransportView.Instance.DelectChild(this);
        }

        public void GetUpLoadSize(long nUploadSize, long nTotalSize)
        {
            // The percentage is computed before dispatching: 512 of 2048 bytes gives 25. A zero
            // total yields NaN or infinity from float division.
            float nPer = (float)nUploadSize / (float)nTotalSize * 100.0f;
            Dispatcher.BeginInvoke(new Action(() =>
            {
                pdd.BarBindingVal = nPer;
                Random rad = new Random();
                // The rate text is a random number from 97 to 127 (Next excludes 128), not derived
                // from the byte counts.
                tb.TBBindingVal = rad.Next(97, 128) + "kb/s";
                // Bytes become megabytes rounded to 2 places, so 1572864 of 3145728 shows
                // "1.5MB/3MB".
                oTBR.TBBindingValR = Math.Round(nUploadSize / 1024.0 / 1024.0, 2) + "MB/" + Math.Round(nTotalSize / 1024.0 / 1024.0, 2) + "MB";
            }));
        }

        private void btnReUpload_Click(object sender, RoutedEventArgs e)
        {
            btnReUpload.Visibility = Visibility.Collapsed;
            pbTransportFail.Visibility = Visibility.Collapsed;
            tbSize.Foreground = (Brush)(new BrushConverter()).ConvertFrom("#999999");
            // The failure visuals are hidden first. The upload is resubmitted only when
            // IsFileLengthValid passes; otherwise a prompt is shown.
            if (m_UploadInfo.IsFileLengthValid())
            {
                MyResourcesContainer.Instance.UploadOneFile(m_UploadInfo, this);
            }
            else
            {
                BraneTor.PromptingUser.Instance.ShowImageLine("上传文件名过长，请少于40字符", 3f);
            }
        }

        #region 声明计算上传文件大小所需的变量

        ProgressBarBinding pdd = new ProgressBarBinding();
        TextBlockBinding tb = new TextBlockBinding();
        TextBlockRightBinding oTBR = new TextBlockRightBinding();

        #endregion
    }

    #region 定义文本块Text值传递辅助类

    /// <summary>
    /// 备注：传值辅助类
    /// </summary>
    public class TextBlockRightBinding : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing delegate for PropertyChanged, updated by the custom add and remove accessors.
        /// </summary>
        private PropertyChangedEventHandler eventPropertyChanged;

        /// <summary>
        /// 接口PropertyChanged实现
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            // Subscribes without a lock: it combines the handler with a snapshot and swaps it in
            // with CompareExchange, retrying if another thread replaced the field in between.
            add
            {
                PropertyChangedEventHandler handler2;
                PropertyChangedEventHandler eventPropertyChanged = this.eventPropertyChanged;
                do
                {
                    handler2 = eventPropertyChanged;
                    PropertyChangedEventHandler handler3 = (PropertyChangedEventHandler)Delegate.Combine(handler2, value);
                    eventPropertyChanged = System.Threading.Interlocked.CompareExchange<PropertyChangedEventHandler>(ref this.eventPropertyChanged, handler3, handler2);
                }
                while (eventPropertyChanged != handler2);
            }
            // Uses the same retry loop as add, with Delegate.Remove instead of Combine.
            remove
            {
                PropertyChangedEventHandler handler2;
                PropertyChangedEventHandler eventPropertyChanged = this.eventPropertyChanged;
                do
                {
                    handler2 = eventPropertyChanged;
                    PropertyChangedEventHandler handler3 = (PropertyChangedEventHandler)Delegate.Remove(handler2, value);
                    eventPropertyChanged = System.Threading.Interlocked.CompareExchange<PropertyChangedEventHandler>(ref this.eventPropertyChanged, handler3, handler2);
                }
                while (eventPropertyChanged != handler2);
            }
        }

        /// <summary>
        /// 触发PropertyChanged事件
        /// </summary>
        /// <param name="e"></param>
        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (eventPropertyChanged != null)
            {
                eventPropertyChanged(this, e);
            }
        }


        private string textBlockValR;
        /// <summary>
        /// TextBlock的Text赋值
        /// </summary>
        public string TBBindingValR
        {
            get
            {
                return textBlockValR;
            }

            set
            {
                textBlockValR = value;
                // The name must match the binding path "TBBindingValR" for bound text to refresh
                // on each set.
                OnPropertyChanged(new PropertyChangedEventArgs("TBBindingValR"));
            }
        }
    }

    #endregion
}
