/*
 * Callbacks for leaving a history view and for a checked button's tag.
 */
namespace MagicTeacher.Views.History
{
    public delegate void DoHistoryReturn();

    public delegate void DoCheckBtn(object tag);
}
