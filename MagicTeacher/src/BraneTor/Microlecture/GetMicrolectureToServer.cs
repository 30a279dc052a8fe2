/*
 * Keeps the microlecture book data in MicrolectureContainer up to date with the server.
 * PrepareData loads the saved config, then posts a signed getMicroConfig request carrying the
 * container's highest version id. If the reply has code 0 and a newer maxId, the reply is loaded
 * into the container and each valid updated book is downloaded; the reply is saved as the config
 * only when all of those downloads arrive. Every other reply, and the end of the downloads, leads
 * to LoadFromLocalFile, which loads each valid book's file and raises OnMicrolectureDataEnd.
 */
using System;
using System.IO;
using System.Collections.Generic;
using LitJson;

using Download;
using MagicTeacher.Microlecture;

namespace BraneTor.Microlecture
{
    internal class GetMicrolectureToServer : IClientPost
    {
        public delegate void MicrolectureDataEnd();
        
        private MicrolectureDataEnd m_MicrolectureDataEnd;
        private string m_Url;
        /// <summary>
        /// Keeps the raw server reply so that SaveBookInfo can store it as the new config once the
        /// downloads finish.
        /// </summary>
        private string m_ResponData;

        private DownloadManager m_DownloadManager;
        private List<DownloadTextResult> m_DownloadTextResults;

        /// <summary>
        /// Counts only valid updated books; DoDownloadEnd compares the number of callbacks received
        /// against it.
        /// </summary>
        private int m_BookCount;
        private int m_DownBookNum;

        private MicrolectureContainer m_DataCntr;
        private bool m_HasUpdate;

        private static GetMicrolectureToServer s_Instance;    

        public static GetMicrolectureToServer Instance
        {
            get
            {
                if (s_Instance == null)
                {
                    s_Instance = new GetMicrolectureToServer();
                }
                return s_Instance;
            }
        }
        /// <summary>
        /// Uses the same compare-and-swap retry as the courseware class: a change is stored only if
        /// no other thread changed the field in between.
        /// </summary>
        public event MicrolectureDataEnd OnMicrolectureDataEnd
        {
            add
            {
                MicrolectureDataEnd mdataEnd = this.m_MicrolectureDataEnd;
                MicrolectureDataEnd mdataEnd2;
                do
                {
                    mdataEnd2 = mdataEnd;
                    MicrolectureDataEnd value2 = (MicrolectureDataEnd)Delegate.Combine(mdataEnd2, value);
                    mdataEnd = System.Threading.Interlocked.CompareExchange<MicrolectureDataEnd>(ref this.m_MicrolectureDataEnd, value2, mdataEnd2);
                }
                while (mdataEnd != mdataEnd2);
            }
            remove
            {
                MicrolectureDataEnd mdataEnd = this.m_MicrolectureDataEnd;
                MicrolectureDataEnd mdataEnd2;
                do
                {
                    mdataEnd2 = mdataEnd;
                    MicrolectureDataEnd value2 = (MicrolectureDataEnd)Delegate.Remove(mdataEnd2, value);
                    mdataEnd = System.Threading.Interlocked.CompareExchange<MicrolectureDataEnd>(ref this.m_MicrolectureDataEnd, value2, mdataEnd2);
                }
                while (mdataEnd != mdataEnd2);
            }
        }

        private GetMicrolectureToServer()
        {
            m_DataCntr = MicrolectureContainer.Instance;
            m_DownloadManager = new DownloadManager();
            m_DownloadTextResults = new List<DownloadTextResult>();
        }

        public void PrepareData()
        {
            // The saved config must be loaded first, so that GetMaxVersionID sends the newest
            // version already known.
            LoadBookInfoFromLocalFile();
            GetUpdateInfoFromServer();
        }

        private void GetUpdateInfoFromServer()
        {
            m_ResponData = "";

            JsonData postparam = new JsonData();
            postparam["type"] = "getMicroConfig";
            postparam["maxId"] = m_DataCntr.GetMaxVersionID();
            // The parameters are passed by ref, and the returned value is what SendMsg posts.
            string sig = SignatureCtrl.GetSignature(ref postparam);
            m_Url = ChangeToServerUrl.GetUrlForMicrolecture();
            ClientToServer.Instance.SendMsg(m_Url, sig, this);
        }

