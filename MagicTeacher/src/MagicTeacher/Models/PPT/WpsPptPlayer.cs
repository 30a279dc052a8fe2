/*
 * Plays a presentation through the WPS presentation interop in the same way as the Office player.
 * Open runs the slide show and keeps its window handle for the base class. The end of the show
 * marks the player closed and restores the app's tools and windows on the UI dispatcher. Close
 * closes only the presentation.
 */
namespace MagicTeacher.Models.PPT
{
    using System;
    using PowerPoint;

    class WpsPptPlayer : PptBasePlayer
    {
        private Application m_App;
        private Presentation m_Presentation;
        private SlideShowWindow m_ShowWindow;

        /// <summary>
        /// Same steps as the Office player, through the WPS interop: open read-only without an
        /// editing window, run the slide show, keep its window handle and hook the end of the show.
        /// </summary>
        public override bool Open(string sFilePath)
        {
            filePath = sFilePath;
            m_App = new Application();
            m_App.SlideShowEnd += new EApplication_SlideShowEndEventHandler(OnSlideShowEnd);
            m_Presentation = m_App.Presentations.Open(sFilePath, MsoTriState.msoTrue, MsoTriState.msoFalse, MsoTriState.msoFalse);
            m_ShowWindow = m_Presentation.SlideShowSettings.Run();
            m_HWND = m_ShowWindow.HWND;
            m_Open = true;
            return m_Open;
        }

        public void OnSlideShowEnd(Presentation oPre)
        {
            if (oPre != null)
            {
                // With m_Open false, isValid fails and the base class's Show opens the file again
                // next time.
                m_Open = false;
                // Same UI steps as the Office player: hide the floating window, close the drawing
                // menu if it is topmost, reset the tools, then activate the combined-ware window
                // or the main window.
                MainWindow.instance.Dispatcher.BeginInvoke(new Action(()=>{
                        MagicTeacher.Views.Other.FloatingWindow.FloatingWindow.instance.HideFloating();
                        if (MagicTeacher.Views.Other.Tools.PaintMenu.instance.Topmost)
                        {
                            MagicTeacher.Views.Other.Tools.PaintMenu.instance.CloseMenu();
                            MagicTeacher.Views.Other.Tools.PaintMenu.instance.HideMenu();
                        }
                        MagicTeacher.Src.Business.Other.Tools.ToolDispatcher.instance.ResumeInitStates();
                    
                    if (MagicTeacher.CombinedWare.CombinedwarePlayer.Instance.curOpenWindow != null) {
                        MagicTeacher.CombinedWare.CombinedwarePlayer.Instance.curOpenWindow.Activate();
                    }
                    else
                    {
                        MainWindow.instance.Activate();
                    }
                }));
            }
        }

        public override void Close()
        {
            try
            {
                if (m_Presentation != null)
                {
                    m_Presentation.Close();
                    // Clearing the field makes a second Close skip this step. The finally block
                    // resets m_Open even if Close throws.
                    m_Presentation = null;
                }
            }
            finally
            {
                m_Open = false;
            }
        }
    }
}
