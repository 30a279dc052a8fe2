/*
 * Plays a presentation through PowerPoint's COM interop. Open creates an Application, opens the
 * file and runs its slide show, keeping the show window's handle for the base class to show, hide
 * and test. When a show ends, the player marks itself closed and restores the app's tools and
 * windows on the UI dispatcher. Close quits the application and then releases each COM object it
 * holds.
 */
namespace MagicTeacher.Models.PPT
{
    using System;
    using Microsoft.Office.Interop.PowerPoint;
    using System.Runtime.InteropServices;
    using Microsoft.Office.Core;


    public class OfficePptPlayer : PptBasePlayer
    {
        private Microsoft.Office.Interop.PowerPoint.Application m_App;
        private Presentation m_Presentation;
        private SlideShowWindow m_ShowWindow;
        private SlideShowSettings m_ShowSettings;

        /// <summary>
        /// Opens the file read-only without an editing window, runs its slide show and keeps the
        /// show window's handle. The end of any show in this application reaches OnSlideShowEnd.
        /// </summary>
        public override bool Open(string sFilePath)
        {
            filePath = sFilePath;
            m_App = new Microsoft.Office.Interop.PowerPoint.Application();
            // The handler is attached before the show runs, so an end that comes straight after
            // Run is still seen.
            m_App.SlideShowEnd += new EApplication_SlideShowEndEventHandler(OnSlideShowEnd);
            m_Presentation = m_App.Presentations.Open(sFilePath, MsoTriState.msoTrue, MsoTriState.msoFalse, MsoTriState.msoFalse);
            m_ShowSettings = m_Presentation.SlideShowSettings;
            m_ShowWindow = m_ShowSettings.Run();
            // The base class's Show, Hide and isValid all work on this handle.
            m_HWND = m_ShowWindow.HWND;
            m_Open = true;
            return m_Open;
        }

        private void OnSlideShowEnd(Presentation oPre)
        {
            // Clearing m_Open makes isValid false, so the next Show on this player calls Open
            // again.
            if (oPre != null)
            {
                m_Open = false;
                // The UI work is queued on the main window's dispatcher instead of running inside
                // the COM event handler.
                MainWindow.instance.Dispatcher.BeginInvoke(new Action(()=>{
                  
                        MagicTeacher.Views.Other.FloatingWindow.FloatingWindow.instance.HideFloating();
                        if (MagicTeacher.Views.Other.Tools.PaintMenu.instance.Topmost)
                        {
                            MagicTeacher.Views.Other.Tools.PaintMenu.instance.CloseMenu();
                            MagicTeacher.Views.Other.Tools.PaintMenu.instance.HideMenu();
                        }
                        MagicTeacher.Src.Business.Other.Tools.ToolDispatcher.instance.ResumeInitStates();
                  
                    
                    // Focus returns to the open combined-ware window if there is one, otherwise to
                    // the main window.
                    if (MagicTeacher.CombinedWare.CombinedwarePlayer.Instance.curOpenWindow != null)
                    {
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
                // The presentation is closed and the application quit before their wrappers are
                // released. The finally block clears m_Open even if a step throws.
                ClosePPTInstance();
                NAR(m_ShowSettings);
                NAR(m_ShowWindow);
                NAR(m_Presentation);

                NAR(m_App);
            }
            finally
            {
                m_Open = false;
            }
            
        }

        private void ClosePPTInstance()
        {
            if (m_Presentation != null)
            {
                m_Presentation.Close();
            }
            if (m_App != null)
            {
                try
                {
                    m_App.Quit();
                }
                catch (Exception oEx)
                {
                    // A failed Quit is only logged, so the releases in Close still run.
                    LogHelper.Log(oEx.Message);
                }
            }
        }
        private void NAR(object oObj)
        {
            try
            {
                // ReleaseComObject returns the remaining reference count, so looping until it
                // reaches zero drops every reference the wrapper holds. Any error is swallowed.
                if (oObj != null)
                {
                    while (Marshal.ReleaseComObject(oObj) > 0){ };
                }
            }
            catch
            {

            }
            finally
            {
                oObj = null;
            }
        }
    }
}
