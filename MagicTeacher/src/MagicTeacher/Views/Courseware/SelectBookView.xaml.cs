/*
 * Shows one clickable item per book in the lstItem list and passes a clicked book's id on through
 * ClickBook. The constructor only preloads the shared BookInfoList books; nothing is shown until
 * InitData picks the list for the chosen home button and calls ShowBook. Each BookItem's own
 * ClickBook is routed through DoClickBook, which raises this control's event and then hides the
 * prompt window.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using MagicTeacher.Models.Utils.Beans;
using MagicTeacher.Microlecture;
using BraneTor;

namespace MagicTeacher.Views.Courseware
{
    /// <summary>
    /// SelectBookView.xaml 的交互逻辑
    /// </summary>
    public partial class SelectBookView : UserControl
    {
        public event ClickBookDelegate ClickBook;

        /// <summary>
        /// The books ShowBook renders. It starts as the shared BookInfoList list and stays that way
        /// if InitData gets a type other than the two it checks.
        /// </summary>
        private List<BookBean> m_BookList;

        public SelectBookView()
        {
            this.InitializeComponent();

            // 默认显示“课件”的列表
            this.m_BookList = BookInfoList.GetInstance().bookList;
        }
        /// <summary>
        /// 切换首页按钮
        /// </summary>
        /// <param name="sType">btnCourseware / btnMicroCourse</param>
        public void InitData(string sType)
        {
            if ("btnCourseware" == sType)
            {
                this.m_BookList = BookMessage.Instance.GetBookBeanList();
            }
            if ("btnMicroCourse" == sType)
            {
                this.m_BookList = MicrolectureContainer.Instance.GetBookBeanList();
            }
            this.ShowBook();
        }
        private void ShowBook()
        {
            // Each book becomes a BookItem added to lstItem. Items already in lstItem are not
            // removed here.
            for (int i = 0; i < m_BookList.Count; i++)
            {
                string sBookID = m_BookList[i].bookId;
                string sBookName = m_BookList[i].bookName;

                BookItem oBookItem = new BookItem(sBookID);
                oBookItem.ClickBook += new ClickDelegate(this.DoClickBook);
                oBookItem.BookName = sBookName;
                // The icon is looked up by book id, e.g. bookId "12" gives the resource path
                // followed by "Images/Book/12.png".
                oBookItem.BookIconPath = EnvironmentPath.GetResourcePath() + "Images/Book/" + sBookID + ".png";

                this.lstItem.Items.Add(oBookItem);
            }
           
        }

        /// <summary>
        /// The prompt window is hidden only when someone is subscribed to ClickBook. With no
        /// subscriber the click does nothing.
        /// </summary>
        private void DoClickBook(string sBookID)
        {
            if (null != ClickBook)
            {
                ClickBook(sBookID);
                PromptingUser.Instance.HidePromptWindow();
            }
        }
    }

}
