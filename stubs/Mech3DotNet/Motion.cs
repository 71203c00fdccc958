// Stand-in for the game-data library's mech motions (Mech3DotNet.Types.Motion), generic over the quaternion and
// vector types the caller reads them into, and the reader of motion archives (one Motion JSON block per motion).
using System.Collections.Generic;
using Mech3DotNet.Types.Motion;

namespace Mech3DotNet.Types.Motion
{
    public class MotionFrame<TQuaternion, TVector>
    {
        public TVector translation;
        public TQuaternion rotation;
    }

    /// <summary>The frames of one bone, named after it.</summary>
    public class MotionPart<TQuaternion, TVector>
    {
        public string name;
        public List<MotionFrame<TQuaternion, TVector>> frames = new List<MotionFrame<TQuaternion, TVector>>();
    }

    public class Motion<TQuaternion, TVector>
    {
        /// <summary>Length of one loop in seconds.</summary>
        public float loopTime;
        public List<MotionPart<TQuaternion, TVector>> parts = new List<MotionPart<TQuaternion, TVector>>();
    }
}

namespace Mech3DotNet.Motions
{
    public static class MotionReader
    {
        /// <summary>Every motion of the archive at path, by block name; throws when the archive is missing.</summary>
        public static Dictionary<string, Motion<TQuaternion, TVector>> ReadAsDict<TQuaternion, TVector>(string path, GameType gameType)
        {
            return Archive.AllBlocks<Motion<TQuaternion, TVector>>(path, gameType);
        }
    }
}
