/*
 * Keeps the course catalog: books, each book's units and each unit's sections, parsed from a reply
 * whose type is "getCourseUnitList". The single instance is made on the first GetInstance call and
 * at that point loads GradeUnitList.json from the persistent data path. ReadServerJson later
 * replaces the catalog with a server reply. Every parse of a reply of that type writes it back to
 * the file, so the next start loads the latest catalog. Lookups scan linearly and return null when
 * nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LitJson;

namespace MagicTeacher.Models.Utils.Beans
{
	class BookInfoList
	{
		private List<BookBean> m_BookList;
		public static BookInfoList GetInstance()
		{
			if (s_BookInfoList == null)
			{
				s_BookInfoList = new BookInfoList();
			}
			return s_BookInfoList;
		}

		public BookBean GetBookBean(string sBookId)
		{
			// Reads through s_BookInfoList, which is this same object, since only GetInstance can
			// call the private constructor.
			for(int i=0;i<s_BookInfoList.m_BookList.Count;i++)
			{
				if (sBookId.Equals(s_BookInfoList.m_BookList[i].bookId))
				{
					return s_BookInfoList.m_BookList[i];
				}
			}
			return null;
		}

		private static BookInfoList s_BookInfoList;
		/// <summary>
		/// Comes from the last parsed reply, or is the seed value when the local file had no
		/// content.
		/// </summary>
		public string maxUpdateTime { private set; get; }
		private string m_FilePath;

		private BookInfoList()
		{
			m_BookList = new List<BookBean>();
			m_FilePath = BraneTor.EnvironmentPath.persistentDataPath + "\\bookFile\\GradeUnitList.json";
			ReadLocalGradeJson(m_FilePath);
		}

		private void ReadLocalGradeJson(string sPath)
		{
			string sContent = FileHelper.ReadText(sPath);
			if (!String.IsNullOrEmpty(sContent))
			{
				LitJson.JsonData dataArray = LitJson.JsonMapper.ToObject(sContent);
				ReadGradeJson(dataArray);
			}
			else
			{
				maxUpdateTime = "0000-00-00 00:00:00";
			}
		}

		public void ReadServerJson(LitJson.JsonData oJD)
		{
			// Clearing first makes a reply replace the catalog rather than add to it. A reply of
			// another type leaves the list empty.
			m_BookList.Clear();
			ReadGradeJson(oJD);
		}

		private void ReadGradeJson(LitJson.JsonData oJD)
		{
			//Json data parse
			if (oJD["type"].ToString().Equals("getCourseUnitList"))
			{
				// A non-zero code skips parsing, but the reply is still written to the catalog
				// file below.
				if (oJD["code"].ToString().Equals("0"))
				{
					LitJson.JsonData gradeVolumes = oJD["data"]["list"]["gradeVolumes"];
					maxUpdateTime = oJD["data"]["maxUpdateTime"].ToString();
					for(int i=0;i<gradeVolumes.Count;i++)
					{
						string bookId = gradeVolumes[i]["bookId"].ToString();
						string bookName = gradeVolumes[i]["name"].ToString();
						AddBook(new BookBean(bookId, bookName));
					}
					// Units are found per book as unitLists[bookId], and sections as
					// subsectionLists[unitId] only when both exist; book "B1" with unit "U3" reads
					// unitLists.B1, then subsectionLists.U3.
					bool bContainSection = oJD["data"]["list"].Contains("subsectionLists");
					for (int i = 0; i < m_BookList.Count; i++)
					{
						string bookId = m_BookList[i].bookId;
						LitJson.JsonData unitList = oJD["data"]["list"]["unitLists"][bookId];

						for (int j = 0; j < unitList.Count; j++)
						{
							string sUnitId = unitList[j]["unitId"].ToString();
							string sUnitName = unitList[j]["name"].ToString();
							UnitBean oUnit = new UnitBean(sUnitId, sUnitName);
							m_BookList[i].AddUnit(oUnit);
							if(bContainSection && oJD["data"]["list"]["subsectionLists"].Contains(oUnit.unitId))
							{
								DoAddSections(oUnit, oJD["data"]["list"]["subsectionLists"]);
							}
						}
					}
				}

				//and save to the local dir
				FileHelper.WriteText(m_FilePath, oJD.ToJson());
			}
		}

		private void DoAddSections(UnitBean oUnit, LitJson.JsonData oJd)
		{
			LitJson.JsonData datas = oJd[oUnit.unitId];
			for (int i = 0; i < datas.Count; i++)
			{
				string sSectionID = datas[i]["sectionId"].ToString();
				string sSectionTitle = datas[i]["sectionTitle"].ToString();
				string sKnowledgeTitle = datas[i]["knowledgeTitle"].ToString();
				SectionBean oSection = new SectionBean(sSectionID, sSectionTitle, sKnowledgeTitle);
				oUnit.AddSection(oSection);
			}
		}

		private void AddBook(BookBean oBook)
		{
			m_BookList.Add(oBook);
		}

		/// <summary>
		/// Unlike GetBookBean, this scans the whole list without stopping, so it returns the last
		/// book with the id, or null.
		/// </summary>
		public BookBean GetCurUnitBean(string sBookID)
		{
			BookBean oBook = null;
			for (int i = 0; i < m_BookList.Count; i++)
			{
				if (sBookID.Equals(m_BookList[i].bookId))
				{
					oBook = m_BookList[i];
				}
			}
			return oBook;
		}

		public List<BookBean> bookList
		{
			get { return m_BookList; }
		}

		/// <summary>
		/// Returns the first book whose units include sUnitId, or null; GetUnitBean does the same
		/// scan but returns the unit itself.
		/// </summary>
		public BookBean GetBookOfChapter(string sUnitId)
		{
			for(int i=0;i<m_BookList.Count;i++)
			{
				BookBean oBook = m_BookList[i];
				for(int j=0;j<oBook.unitList.Count;j++)
				{
					if(oBook.unitList[j].unitId.Equals(sUnitId))
					{
						return oBook;
					}
				}
			}
			return null;
		}

		public UnitBean GetUnitBean(string sUnitId)
		{
			for (int i = 0; i < m_BookList.Count; i++)
			{
				BookBean oBook = m_BookList[i];
				for (int j = 0; j < oBook.unitList.Count; j++)
				{
					if (oBook.unitList[j].unitId.Equals(sUnitId))
					{
						return oBook.unitList[j];
					}
				}
			}
			return null;
		}
	}
}
