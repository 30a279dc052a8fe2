/*
 * A clickable book tile that holds a book id and exposes its name and icon path as dependency
 * properties for binding. Clicking the icon button raises ClickBook with the id passed to the
 * constructor, or with an empty string when the parameterless constructor was used.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace MagicTeacher.Views.Courseware
{
    /// <summary>
    /// BookItem.xaml 的交互逻辑
    /// </summary>
    public partial class BookItem : System.Windows.Controls.UserControl
    {
        public event ClickDelegate ClickBook;

        String m_BookId = "";
        /// <summary>
        /// Registered under the name "BookName" with an empty-string default.
        /// </summary>
        public static readonly DependencyProperty BookNameProperty =
           DependencyProperty.Register("BookName",
           typeof(string),
           typeof(BookItem), new PropertyMetadata(""));

        /// <summary>
        /// Registered under the name "BookIcon", while its CLR wrapper is BookIconPath; both names
        /// refer to this same property.
        /// </summary>
        public static readonly DependencyProperty BookIconProperty =
           DependencyProperty.Register("BookIcon",
           typeof(string),
           typeof(BookItem), new PropertyMetadata(""));

        public BookItem()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chains to the parameterless constructor, so the XAML is loaded before the id is stored.
        /// </summary>
        public BookItem(String sBookId)
            : this()
        {
            this.m_BookId = sBookId;
        }

        private void btnBookIcon_Click(object sender, RoutedEventArgs e)
        {
            // The event is raised only when it has subscribers.
            if (this.ClickBook != null)
            {
                this.ClickBook(m_BookId);
            }
        }

        public string BookName
        {
            get
            {
                return (string)GetValue(BookNameProperty);
            }
            set
            {
                SetValue(BookNameProperty, value);
            }
        }

        public string BookIconPath
        {
            get
            {
                return (string)GetValue(BookIconProperty);
            }
            set
            {
                SetValue(BookIconProperty, value);
            }
        }
    }
}
