/*
 * Shows one material in the lesson library with a title, an icon and a selectable state. BindData
 * syncs the visual selection with the material's Checked flag. ClickBtn toggles the selection,
 * mirrors it into Checked, and refreshes the library's new-combined-courseware button. Delete
 * removes the material from the warehouse and refreshes that button too.
 */
using BraneTor;
using MagicTeacher.Src.Business.Other.Animation;
using MagicTeacher.CombinedWare;
using MagicTeacher.Src.Utils.UIHelper;
using System.Windows;
using System.Windows.Controls;

namespace MagicTeacher.Views.CombinedWare
{
    public partial class MaterialItem : UserControl
	{
		/// <summary>
		/// Tracks whether btnSelect is shown and always mirrors m_Material.Checked after each
		/// ClickBtn call.
		/// </summary>
		private bool m_IsClick;
		private LessonMaterial m_Material;
		public MaterialItem()
		{
			InitializeComponent();
		}
		public void BindData(LessonMaterial oMaterial)
		{
			this.m_Material = oMaterial;
			string text = this.m_Material.title;
			if (string.IsNullOrEmpty(text))
			{
				text = "未知名称资源(获取名称失败)";
			}
			this.tbTitle.Text = text;
			// The value is set inverted so that the following ClickBtn flips it back. For example,
			// Checked true gives false here, and ClickBtn then sets it true and shows btnSelect.
			this.m_IsClick = !this.m_Material.Checked;
			this.ClickBtn();
			AddLessonMaterailAni.Instance.SetImageIcon(this.m_Material, this.imgSign);
		}
		private void btnDelete_Click(object sender, RoutedEventArgs e)
		{
			PromptingUser.Instance.ShowImageLine("已从备课资料夹移除", 3);
			// The button state is refreshed after removal so it reflects the remaining materials.
			LessonMaterialWarehouse.GetInstance().Delete(this.m_Material);
            MaterialLibraryView.GetInstance().UpdateNewCombinedWareBtnState();
		}
		private void btnChoose_Checked(object sender, RoutedEventArgs e)
		{
		}
		private void btnChoose_Click(object sender, RoutedEventArgs e)
		{
			this.ClickBtn();
		}
        private void ClickBtn()
        {
            if (this.m_IsClick)
            {
                this.m_IsClick = false;
                this.btnSelect.Visibility = Visibility.Hidden;
                this.m_Material.Checked = false;

                // Both branches refresh the button, because its state depends on which materials
                // are checked.
                MaterialLibraryView.GetInstance().UpdateNewCombinedWareBtnState();
            }
            else
            {
                this.m_IsClick = true;
                this.btnSelect.Visibility = Visibility.Visible;
                this.m_Material.Checked = true;

                MaterialLibraryView.GetInstance().UpdateNewCombinedWareBtnState();
            }
        }
	}
}
