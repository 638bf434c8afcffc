// Stand-in for SysInftLib's AppProfiler: of an executable it only checks that the file is a
// Portable Executable.
using System.IO;

namespace SysInftLib
{
    public class AppProfiler
    {
        private const ushort MZ_SIGNATURE = 0x5A4D;
        private const uint PE_SIGNATURE = 0x00004550;

        private readonly string _path;

        public AppProfiler(string path)
        {
            _path = path;
        }

        /// <summary>
        /// True when the file starts with the MZ signature and holds the PE signature where its
        /// header points.
        /// </summary>
        public bool IsValidPE()
        {
            using (BinaryReader reader = new BinaryReader(File.OpenRead(_path)))
            {
                if (reader.BaseStream.Length < 0x40 || reader.ReadUInt16() != MZ_SIGNATURE)
                    return false;
                reader.BaseStream.Seek(0x3C, SeekOrigin.Begin);
                long peOffset = reader.ReadUInt32();
                if (peOffset + 4 > reader.BaseStream.Length)
                    return false;
                reader.BaseStream.Seek(peOffset, SeekOrigin.Begin);
                return reader.ReadUInt32() == PE_SIGNATURE;
            }
        }
    }
}
