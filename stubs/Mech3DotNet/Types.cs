// Stand-in for the game-data library's plain value types (Mech3DotNet.Types): vectors, quaternions, colours and
// ranges as they are stored in the JSON blocks ({"x":..,"y":..,"z":..}, {"r":..,"g":..,"b":..}, {"min":..,"max":..}).
namespace Mech3DotNet.Types
{
    public struct Vec2
    {
        public float x;
        public float y;
    }

    public struct Vec3
    {
        public float x;
        public float y;
        public float z;
    }

    public struct Vec4
    {
        public float x;
        public float y;
        public float z;
        public float w;
    }

    public struct Quat
    {
        public float x;
        public float y;
        public float z;
        public float w;
    }

    /// <summary>A colour with channels from 0 to 1.</summary>
    public struct Rgb
    {
        public float r;
        public float g;
        public float b;
    }

    public struct MinMax
    {
        public float min;
        public float max;
    }
}
