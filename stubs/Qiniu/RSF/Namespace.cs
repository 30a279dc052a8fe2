// Stand-in for the Qiniu cloud storage SDK, which is not served here: a small working replacement
// that keeps the "bucket" in a local folder (setting QINIU_LOCAL_ROOT, default <temp>/QiniuLocal),
// with the types and members UploadManage uses.

namespace Qiniu.RSF
{
    /// <summary>
    /// The SDK's listing namespace. UploadManage imports it but takes nothing from it.
    /// </summary>
    internal static class NamespaceMarker
    {
    }
}
