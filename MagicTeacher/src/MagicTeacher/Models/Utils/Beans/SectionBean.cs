/*
 * Holds one section's id, title and knowledge title, set once by the constructor.
 */
namespace MagicTeacher.Models.Utils.Beans
{
	public class SectionBean
	{
		public SectionBean(string sId, string sTitle, string sKonwledge)
		{
			sectionId = sId;
			sectionTitle = sTitle;
			knowledgeTitle = sKonwledge;
		}

		public string sectionId { private set; get; }
		public string sectionTitle { private set; get; }
		public string knowledgeTitle { private set; get; }
	}
}
