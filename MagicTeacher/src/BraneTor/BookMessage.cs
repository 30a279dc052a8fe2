/*
 * Keeps the book and courseware catalog as a singleton, with two dictionaries of BookInfo keyed by
 * book id: one filled from server downloads, one from files in the bookFile directory. m_IsLocal
 * chooses which of them every lookup reads. AddBookVerInfo builds the sorted list of book ids and
 * URLs and clears the server dictionary, so books added before it are dropped. LoadLocalBookMsg
 * reads book.json and then each <id>.json, while AddBookMessage takes one downloaded book. Both
 * paths end in WriteOneBookInfo, which turns a book's chapters object into chapter units and
 * CoursewareBean entries.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BraneTor;
using BraneTor.Microlecture;
using LitJson;
using MagicTeacher.Models.Utils.Beans;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

#endregion

namespace BraneTor
{
	/**
     * 书本信息
     **/
	public class BookMessage
	{
		/// <summary>
		/// Book ids with their download URLs, sorted by BookVersionInfo.CompareTo; LoadCourseware
		/// and the courseware downloader both walk this list.
		/// </summary>
		public List<BookVersionInfo> bookVerInfoList { get; private set; }

		/// <summary>
		/// Created on first access; the null check and the assignment are not locked.
		/// </summary>
		public static BookMessage Instance
		{
			get
			{
				if (s_Instance == null)
				{
					s_Instance = new BookMessage();
				}
				return s_Instance;
			}
		}

		/// <summary>
		/// Set to true by LoadLocalBookMsg in local mode, and no method of this class sets it back
		/// to false; it picks the dictionary that every lookup reads.
		/// </summary>
		private bool m_IsLocal;
		// 书本章节信息
		private Dictionary<string, BookInfo> bookAllMessageDic;
		/// <summary>
		/// Filled from files under the book directory. Add throws on a repeated book id, and
		/// AddBookVerInfo does not clear this dictionary.
		/// </summary>
		private Dictionary<string, BookInfo> localBookAllMessageDic;
		private static BookMessage s_Instance;

		private BookMessage()
		{
			bookVerInfoList = new List<BookVersionInfo>();
			bookAllMessageDic = new Dictionary<string, BookInfo>();
			localBookAllMessageDic = new Dictionary<string, BookInfo>();
		}

		/// <summary>
		/// 获取全部书本信息
		/// </summary>
		public Dictionary<string, BookInfo> GetBookAllMessageDic()
		{
			return m_IsLocal ? localBookAllMessageDic : bookAllMessageDic;
		}

		//获取一本书的信息
		public BookInfo GetBookInfo(string sBookId)
		{
			return GetBookAllMessageDic().ContainsKey(sBookId) ? GetBookAllMessageDic()[sBookId] : null;
		}

		//获取书本的显示信息
		public List<BookBean> GetBookBeanList()
		{
			var list = new List<BookBean>();
			var dicTemp = GetBookAllMessageDic();
			foreach (var val in dicTemp)
			{
				// Books that have no bean in BookInfoList are left out, so the list can be shorter
				// than the dictionary.
				var oTemp = BookInfoList.GetInstance().GetBookBean(val.Key);
				if (oTemp != null)
				{
					list.Add(oTemp);
				}
			}

			return list;
		}

		/// <summary>
		/// 根据课件ID 获取 CoursewareBean
		/// </summary>
		public CoursewareBean GetCourseware(string sCoursewareID)
		{
			CoursewareBean oTemp = null;
			var oBookInfoList = GetBookAllMessageDic();
			BookInfo oBookInfo;
			// Returns the first match in dictionary enumeration order, or null when no book has
			// the id. Each miss overwrites oTemp with null, so only the break keeps a hit.
			foreach (var val in oBookInfoList)
			{
				oBookInfo = val.Value;
				oTemp = oBookInfo.GetCoursewareBean(sCoursewareID);
				if (oTemp != null)
				{
					break;
				}
			}

			return oTemp;
		}

		/// <summary>
		/// 添加活动的版本
		/// </summary>
		public int AddBookVerInfo(JsonData jd)
		{
			// Each element needs pub_name, used as the book id, and pub_url; a missing key throws
			// after the list has already been cleared.
			bookVerInfoList.Clear();
			for (var i = 0; i < jd.Count; i++)
			{
				bookVerInfoList.Add(new BookVersionInfo(jd[i]["pub_name"].ToString(), jd[i]["pub_url"].ToString()));
			}

			// Sorting goes through BookInfoHelper.CompareBookID. Clearing the server dictionary
			// drops books from an earlier list before the new downloads arrive.
			bookVerInfoList.Sort();
			bookAllMessageDic.Clear();

			// Callers compare this count with jd.Count before they start downloading.
			return bookVerInfoList.Count;
		}

		/// <summary>
		/// 处理书本信息
		/// </summary>
		public void AddBookMessage(JsonData jd, string s_BookID)
		{
			//服务器下载下来的资源， 不读取本地的资源
			if (bookAllMessageDic.ContainsKey(s_BookID))
			{
				// Removing the entry first lets a fresh download replace it, because
				// bookAllMessageDicAdd keeps a key that already exists.
				bookAllMessageDic.Remove(s_BookID);
			}

			WriteOneBookInfo(jd, s_BookID, false);
		}

		/// <summary>
		/// 获取书目录
		/// </summary>
		public string GetBookDirectoryPath()
		{
			return EnvironmentPath.persistentDataPath + "/bookFile/";
		}

		public void LoadLocalBookMsg()
		{
			if (StartNetworkingSorting.Instance.isLocalMode)
			{
				m_IsLocal = true;
			}

			var url = GetBookDirectoryPath() + "book.json";

			// Without book.json nothing is loaded, and both dictionaries stay as they were.
			if (!FileHelper.FileExists(url))
			{
				return;
			}
			{
				var str = FileHelper.ReadText(url);
				var oJD = JsonMapper.ToObject(str);
				// Rebuilds the version list, which also clears the server dictionary, then reads
				// each listed book into the local dictionary.
				Instance.AddBookVerInfo(oJD);
				LoadCourseware();
			}
		}

		/// <summary>
		/// 加载课件
		/// </summary>
		private void LoadCourseware()
		{
			for (var i = 0; i < Instance.bookVerInfoList.Count; i++)
			{
				//这个才是返回到服务器的书本ID
				var sBookId = Instance.bookVerInfoList[i].mBookID;
				AddBookLocalMessage(sBookId);
			}
		}

		private void AddBookLocalMessage(string s_BookID)
		{
			// A book listed in book.json whose <id>.json file is missing is skipped silently.
			var sFilePath = GetBookDirectoryPath() + s_BookID + ".json";
			if (File.Exists(sFilePath))
			{
				var str = FileHelper.ReadText(sFilePath);
				var oJD = JsonMapper.ToObject(str);
				WriteOneBookInfo(oJD, s_BookID, true);
			}
		}

		private void WriteOneBookInfo(JsonData oJD, string sBookId, bool bIsLocal)
		{
			// bookName, bookId and timestamp must all exist. The dictionary key is the caller's
			// sBookId, while the beans get the file's own bookId through SetInitValue.
			var sBookName = oJD["bookName"].ToString();
			var sID = oJD["bookId"].ToString();
			var sTimeStamp = oJD["timestamp"].ToString();
			var oBookInfo = new BookInfo(sBookName, sID, sTimeStamp);

			var sJson = oJD["chapters"].ToJson();
			// chapters is a JSON object. Newtonsoft supplies its property names, and
			// listKey[index] pairs each name with LitJson's chapters[index], which holds only
			// while both keep the file's key order.
			var oJOjb = JsonConvert.DeserializeObject(sJson) as JObject;
			var chapterCount = oJD["chapters"].Count;
			var listKey = new List<string>(chapterCount);
			foreach (var item in oJOjb.Properties().ToArray())
			{
				var key = item.Name;
				listKey.Add(key);
			}
			for (var index = 0; index < oJD["chapters"].Count; index++)
			{
				var nCoursewareCountIn = 0;
				var capter = new CoursewareUnitBean(oJD["chapters"][index]["capterName"].ToString(),
					listKey[index]);
				//给数据赋值
				for (var j = 0; j < oJD["chapters"][index].Count - 1; j++)
				{
					if (oJD["chapters"][index][j].ToJson().Equals("[]"))
					{
						continue;
					}
					nCoursewareCountIn++;
					var nameMsg = oJD["chapters"][index][j]["nameMsg"].ToString();
					var sceneID = oJD["chapters"][index][j]["sceneID"].ToString();
					var AR = oJD["chapters"][index][j]["AR"].ToString();
					// Only the exact text true counts as true; text such as True, 1 or an empty
					// value gives false. The same holds for every flag below.
					var isAr = AR.Equals("true");

					var isEasyAR = "false";
					var isCamera = "false";

					// If isEasyAR is missing, both flags stay false. If only isCamera is missing,
					// isEasyAR keeps the value already read.
					try
					{
						isEasyAR = oJD["chapters"][index][j]["isEasyAR"].ToString();
						isCamera = oJD["chapters"][index][j]["isCamera"].ToString();
					}
					catch
					{
					}

					var isEasyARBool = isEasyAR.Equals("true");
					var isCameraAr = isCamera.Equals("true");

					//是否为视频课件
					var isVideo = oJD["chapters"][index][j]["isVideo"].ToString();
					var isVideoBool = isVideo.Equals("true");

					var isFree = oJD["chapters"][index][j]["isFree"].ToString();
					var isFreeBool = isFree.Equals("true");

					var page = oJD["chapters"][index][j]["page"].ToString();
					var url = oJD["chapters"][index][j]["url"].ToString();
					// versionNum and order must be integer text, or int.Parse throws and the whole
					// book fails to load.
					var versionNum = int.Parse(oJD["chapters"][index][j]["versionNum"].ToString());

					var order = int.Parse(oJD["chapters"][index][j]["order"].ToString());

					var chapterItem = oJD["chapters"][index][j];

					// These fields are optional: ReadChaptersJson gives an empty string when a key
					// is absent or null.
					var realCode = ReadChaptersJson(chapterItem, "realCode");
					var qnumber = ReadChaptersJson(chapterItem, "qnumber");
					var keyword = ReadChaptersJson(chapterItem, "keyword");
					var icon = ReadChaptersJson(chapterItem, "icon");
					var isPerfectStr = ReadChaptersJson(chapterItem, "isPerfect");
					var isPerfect = isPerfectStr.Equals("true");
					var resId = -1;
					var resIdStr = ReadChaptersJson(chapterItem, "resId");
					// Example: an absent value gives -1, abc fails TryParse and is reset to -1,
					// and 42 gives 42.
					if (!string.IsNullOrEmpty(resIdStr) && !int.TryParse(resIdStr, out resId))
					{
						resId = -1;
					}
					var resUrl = ReadChaptersJson(chapterItem, "resUrl");

					var isNew = false;
					var isNewStr = ReadChaptersJson(chapterItem, "isNew");
					if (!string.IsNullOrEmpty(isNewStr))
					{
						isNew = isNewStr.Equals("true");
					}

					var schemer = ReadChaptersJson(chapterItem, "schemer");
					var instance = ReadChaptersJson(chapterItem, "instance");
					var instance2 = ReadChaptersJson(chapterItem, "instance2");


					var ourceInfo = new CoursewareBean(nameMsg, sceneID, isAr, isEasyARBool, isCameraAr, page, url,
						versionNum, order, isVideoBool, isFreeBool, realCode);

					// The tag fields are read only when knowledgeTitle exists, and then every tag
					// key must exist too.
					if(oJD["chapters"][index][j].Contains("knowledgeTitle"))
						DoAddSpecialTags(ourceInfo, oJD["chapters"][index][j]);

					ourceInfo.SetNewVariable(qnumber, keyword, icon, isPerfect, resId, resUrl, isNew);
					ourceInfo.SetNewVariable2(schemer, instance, instance2);

					ourceInfo.SetInitValue(sID);
					// Each bean goes both into the book's flat list, which GetCourseware searches,
					// and into its chapter.
					oBookInfo.GetCoursewareBeanList().Add(ourceInfo);
					capter.CoursewareBeanAdd(ourceInfo);
				}
				oBookInfo.SetCapterMsg(oJD["chapters"][index]["capterName"].ToString(), nCoursewareCountIn, capter);
			}

			if (bIsLocal)
			{
				localBookAllMessageDic.Add(sBookId, oBookInfo);
			}
			else
			{
				bookAllMessageDicAdd(sBookId, oBookInfo);
			}
		}

		private void DoAddSpecialTags(CoursewareBean oBean, JsonData oJD)
		{
			oBean.isArithmetic = oJD["arithmeticTag"].ToString().Equals("true");
			oBean.isPrinciple = oJD["principleTag"].ToString().Equals("true");
			oBean.isSpaceConcept = oJD["spaceConceptTag"].ToString().Equals("true");
			oBean.isFunPractice = oJD["funPracticeTag"].ToString().Equals("true");
			oBean.is3D = oJD["3DTag"].ToString().Equals("true");
			oBean.isGame = oJD["gameTag"].ToString().Equals("true");
			oBean.isInteraction = oJD["interactionTag"].ToString().Equals("true");
			oBean.subSectionTitle = oJD["subSectionTitle"].ToString();
			oBean.knowledgeTitle = oJD["knowledgeTitle"].ToString();
		}

		/// <summary>
		/// Keeps the first BookInfo stored under a key and ignores any exception.
		/// </summary>
		private void bookAllMessageDicAdd(string key, BookInfo oBookInfo)
		{
			try
			{
				if (!bookAllMessageDic.ContainsKey(key))
				{
					bookAllMessageDic.Add(key, oBookInfo);
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Returns an empty string, never null, for a null item or for a key that is missing or
		/// null.
		/// </summary>
		private string ReadChaptersJson(JsonData jd, string sKey)
		{
			var sRes = "";
			if (jd != null && jd.Contains(sKey) && jd[sKey] != null)
			{
				sRes = jd[sKey].ToString();
			}

			return sRes;
		}
	}

	public class BookVersionInfo : IComparable
	{
		public string mBookID;
		public string mUrl;

		public BookVersionInfo(string bookID, string url)
		{
			mBookID = bookID;
			mUrl = url;
		}

		/// <summary>
		/// Objects of any other type compare as equal, which leaves their sort order unspecified.
		/// </summary>
		public int CompareTo(object obj)
		{
			var result = 0;
			if (obj is BookVersionInfo)
			{
				result = BookInfoHelper.CompareBookID(mBookID, ((BookVersionInfo)obj).mBookID);
			}

			return result;
		}
	}

}
