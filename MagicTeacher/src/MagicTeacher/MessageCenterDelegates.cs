/*
 * Parameterless callbacks for the message center and its items.
 */
namespace MagicTeacher
{
    public delegate void MessageCenterDelegate();

    public delegate void MessageCenterItemDelegate();
}
