// Stand-in for Mech3AxInterop.Wrapper, the game-data library's archive reader: an archive is a zip file whose
// entries are the blocks (entry name = block name).
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using Mech3DotNet;

namespace Mech3AxInterop
{
    public class Wrapper
    {
        /// <summary>One block of an archive: its name and its bytes.</summary>
        public class RawDataBlock
        {
            public string onlyFileName;
            public byte[] data;

            public string dataAsText
            {
                get { return Encoding.UTF8.GetString(data); }
            }
        }

        /// <summary>Named by an alias in MainUI.RadarAndTargeting.cs; no member of it is read.</summary>
        public static class Constants
        {
        }

        /// <summary>Reads every block of the archive at path; throws FileNotFoundException when there is none.</summary>
        public static RawDataBlock[] ReaderMain(string path, GameType gameType)
        {
            if (!File.Exists(path))
                throw new FileNotFoundException("Archive not found", path);
            List<RawDataBlock> blocks = new List<RawDataBlock>();
            using (ZipArchive zip = ZipFile.OpenRead(path))
            {
                foreach (ZipArchiveEntry entry in zip.Entries)
                {
                    if (entry.FullName.EndsWith("/"))
                        continue;
                    using (Stream s = entry.Open())
                    using (MemoryStream ms = new MemoryStream())
                    {
                        s.CopyTo(ms);
                        blocks.Add(new RawDataBlock { onlyFileName = entry.Name, data = ms.ToArray() });
                    }
                }
            }
            return blocks.ToArray();
        }

        /// <summary>The first block with that name, or null.</summary>
        public static RawDataBlock GetBlockEntry(RawDataBlock[] blocks, string name)
        {
            if (blocks != null)
                foreach (RawDataBlock b in blocks)
                    if (b.onlyFileName == name)
                        return b;
            return null;
        }
    }
}
