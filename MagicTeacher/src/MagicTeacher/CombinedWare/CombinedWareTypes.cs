/*
 * Shared types for combined courseware: two display modes, the numbered item state, and a success
 * and a failure callback type for each of add, edit, like and delete, each carrying the affected
 * beans. The second namespace holds the texts that mark how a download ended.
 */
using System.Collections.Generic;

namespace MagicTeacher.CombinedWare
{
    public enum CombindWareShowMode
    {
        OwnedMode,
        SharedMode
    }

    // 组合课件条目状态 1:可下载 2:下载中 3:已下载
    public enum eCombinedState
    {
        /// <summary>
        /// Because the values are explicit, casting the numbers 1 to 3 gives these members; 0 names
        /// no member.
        /// </summary>
        IsCacheModeType = 1,
        IsSyncModeType = 2,
        IsDldAllModeType = 3
    }

    public delegate void OnUpdateBookwareDelegate();

    public delegate void CombinedWareAdd_Success(List<CombinedWareBean> oWareBeans);
    public delegate void CombinedWareAdd_Failed(List<CombinedWareBean> oWareBeans);

    public delegate void CombinedWareEdit_Success(List<CombinedWareBean> oWareBeans, bool bShowAuditMsg);
    public delegate void CombinedWareEdit_Failed(List<CombinedWareBean> oWareBeans);

    public delegate void AfterSetCombinedwareFileOK(CombinedWareBean oWareBean, string sMsg, bool bNeedAudit);
    public delegate void AfterSetCombinedwareFile(CombinedWareBean oWareBean, string sMsg);

    public delegate void CombinedWareLike_Success(CombinedWareBean oWareBean);
    public delegate void CombinedWareLike_Failed(CombinedWareBean oWareBean);

    public delegate void CombinedWareDelete_Success();
    public delegate void CombinedWareDelete_Failed();

    public delegate void CombinedwareDetailsDelegate(string sWareId);
}

namespace MagicTeacher
{
    // 下载结束时的消息
    public static class DownloadEndMsg
    {
        /// <summary>
        /// These match the names of the Download.HttpConnectState members other than Downloading,
        /// so a state's ToString can be compared with them; All has no state of that name.
        /// </summary>
        public const string NotFound = "NotFound";
        public const string Error = "Error";
        public const string Stopped = "Stopped";
        public const string Success = "Success";
        public const string All = "All";
    }
}
