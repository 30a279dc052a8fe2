// Stand-in for the MoonPdfLib library (PDF viewer for WPF over the native MuPDF renderer). The
// renderer is not served here, so MoonPdfPanel keeps the opened source and row layout, lays
// out no pages and draws nothing.
using System.IO;
using System.Windows.Controls;

namespace MoonPdfLib
{
    public enum PageRowDisplayType
    {
        SinglePageRows,
        ContinuousPageRows
    }

    public interface IPdfSource
    {
    }

    public class FileSource : IPdfSource
    {
    }

    public class MoonPdfPanel : UserControl
    {
        public IPdfSource CurrentSource { get; private set; }

        /// <summary>
        /// Pages laid out for the open document: none, as no renderer reads the pages.
        /// </summary>
        public int TotalPages { get; private set; }

        public PageRowDisplayType PageRowDisplay { get; set; }

        /// <summary>
        /// A missing file fails as the real loader does.
        /// </summary>
        public void OpenFile(string pdfFilename, string password = null)
        {
            if (!File.Exists(pdfFilename))
            {
                throw new FileNotFoundException(pdfFilename);
            }
            CurrentSource = new FileSource();
            TotalPages = 0;
        }

        public void Unload()
        {
            CurrentSource = null;
            TotalPages = 0;
        }

        public void ZoomToWidth()
        {
        }
    }
}
