using MagicTeacher.CombinedWare;

/// <summary>
/// 下载资源信息类，用于存放课件信息
/// </summary>
namespace Download
{
    /// <summary>
    /// 下载资源信息类
    /// </summary>
    public class DownloadInfo
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="sUrl">下载url</param>
        /// <param name="sFileName">保存文件名</param>
        /// <param name="sDescription">描述</param>
        public DownloadInfo(string sUrl, string sFileName, string sDescription = "")
        {
            // file is the full local path, not just a name. Builders pass the directory plus the
            // file name.
            url = sUrl;
            file = sFileName;
            description = sDescription;
        }
        /// <summary>
        /// 设置素材id、类型
        /// </summary>
        /// <param name="oLessonMaterialType">素材类型</param>
        /// <param name="sID">素材id</param>
        public void SetTypeAndID(string sID, LessonMaterialType oLessonMaterialType)
        {
            // Type and id are only set here. Until then they hold the enum default and null.
            lessonMaterialType = oLessonMaterialType;
            id = sID;
        }
        /// <summary>
        /// 素材Type
        /// </summary>
        public LessonMaterialType lessonMaterialType { get; private set; }
        /// <summary>
        /// 素材ID
        /// </summary>
        public string id { get; private set; }

        #region 原始Json数据
        /// <summary>
        /// 资源路径
        /// </summary>
        public string url { get; private set; }
        #endregion
        #region 整合后添加属性
        /// <summary>
        /// 文件在本地的总路径
        /// </summary>
        public string file
        {
            get;
            private set;
        }
        /// <summary>
        /// 资源信息描述
        /// </summary>
        public string description
        { 
            get;
            // Settable from outside so builders can relabel items they copy into their own queue.
            set; 
        }
        #endregion
    }
}
