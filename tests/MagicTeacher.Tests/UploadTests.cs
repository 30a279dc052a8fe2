/*
 * Tests Uploader.UploadFile against a local bucket folder under m_Root. The constructor points
 * QINIU_LOCAL_ROOT at a fresh temp folder, and Dispose restores the variable's old value and
 * deletes the folder. UploadFile returns a dictionary with the stored url under key 1 on success,
 * or an error message under key 2.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UploadManage;
using Xunit;

namespace MagicTeacher.Tests
{
    /// <summary>
    /// Uploads go through UploadManage.Uploader to the Qiniu replacement, which keeps the bucket
    /// in the folder named by QINIU_LOCAL_ROOT; each test points it at a fresh temp folder.
    /// </summary>
    public class UploadTests : IDisposable
    {
        private const string UrlPrefix = "http://res.example/";
        private readonly string m_Dir;
        private readonly string m_Root;
        private readonly string m_OldRoot;

        public UploadTests()
        {
            m_Dir = Path.Combine(Path.GetTempPath(), "UploadTests_" + Guid.NewGuid().ToString("N"));
            // The store root is not created here, so a refused upload can be seen to have written
            // nothing.
            m_Root = Path.Combine(m_Dir, "store");
            Directory.CreateDirectory(m_Dir);
            // The previous value is kept so Dispose can put it back.
            m_OldRoot = Environment.GetEnvironmentVariable("QINIU_LOCAL_ROOT");
            Environment.SetEnvironmentVariable("QINIU_LOCAL_ROOT", m_Root);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("QINIU_LOCAL_ROOT", m_OldRoot);
            Directory.Delete(m_Dir, true);
        }

        private string WriteSource(string sName, string sText)
        {
            string sPath = Path.Combine(m_Dir, sName);
            File.WriteAllText(sPath, sText);
            return sPath;
        }

        private string StoredPath(string sUrl)
        {
            // Maps a returned url to its stored file: the url minus UrlPrefix is the key, placed
            // under the example-bucket folder with '/' turned into the platform separator.
            return Path.Combine(m_Root, "example-bucket", sUrl.Substring(UrlPrefix.Length).Replace('/', Path.DirectorySeparatorChar));
        }

        [Fact]
        public void UploadFile_StoresUnderPrefixedKey_ReportsProgress_AndCoverReplacesTheOldFile()
        {
            string sFirst = WriteSource("design.pdf", "first version");
            string sReported = null;
            var oProgress = new List<long[]>();

            // Uploads with the key prefix "13800000000/", no overwrite and an empty old url,
            // collecting the reported url and each progress step.
            Dictionary<int, string> oFirst = Uploader.UploadFile(sFirst, "13800000000/", false, "",
                sUrl => sReported = sUrl, (lDone, lTotal) => oProgress.Add(new[] { lDone, lTotal }));

            string sFirstUrl = oFirst[1];
            Assert.False(oFirst.ContainsKey(2));
            Assert.Equal(sFirstUrl, sReported);
            // The key is the prefix, a 14-digit stamp, then the file name.
            Assert.Matches(@"^http://res\.example/13800000000/\d{14}/design\.pdf$", sFirstUrl);
            Assert.Equal("first version", File.ReadAllText(StoredPath(sFirstUrl)));
            // The last progress step reports all 13 bytes of "first version" done out of 13.
            Assert.Equal(new long[] { 13, 13 }, oProgress[oProgress.Count - 1]);
            File.Delete(sFirst);

            string sSecond = WriteSource("design2.pdf", "second version");
            // In overwrite mode with the first url, the new file is stored under its own key and
            // the old key's file is removed.
            Dictionary<int, string> oSecond = Uploader.UploadFile(sSecond, "13800000000/", true, sFirstUrl);

            Assert.Equal("second version", File.ReadAllText(StoredPath(oSecond[1])));
            Assert.False(File.Exists(StoredPath(sFirstUrl)));
        }

        [Fact]
        public void UploadFile_RefusesAnExtensionOutsideTheList_AndStoresNothing()
        {
            string sNotes = WriteSource("notes.txt", "text");

            Dictionary<int, string> oResult = Uploader.UploadFile(sNotes, "13800000000/");

            Assert.False(oResult.ContainsKey(1));
            // A refusal puts its message under key 2 and leaves key 1 unset.
            Assert.Equal("上传的资源有问题，请重新上传", oResult[2]);
            // The refusal comes before anything is written, so the store root is never created.
            Assert.False(Directory.Exists(m_Root));
        }
    }
}
