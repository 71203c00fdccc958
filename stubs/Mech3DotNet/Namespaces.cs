// Stand-in for parts of the game-data library that the game's files import (using directives) without naming any
// member; each namespace needs one type to exist.
namespace Mech3DotNet.Types.World
{
    /// <summary>Imported by AnimDef.cs.</summary>
    public static class WorldTypes { }
}

namespace Mech3DotNet.Massives
{
    /// <summary>Imported by Mech.AnimUpdate.cs.</summary>
    public static class MassiveTypes { }
}

namespace Mech3DotNet.Data
{
    public static class WorldData
    {
        /// <summary>Imported statically by Mech.Systems.cs.</summary>
        public static class HeightMap { }
    }
}
