/*
 * Shows an image in a WPF Image control, loading it from a local file when a finished download
 * exists and starting a download otherwise. Two marker files beside the download path track
 * progress: a start marker written before a download begins, and an end marker that HttpGetImage
 * writes on success. The check runs on a background thread started by the constructor, and every
 * change to the control goes through its dispatcher.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Download;
using BraneTor;

namespace MagicTeacher
{
    public class WPFSetImageHelper
    {
        private UserControl m_UserControl;

        private string m_Url;

        private Image m_Image;

        private string m_DownloadPath;

        private string m_StartPath;

        private string m_EndPath;

        private HttpGetImage m_HttpGetImage;

        public WPFSetImageHelper(UserControl oUserControl, string sUrl, Image oImage, string sDownloadPath)
        {
            m_UserControl = oUserControl;

            m_Url = sUrl;

            m_Image = oImage;

            m_DownloadPath = sDownloadPath;

            string sFileNameWithout = FileHelper.FileNameWithoutEx(m_DownloadPath);
            string sDirectoryName = FileHelper.GetDirectoryName(m_DownloadPath);

            // Marker names come from the download name without its extension: for name n in
            // directory d they are d/Startn.m and d/End.mn.m.
            m_StartPath = sDirectoryName + "/Start" + sFileNameWithout + ".m";

            m_EndPath = sDirectoryName + "/End.m" + sFileNameWithout + ".m";

            System.Threading.Thread oWorkThread = new System.Threading.Thread(LoadingImage);
            oWorkThread.IsBackground = true;
            oWorkThread.Start();
        }

        private void LoadingImage()
        {
            // Three cases. Start and end markers mean a finished file, loaded from disk if it is
            // still there. Start without end means another download is under way. No start marker
            // means this call starts one.
            if (FileHelper.FileExists(m_StartPath))
            {
                if (FileHelper.FileExists(m_EndPath))
                {
                    #region 完成下载

                    if (FileHelper.FileExists(m_DownloadPath))
                    {
                        SetLocalImage();
                    }

                    #endregion 完成下载
                }
                else
                {
                    // While another download is running, the image is loaded straight from the
                    // URL; in local mode nothing is shown.
                    if (!StartNetworkingSorting.Instance.isLocalMode)
                    {
                        #region 正在下载
                        m_UserControl.Dispatcher.BeginInvoke((Action)(() =>
                       {
                           BitmapFrame oImageSource = FileHelper.LoadImageFromUri(m_Url);
                           if (oImageSource != null)
                           {
                               m_Image.Source = oImageSource;
                           }
                       }));

                        return;
                        #endregion
                    }


                }

            }
            else
            {
                // The start marker is written before the download begins, so another helper for
                // the same path sees it as in progress.
                FileHelper.WriteText(m_StartPath, "Start");

                m_HttpGetImage = new HttpGetImage(m_UserControl, m_Url, m_Image, m_DownloadPath, m_StartPath, m_EndPath);
            }
        }


        public void Stop()
        {
        }

        #region 加载本地图片
        /// <summary>
        /// 加载本地图片
        /// </summary>
        private void SetLocalImage()
        {


            // Decoding errors are caught, and the control keeps its old source.
            m_UserControl.Dispatcher.BeginInvoke((Action)(() =>
               {
                   BitmapImage oBitImg = new BitmapImage();
                   bool success = true;
                   try
                   {
                       oBitImg.BeginInit();
                       oBitImg.UriSource = new Uri(m_DownloadPath, UriKind.Absolute);
                       oBitImg.EndInit();
                   }
                   catch
                   {
                       success = false;
                   }
                   finally
                   {
                       if (success)
                           m_Image.Source = oBitImg;
                   }
               }));


        }
        #endregion 加载本地图片

    }



}
