/*
 * Keeps companion PPT data current: it loads the saved config into the container, then either
 * reads local book files directly or asks the server for a config newer than the cached maxId. A
 * newer reply is loaded into the container, every valid updated book is downloaded, and once all
 * downloads have ended the reply is saved as the config if none failed. Every path ends in
 * LoadFromLocalFile, which reads the book files present on disk and raises OnPptDataEnd.
 */
using System;
using System.Collections.Generic;
using System.IO;

using BraneTor;
using Download;
using LitJson;

namespace MagicTeacher.CompanionPPT
{
    class CompanionPptToServer : IClientPost
    {
        public delegate void PptDataEnd();

        public event PptDataEnd OnPptDataEnd;

        private string m_Url;
        /// <summary>
        /// Raw text of the last reply, kept until downloads finish so it can be saved as the
        /// config.
        /// </summary>
        private string m_ResponData;
        private DownloadManager m_DownloadManager;

        /// <summary>
        /// One result per started download, keyed by book id; a null value after completion marks a
        /// book that did not arrive.
        /// </summary>
        private List<DownloadTextResult> m_DownloadTextResults; 

        /// <summary>
        /// Downloads expected and downloads ended in the current update.
        /// </summary>
        private int m_BookCount;
        private int m_DownBookNum;

        private static CompanionPptToServer s_Instance;

        private CompanionPptContainer m_DataCntr;

        /// <summary>
        /// Set when the reply started downloads; it keeps ClientPostResult from calling
        /// LoadFromLocalFile, leaving that to DoDownloadEnd.
        /// </summary>
        private bool m_HasUpdate;

        public static CompanionPptToServer Instance
        {
            get
            {
                if (s_Instance == null)
                {
                    s_Instance = new CompanionPptToServer();
                }

                return s_Instance;
            }
        }

        private CompanionPptToServer()
        {
            m_DataCntr = CompanionPptContainer.Instance;

            m_DownloadManager = new DownloadManager();

            m_DownloadTextResults = new List<DownloadTextResult>();
        }

        public void PrepareData()
        {
            // The saved config is loaded first in both modes, so the container's maxId and book
            // list come from it.
            LoadBookInfoFromLocalFile();

            if (StartNetworkingSorting.Instance.isLocalMode)
            {
                LoadFromLocalFile();

                if (this.OnPptDataEnd != null)
                {
                    this.OnPptDataEnd();
                }
            }
            else
            {
                GetUpdateInfoFromServer();
            }
        }

        private void GetUpdateInfoFromServer()
        {
            // The request's maxId is the container's cached version; ClientPostResult treats only
            // a larger one as an update.
            m_ResponData = "";
            JsonData jsonData = new JsonData();
            jsonData["type"] = "getCoursePptConfig";
            jsonData["maxId"] = m_DataCntr.GetMaxVersionID();
            string JsonStr = SignatureCtrl.GetSignature(ref jsonData);
            m_Url = ChangeToServerUrl.GetUrlForCompanionPPT();
            ClientToServer.Instance.SendMsg(m_Url, JsonStr, this);
        }

        /// <summary>
        /// Any reply without a newer version (empty, error code, maxId 0 or not above the cache)
        /// falls back to local files. A reply that fails to parse also loads from local files.
        /// </summary>
        public void ClientPostResult(string sRes)
        {
            m_ResponData = sRes;
            m_HasUpdate = false;
            if (!string.IsNullOrEmpty(sRes))
            {
                JsonData oJsonData = null;
                try
                {
                    oJsonData = JsonMapper.ToObject(sRes);
                }
                catch (Exception e)
                {
                    oJsonData = null;
                }
                if (oJsonData == null)
                {
                    LoadFromLocalFile();
                    return;
                }

                string sCode = oJsonData["code"].ToString();

                if (sCode == "0")
                {
                    int nMaxVersion = (int)oJsonData["data"]["maxId"];

                    // Example: with the cache at 5, a reply maxId of 7 loads the new config and
                    // starts downloads; a reply maxId of 5 or 0 does not.
                    if (nMaxVersion != 0 && nMaxVersion > m_DataCntr.GetMaxVersionID())
                    {
                        LoadBookInfoFromNetwork(oJsonData);
                        DownloadBookJsonData();
                        // With zero valid updated books no download will call back, so the flow
                        // finishes within this method.
                        m_HasUpdate = m_BookCount > 0;
                        // The raw reply becomes the new config file, so the next start reads the
                        // new version; with books to fetch, that waits until all of them arrive.
                        if (!m_HasUpdate)
                        {
                            m_DataCntr.SaveBookInfo(m_ResponData);
                        }
                    }
                }
                else
                {
                    string sMsg = (string)oJsonData["msg"];
                    PromptingUser.Instance.ShowImageLine(sMsg, 3);
                }
            }

            if (!m_HasUpdate)
            {
                LoadFromLocalFile();
            }
        }

