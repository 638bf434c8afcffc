// Stand-in for the Windows Script Host object model (the COM library IWshRuntimeLibrary): of a
// shortcut only its target path is read, straight out of the .lnk file.
using System;
using System.IO;
using System.Text;

namespace IWshRuntimeLibrary
{
    public interface WshShell
    {
        object CreateShortcut(string PathLink);
    }

    public interface IWshShortcut
    {
        string TargetPath { get; }
    }

    public class WshShellClass : WshShell
    {
        public object CreateShortcut(string PathLink)
        {
            return new WshShortcut(PathLink);
        }
    }

    /// <summary>
    /// A shell link's target is its LinkInfo's local base path followed by its common path
    /// suffix; a link without them has an empty target.
    /// </summary>
    internal class WshShortcut : IWshShortcut
    {
        private const int HEADER_SIZE = 0x4C;
        private const int HAS_LINK_TARGET_ID_LIST = 0x1;
        private const int HAS_LINK_INFO = 0x2;
        private const int VOLUME_ID_AND_LOCAL_BASE_PATH = 0x1;

        public WshShortcut(string pathLink)
        {
            TargetPath = String.Empty;
            byte[] link = File.ReadAllBytes(pathLink);
            int flags = BitConverter.ToInt32(link, 0x14);
            int linkInfo = HEADER_SIZE;
            if ((flags & HAS_LINK_TARGET_ID_LIST) != 0)
                linkInfo += 2 + BitConverter.ToUInt16(link, linkInfo);
            if ((flags & HAS_LINK_INFO) != 0 && (BitConverter.ToInt32(link, linkInfo + 8) & VOLUME_ID_AND_LOCAL_BASE_PATH) != 0)
            {
                TargetPath = AnsiString(link, linkInfo + BitConverter.ToInt32(link, linkInfo + 16)) +
                    AnsiString(link, linkInfo + BitConverter.ToInt32(link, linkInfo + 24));
            }
        }

        public string TargetPath { get; private set; }

        private static string AnsiString(byte[] data, int start)
        {
            int end = Array.IndexOf(data, (byte)0, start);
            return Encoding.Default.GetString(data, start, end - start);
        }
    }
}