        public void ClientPostResult(string sRes)
        {
            this.m_ResponData = sRes;
            m_HasUpdate = false;
            if (!string.IsNullOrEmpty(sRes))
            {
                JsonData jd = null;
                try
                {
                    jd = JsonMapper.ToObject(sRes);
                }
                catch (Exception)
                {
                    jd = null;
                }
                if (jd == null)
                {
                    // An unparseable response falls back to local files, which raises the end event.
                    LoadFromLocalFile();
                    return;
                }
                // Example: with a saved maximum of 5, a server maxId of 7 starts an update, while
                // a maxId of 5 or 0 only reloads the local files.
                if (jd["code"].ToString() == "0")
                {
                    // The explicit cast needs maxId to be a JSON integer.
                    int maxId = (int)jd["data"]["maxId"];
                    if (maxId != 0 && maxId > m_DataCntr.GetMaxVersionID())
                    {
                        LoadBookInfoFromNetwork(jd);
                        DownloadBookJsonData();
                        // This is set after the downloads start, so when DownloadBookJsonData has
                        // already run the local load, the check below does not run it a second
                        // time.
                        m_HasUpdate = true;
                    }
                }
                else
                {
                    string msg = (string)jd["msg"];
                    // A non-zero code shows the server message and then falls through to the local
                    // load.
                    PromptingUser.Instance.ShowImageLine(msg, 3f, null);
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
            // Clearing drops the results of an earlier update, so TrueForAll looks only at this
            // round.
            m_DownloadTextResults.Clear();
            List<MicrolectureBookBean> updatedBooks = m_DataCntr.GetUpdatedBooks();
            for (int i = 0; i < updatedBooks.Count; i++)
            {
                if (updatedBooks[i].isValid)
                {
                    m_BookCount++;
                }
            }
            for (int j = 0; j < updatedBooks.Count; j++)
            {
                MicrolectureBookBean microlectureBookBean = updatedBooks[j];
                if (microlectureBookBean.isValid)
                {
                    DownloadTextResult item = new DownloadTextResult();
                    item.key = microlectureBookBean.bookId;
                    m_DownloadTextResults.Add(item);
                    // Each book's text is written to the file given by GetBookConfigFile and also
                    // kept in its result.
                    m_DownloadManager.StartHttpGetString(microlectureBookBean.url, m_DataCntr.GetBookConfigFile(microlectureBookBean), item, new DownloadEnd(DoDownloadEnd));
                }
            }
            // If every updated book is invalid, no callback will come, so the new config is saved
            // and the local load runs here. The same holds with no updated books at all.
            if (m_BookCount == 0)
            {
                m_DataCntr.SaveBookInfo(this.m_ResponData);
                LoadFromLocalFile();
            }
        }

        private void DoDownloadEnd(string sMsg)
        {
            m_DownBookNum++;
            // Waits until every valid book has called back, failed ones included. For example, if
            // the second of 3 books fails, the config is not saved, but the local load still runs.
            if (m_DownBookNum != m_BookCount)
            {
                return;
            }
            // The new config is saved only when every book arrived, so the next start asks for a
            // failed one again. Then every valid book is read from disk, the fresh ones included.
            if (m_DownloadTextResults.TrueForAll(oResult => oResult.value != null))
            {
                m_DataCntr.SaveBookInfo(this.m_ResponData);
            }
            LoadFromLocalFile();
        }

        private void LoadBookInfoFromLocalFile()
        {
            string configFile = m_DataCntr.GetConfigFile();
            // Without a saved config, nothing is loaded into the container here.
            if (FileHelper.FileExists(configFile))
            {
                string sJson = FileHelper.ReadText(configFile);
                JsonData oNewBookInfo = JsonMapper.ToObject(sJson);
                m_DataCntr.LoadBookInfo(oNewBookInfo, false);
            }
        }
        
        private void LoadBookInfoFromNetwork(JsonData oNewBookInfo)
        {
            m_DataCntr.LoadBookInfo(oNewBookInfo, true);
        }

        private void LoadFromLocalFile()
        {
            // Reads every valid book's file, even books that were not part of this update; missing
            // files are skipped.
            List<MicrolectureBookBean> allVaildBook = m_DataCntr.GetAllVaildBook();
            for (int i = 0; i < allVaildBook.Count; i++)
            {
                string bookConfigFile = m_DataCntr.GetBookConfigFile(allVaildBook[i]);
                if (System.IO.File.Exists(bookConfigFile))
                {
                    string sJson = FileHelper.ReadText(bookConfigFile);
                    JsonData jd = JsonMapper.ToObject(sJson);
                    if (jd != null)
                    {
                        m_DataCntr.LoadOneBook(allVaildBook[i].bookId, jd);
                    }
                }
            }
            // With downloads pending, this runs only after the last callback; on every other path
            // of ClientPostResult it runs right away.
            if (m_MicrolectureDataEnd != null)
            {
                m_MicrolectureDataEnd();
            }
        }
    }
}
