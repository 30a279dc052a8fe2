namespace MagicTeacher.Src.Business.Other.Tools
{
    /// <summary>
    /// The tool window a menu button or a player message opens.
    /// </summary>
    public enum MenuType
    {
        MenuNone,
        MenuPainter,
        MenuBoard,
        MenuCapture,
        MenuComparePic,
        MenuTimer,
    }

    /// <summary>
    /// The player that hands over to a tool and gets control back when the tool closes.
    /// </summary>
    public enum BatonPlayer
    {
        None,
        PPTPlayer,
        CoursePlayer,
        CombinedwarePlayer,
    }

    /// <summary>
    /// How a tool is shown over its player.
    /// </summary>
    public enum ToolScreenMode
    {
        PaintMenuMode,
        TimerMode,
        FullScreenMode,
        SubScreenMode,
    }

    /// <summary>
    /// Board backgrounds; the values index the board image paths and buttons and equal the popup
    /// Tags 0..3. NoneBoard is a picture background with no board.
    /// </summary>
    public enum BoardType
    {
        NoneBoard = -1,
        BlackBoard = 0,
        WhiteBoard = 1,
        GridBoard = 2,
        SpotBoard = 3,
    }
}