        private void DownloadBookJsonData()
        {
            m_DownBookNum = 0;
            m_BookCount = 0;
            m_DownloadTextResults.Clear();

            List<CompanionPptBookBean> booksInfo = m_DataCntr.GetUpdatedBooks();

            // Valid books are counted in a separate first loop, so the total is final before any
            // download starts and an early completion compares against the full count.
            for (int i = 0; i < booksInfo.Count; ++i)
            {
                if (booksInfo[i].isValid)
                {
                    m_BookCount++;
                }
            }

            for (int i = 0; i < booksInfo.Count; ++i)
            {
                CompanionPptBookBean bookBean = booksInfo[i];

                if (bookBean.isValid)
                {
                    DownloadTextResult ret = new DownloadTextResult();
                    ret.key = bookBean.bookId;
                    m_DownloadTextResults.Add(ret);
                    // Each valid book's text is fetched into its own config file path, with
                    // DoDownloadEnd called when it ends.
                    m_DownloadManager.StartHttpGetString(bookBean.url, m_DataCntr.GetBookConfigFile(bookBean), ret,
                        new DownloadEnd(DoDownloadEnd));
                }
            }
        }

        private void DoDownloadEnd(string sMsg)
        {
            // Counts every ended download, successful or not; only the last one, reaching
            // m_BookCount, saves and loads.
            m_DownBookNum++;
            if (m_DownBookNum == m_BookCount)
            {
                // A failed book keeps the old version, so the next start fetches it again.
                if (m_DownloadTextResults.TrueForAll(oResult => oResult.value != null))
                {
                    m_DataCntr.SaveBookInfo(m_ResponData);
                }
                // Runs whether or not every book arrived, so a book without a result is read from
                // whatever file is on disk.
                LoadFromLocalFile();
            }
        }

        private void LoadBookInfoFromLocalFile()
        {
            string file = m_DataCntr.GetConfigFile();

            if (FileHelper.FileExists(file))
            {
                string sData = FileHelper.ReadText(file);
                JsonData oJsonData = JsonMapper.ToObject(sData);

                // The false argument here, against true in LoadBookInfoFromNetwork, is the only
                // difference between the two loads.
                m_DataCntr.LoadBookInfo(oJsonData, false);
            }
        }

        private void LoadBookInfoFromNetwork(JsonData oNewBookInfo)
        {
            m_DataCntr.LoadBookInfo(oNewBookInfo, true);
        }

        private void LoadFromLocalFile()
        {
            // Books without a file on disk are skipped; the event is raised even if none were
            // loaded.
            List<CompanionPptBookBean> listValidBook = m_DataCntr.GetAllVaildBook();

            for (int i = 0; i < listValidBook.Count; i++)
            {
                string sFile = m_DataCntr.GetBookConfigFile(listValidBook[i]);

                if (File.Exists(sFile))
                {
                    string sData = FileHelper.ReadText(sFile);
                    JsonData oJsonData = JsonMapper.ToObject(sData);
                    m_DataCntr.LoadOneBook(listValidBook[i].bookId, oJsonData);
                }
            }

            if (this.OnPptDataEnd != null)
            {
                this.OnPptDataEnd();
            }
        }
    }
}
