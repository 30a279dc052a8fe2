// Stand-in for the PowerPoint primary interop assembly and, built with WPS defined, for WPS's
// presentation interop (namespace PowerPoint, PowerPoint-compatible names). Neither host program
// (Microsoft PowerPoint, WPS) is served here, so
// these objects keep the opened file and slide-show state the project's players use, start no
// program and show no window (HWND is 0).
using System.Collections.Generic;
using System.IO;
#if WPS
namespace PowerPoint
#else
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.PowerPoint
#endif
{
    public delegate void EApplication_SlideShowEndEventHandler(Presentation Pres);

    public class Application
    {
        public Application()
        {
            Presentations = new Presentations(this);
        }

        public event EApplication_SlideShowEndEventHandler SlideShowEnd;

        public Presentations Presentations { get; private set; }

        /// <summary>
        /// Quitting closes every open presentation.
        /// </summary>
        public void Quit()
        {
            foreach (Presentation oPresentation in new List<Presentation>(Presentations.Items))
            {
                oPresentation.Close();
            }
        }

        internal void OnSlideShowEnd(Presentation oPresentation)
        {
            SlideShowEnd?.Invoke(oPresentation);
        }
    }

    public class Presentations
    {
        private readonly Application m_App;

        internal readonly List<Presentation> Items = new List<Presentation>();

        internal Presentations(Application oApp)
        {
            m_App = oApp;
        }

        /// <summary>
        /// A missing file fails, as the host program's open does.
        /// </summary>
        public Presentation Open(string FileName, MsoTriState ReadOnly = MsoTriState.msoFalse, MsoTriState Untitled = MsoTriState.msoFalse, MsoTriState WithWindow = MsoTriState.msoTrue)
        {
            if (!File.Exists(FileName))
            {
                throw new FileNotFoundException(FileName);
            }
            Presentation oPresentation = new Presentation(m_App);
            Items.Add(oPresentation);
            return oPresentation;
        }
    }

    public class Presentation
    {
        private readonly Application m_App;

        internal Presentation(Application oApp)
        {
            m_App = oApp;
            SlideShowSettings = new SlideShowSettings(this);
        }

        public SlideShowSettings SlideShowSettings { get; private set; }

        /// <summary>
        /// The running slide show, or null.
        /// </summary>
        public SlideShowWindow SlideShowWindow { get; internal set; }

        /// <summary>
        /// Closing a presentation in a slide show ends the show first.
        /// </summary>
        public void Close()
        {
            m_App.Presentations.Items.Remove(this);
            if (SlideShowWindow != null)
            {
                SlideShowWindow = null;
                m_App.OnSlideShowEnd(this);
            }
        }
    }

    public class SlideShowSettings
    {
        private readonly Presentation m_Presentation;

        internal SlideShowSettings(Presentation oPresentation)
        {
            m_Presentation = oPresentation;
        }

        public SlideShowWindow Run()
        {
            m_Presentation.SlideShowWindow = new SlideShowWindow();
            return m_Presentation.SlideShowWindow;
        }
    }

    public class SlideShowWindow
    {
        public int HWND
        {
            get { return 0; }
        }
    }
#if !WPS
}

namespace Microsoft.Office.Core
{
#endif
    /// <summary>
    /// The three-state flag (Office's from its core interop; WPS's in its own namespace), as the presentation members take it.
    /// </summary>
    public enum MsoTriState
    {
        msoTrue = -1,
        msoFalse = 0
    }
}
