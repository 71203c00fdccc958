// Stand-in for the game-data library's asset readers: textures and sounds (raw-byte blocks: PNG images, WAV
// sounds; block name = asset name, with or without an extension), and mech models and materials (mechlib.zbd:
// block "materials" = JSON list of Material, block "<model name>" = JSON Model).
using System.Collections.Generic;
using System.IO;
using Mech3AxInterop;
using Mech3DotNet.Models;
using Mech3DotNet.Types.Gamez;
using Mech3DotNet.Types.Gamez.Materials;

namespace Mech3DotNet.Textures
{
    public static class TextureReader
    {
        /// <summary>Every image of the archive at path, by name without extension; throws when the archive is missing.</summary>
        public static Dictionary<string, byte[]> ReadAll(string path, GameType gameType)
        {
            Dictionary<string, byte[]> res = new Dictionary<string, byte[]>();
            foreach (Wrapper.RawDataBlock b in Wrapper.ReaderMain(path, gameType))
                res[Path.GetFileNameWithoutExtension(b.onlyFileName)] = b.data;
            return res;
        }
    }
}

namespace Mech3DotNet.Sound
{
    public static class SoundReader
    {
        /// <summary>The bytes of the named sound (block name, or name plus ".wav"), or null.</summary>
        public static byte[] Read(Wrapper.RawDataBlock[] archive, string name)
        {
            Wrapper.RawDataBlock b = Wrapper.GetBlockEntry(archive, name) ?? Wrapper.GetBlockEntry(archive, name + ".wav");
            return b != null ? b.data : null;
        }
    }
}

namespace Mech3DotNet.Models
{
    /// <summary>A model: a node hierarchy whose nodes index its meshes.</summary>
    public class Model
    {
        public List<NodeData> nodes = new List<NodeData>();
        public List<MeshData> meshes = new List<MeshData>();
    }
}

namespace Mech3DotNet.Meshes
{
    public static class MechlibReader
    {
        public static List<Material> ReadMaterials(Wrapper.RawDataBlock[] mechlib)
        {
            return Archive.Block<List<Material>>(mechlib, "materials");
        }

        /// <summary>The named model, or null when the archive has no such block.</summary>
        public static Model ReadModel(Wrapper.RawDataBlock[] mechlib, string name)
        {
            Wrapper.RawDataBlock b = Wrapper.GetBlockEntry(mechlib, name);
            return b != null ? Archive.FromJson<Model>(b.dataAsText) : null;
        }
    }
}
