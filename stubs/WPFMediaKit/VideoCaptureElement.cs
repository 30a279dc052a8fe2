// Stand-in for the WPFMediaKit library (DirectShow camera capture for WPF). No capture device is
// served here, so MultimediaUtil finds no camera and VideoCaptureElement keeps the device it is
// given and draws nothing.
using System.Windows;
using DirectShowLib;

namespace WPFMediaKit.DirectShow.Controls
{
    public static class MultimediaUtil
    {
        /// <summary>
        /// The video input devices present: none, as no capture driver is reached.
        /// </summary>
        public static DsDevice[] VideoInputDevices
        {
            get { return new DsDevice[0]; }
        }

        public static string[] VideoInputNames
        {
            get
            {
                DsDevice[] oDevices = VideoInputDevices;
                string[] sNames = new string[oDevices.Length];
                for (int i = 0; i < oDevices.Length; i++)
                {
                    sNames[i] = oDevices[i].Name;
                }
                return sNames;
            }
        }
    }

    public class VideoCaptureElement : FrameworkElement
    {
        private DsDevice m_Device;

        /// <summary>
        /// Assigning a device starts capturing from it, as the real element does by default.
        /// </summary>
        public DsDevice VideoCaptureDevice
        {
            get { return m_Device; }
            set { m_Device = value; }
        }

        public void Stop()
        {
        }

        public void Close()
        {
            m_Device = null;
        }
    }
}

namespace DirectShowLib
{
    /// <summary>
    /// A DirectShow device as the capture element takes it: its display name.
    /// </summary>
    public class DsDevice
    {
        public DsDevice(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}
