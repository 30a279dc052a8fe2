/*
 * User control for one section of the collection page; the collection view fills its book-name
 * text block and adds course entries to its list.
 */
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using MagicTeacher.Views.Widgets;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;
using MagicTeacher.Views.Courseware;
using MagicTeacher.Src.Utils.UIHelper;
using MagicTeacher.Src.Business.Collection;

namespace MagicTeacher.Views.Collection
{
    public partial class CollectionItem : UserControl
    {
        public CollectionItem() 
        {
            InitializeComponent();
        }
    }
}
