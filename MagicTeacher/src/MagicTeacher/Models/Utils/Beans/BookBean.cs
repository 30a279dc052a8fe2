/*
 * Holds one book's id and name, fixed at construction, plus its units in the order AddUnit
 * appended them; unitList hands out that same live list.
 */
using System.Collections.Generic;

namespace MagicTeacher.Models.Utils.Beans
{
    public class BookBean
    {
        private List<UnitBean> m_UnitList;

        public BookBean(string sId, string sName)
        {
            bookId = sId;
            bookName = sName;
            m_UnitList = new List<UnitBean>();
        }

        public void AddUnit(UnitBean oUnit)
        {
            m_UnitList.Add(oUnit);
        }

        public string bookId { private set; get; }
        public string bookName { private set; get; }
        public List<UnitBean> unitList
        {
            get { return m_UnitList; }
        }
    }
}
