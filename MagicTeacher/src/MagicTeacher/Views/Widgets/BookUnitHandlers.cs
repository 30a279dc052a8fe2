/*
 * A book change returns its unit list by ref; a unit change passes the unit ID.
 */
using System.Collections.Generic;

namespace MagicTeacher.Views.Widgets
{
    public delegate void BookChangedHandler(string sBookID, ref List<string> oUnitList);

    public delegate void UnitChangedHandler(string sUnitID);
}
