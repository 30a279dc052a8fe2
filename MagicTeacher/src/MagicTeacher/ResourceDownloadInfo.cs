/*
 * Describes one queued download, either a combined-ware package or a single file, together with
 * its Ready or Downloading state. The constructor used decides the kind. The package constructor
 * builds a CombinedwareDownloadCtr from the bean, while the file constructor keeps the URL and
 * path and builds a DownloadManager. StartDownload marks the item Downloading and hands it to
 * whichever of the two was built.
 */
using Download;

namespace MagicTeacher
{
    public class ResourceDownloadInfo
    {
        private MagicTeacher.CombinedWare.CombinedWareBean m_CombinedWareBean;
        public string url;
        public string filePath;
        public DownloadResType type;
        public string id;
        public Download.DownloadManager downloadManager;
        public MagicTeacher.CombinedWare.CombinedwareDownloadCtr combinedwareDownloadCtr { get; private set; }
        public DownloadState state { get; set; }

        public MagicTeacher.CombinedWare.CombinedWareBean GetCombinedWareBean()
        {
            return m_CombinedWareBean;
        }

        /// <summary>
        /// 构造下载数据
        /// </summary>
        /// <param name="oCombinedWareBean"></param>
        public ResourceDownloadInfo(MagicTeacher.CombinedWare.CombinedWareBean oCombinedWareBean)
        {
            // For a package, url, filePath and downloadManager stay null, and id comes from the
            // bean.
            this.type = DownloadResType.CombinedWare;
            this.m_CombinedWareBean = oCombinedWareBean;
            this.id = m_CombinedWareBean.id;

            this.combinedwareDownloadCtr = new MagicTeacher.CombinedWare.CombinedwareDownloadCtr(m_CombinedWareBean);

            //状态
            this.state = DownloadState.Ready;
        }

        /// <summary>
        /// combinedwareDownloadCtr stays null on this path, so StartDownload depends on oType not
        /// being CombinedWare.
        /// </summary>
        public ResourceDownloadInfo(string sUrl, string sFilePath, DownloadResType oType, string sId)
        {
            this.url = sUrl;
            this.filePath = sFilePath;
            this.type = oType;
            this.id = sId;
            this.downloadManager = new Download.DownloadManager();

            //状态
            this.state = DownloadState.Ready;
        }

        /// <summary>
        /// 开始下载
        /// </summary>
        public void StartDownload()
        {
            // The state changes before the start call, so the queue scan in WPFDownloadVedioHelper
            // treats the item as busy from this point on.
            if (type == DownloadResType.CombinedWare)
            {
                state = DownloadState.Downloading;
                //准备下载    
                combinedwareDownloadCtr.PrepareDownload();
            }
            else
            {
                state = DownloadState.Downloading;
                downloadManager.StartHttpGET(url, filePath, Download.DownloadType.DataFile);
            }
        }        
    }
}
