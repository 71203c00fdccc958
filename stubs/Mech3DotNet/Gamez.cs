// Stand-in for the game-data library's world data (gamez.zbd of a world folder: blocks "gametype" (text MW, PM or
// RC), "materials", "meshes" and "nodes", each a JSON list) and the readers of world archives.
using System.Collections.Generic;
using System.IO;
using Mech3AxInterop;
using Mech3DotNet.Types;
using Mech3DotNet.Types.Gamez.Materials;
using Mech3DotNet.Types.Gamez.Mesh.Mw;
using Mech3DotNet.Types.Gamez.Mesh.Ng;
using Mech3DotNet.Types.Gamez.Mesh.Rc;
using Mech3DotNet.Types.Nodes.Mw;
using Mech3DotNet.Types.Nodes.Pm;
using Mech3DotNet.Types.Nodes.Rc;

namespace Mech3DotNet.Types.Gamez.Materials
{
    /// <summary>A material: textured when texture names a texture, else coloured.</summary>
    public class Material
    {
        public string texture;
        public Rgb color;
    }
}

namespace Mech3DotNet.Types.Gamez
{
    public class Polygon
    {
        /// <summary>Indices into the mesh's vertices, in winding order (a fan from the first).</summary>
        public List<int> vertexIndices = new List<int>();
        /// <summary>One texture coordinate per vertex index; may be empty.</summary>
        public List<Vec2> uvs = new List<Vec2>();
        public int materialIndex;
    }

    /// <summary>The mesh data the three games share.</summary>
    public class MeshData
    {
        public List<Vec3> vertices = new List<Vec3>();
        public List<Vec3> normals = new List<Vec3>();
        public List<Polygon> polygons = new List<Polygon>();
    }

    [System.Flags]
    public enum NodeFlags
    {
        None = 0,
        /// <summary>Has collision in Y: the ground and structures that falling objects land on.</summary>
        AltitudeSurface = 1,
    }

    /// <summary>A node of a world or model hierarchy.</summary>
    public class NodeData
    {
        public string name;
        /// <summary>Index of the parent node in the same list, or null at the root.</summary>
        public int? parent;
        public Vec3 translation;
        /// <summary>Euler angles in radians.</summary>
        public Vec3 rotation;
        public Vec3 scale = new Vec3 { x = 1, y = 1, z = 1 };
        /// <summary>Index of the node's mesh in the meshes list, or null.</summary>
        public int? meshIndex;
        public bool active = true;
        public NodeFlags flags;
    }
}

namespace Mech3DotNet.Types.Gamez.Mesh.Mw
{
    public class MeshMw : MeshData { }
}

namespace Mech3DotNet.Types.Gamez.Mesh.Ng
{
    public class MeshNg : MeshData { }
}

namespace Mech3DotNet.Types.Gamez.Mesh.Rc
{
    public class MeshRc : MeshData { }
}

namespace Mech3DotNet.Types.Nodes.Mw
{
    public class NodeMw : Gamez.NodeData { }
}

namespace Mech3DotNet.Types.Nodes.Pm
{
    public class NodePm : Gamez.NodeData { }
}

namespace Mech3DotNet.Types.Nodes.Rc
{
    public class NodeRc : Gamez.NodeData { }
}

namespace Mech3DotNet.Zbd
{
    public class GameZDataMw
    {
        public List<Material> materials;
        public List<MeshMw> meshes;
        public List<NodeMw> nodes;
    }

    public class GameZDataPm
    {
        public List<Material> materials;
        public List<MeshNg> meshes;
        public List<NodePm> nodes;
    }

    public class GameZDataRc
    {
        public List<Material> materials;
        public List<MeshRc> meshes;
        public List<NodeRc> nodes;
    }

    /// <summary>Reads a gamez archive; each Read throws when the archive is missing or of another game.</summary>
    public static class GameZ
    {
        static Wrapper.RawDataBlock[] Open(string path, GameType gameType)
        {
            Wrapper.RawDataBlock[] blocks = Wrapper.ReaderMain(path, gameType);
            Wrapper.RawDataBlock type = Wrapper.GetBlockEntry(blocks, "gametype");
            if (type == null || type.dataAsText.Trim() != gameType.ToString())
                throw new InvalidDataException(path + " is not a " + gameType + " gamez archive");
            return blocks;
        }

        public static GameZDataMw ReadMw(string path)
        {
            Wrapper.RawDataBlock[] b = Open(path, GameType.MW);
            return new GameZDataMw { materials = Archive.Block<List<Material>>(b, "materials"), meshes = Archive.Block<List<MeshMw>>(b, "meshes"), nodes = Archive.Block<List<NodeMw>>(b, "nodes") };
        }

        public static GameZDataPm ReadPm(string path)
        {
            Wrapper.RawDataBlock[] b = Open(path, GameType.PM);
            return new GameZDataPm { materials = Archive.Block<List<Material>>(b, "materials"), meshes = Archive.Block<List<MeshNg>>(b, "meshes"), nodes = Archive.Block<List<NodePm>>(b, "nodes") };
        }

        public static GameZDataRc ReadRc(string path)
        {
            Wrapper.RawDataBlock[] b = Open(path, GameType.RC);
            return new GameZDataRc { materials = Archive.Block<List<Material>>(b, "materials"), meshes = Archive.Block<List<MeshRc>>(b, "meshes"), nodes = Archive.Block<List<NodeRc>>(b, "nodes") };
        }
    }

    /// <summary>Reads a world's anim.zbd: one AnimDef JSON block per animation, keyed by block name.</summary>
    public static class AnimMw
    {
        public static Dictionary<string, Types.Anim.AnimDef> ReadAsDict(string path)
        {
            return Archive.AllBlocks<Types.Anim.AnimDef>(path, GameType.MW);
        }
    }
}
