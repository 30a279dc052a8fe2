/*
 * Selects a book in a combo box and a unit in a list box by id, falling back to the first entry.
 */
using MagicTeacher.Models.Utils.Beans;
using System.Windows.Controls;

namespace MagicTeacher.Src.Utils.Interfaces
{
	public class ViewProviderHelper
	{
		public static void SetBook(ComboBox oComboBox, string sBookID)
		{
			if (sBookID != "")
			{
				oComboBox.SelectedValue = sBookID;
			}
			else
			{
				oComboBox.SelectedIndex = 0;
			}
		}

		/// <summary>
		/// Every item is cast to UnitBean. When the id is empty or matches no item, the first item
		/// is selected if the list has any.
		/// </summary>
		public static void SetUnit(ListBox oListBox, string sUnitID)
		{
			bool flag = true;
			if (sUnitID != "")
			{
				for (int i = 0; i < oListBox.Items.Count; i++)
				{
					UnitBean unitBean = (UnitBean)oListBox.Items[i];
					if (unitBean.unitId == sUnitID)
					{
						oListBox.SelectedIndex = i;
						flag = false;
						break;
					}
				}
			}
			if (flag && oListBox.Items.Count > 0)
			{
				oListBox.SelectedIndex = 0;
			}
		}
	}
}
