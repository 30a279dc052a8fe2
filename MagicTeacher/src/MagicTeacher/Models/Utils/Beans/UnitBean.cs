/*
 * Holds one unit's id and name and its sections, kept in the order AddSection added them.
 */
using System;
using System.Collections.Generic;

namespace MagicTeacher.Models.Utils.Beans
{
	public class UnitBean
	{
		private List<SectionBean> m_SectionList;

		public UnitBean(string sId, string sName)
		{
			unitId = sId;
			unitName = sName;
			m_SectionList = new List<SectionBean>();
		}

		public void AddSection(SectionBean oSection)
		{
			m_SectionList.Add(oSection);
		}

		/// <summary>
		/// Linear scan that stops at the first section with that id; returns null when none matches
		/// or the list is empty.
		/// </summary>
		public SectionBean GetSectionBean(string sSectionId)
		{
			SectionBean oSectionBean = null;
			for(int i=0;i<m_SectionList.Count;i++)
			{
				if (m_SectionList[i].sectionId.Equals(sSectionId))
				{
					oSectionBean = m_SectionList[i];
					break;
				}
			}
			return oSectionBean;
		}

		public string unitId { private set; get; }
		public string unitName { private set; get; }
		public List<SectionBean> sectionList
		{
			get { return m_SectionList; }
		}

	}
}
