/*
 * Stand-in for the game engine (namespace UnityEngine), which can't be had here: only the vector
 * the mods and the add-on store hand positions in.
 */
using System.Globalization;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        // Three decimals, so a lift of 0.035 shows in the log.
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0:F3}, {1:F3}, {2:F3})", x, y, z);
        }
    }
}
