using Assimp;
using Newtonsoft.Json;
using System.IO;
using System.Linq;

namespace Obj2Drc
{
    internal static class Utils
    {
        public static void ToJson(this object o, string fileName)
        {
            // CreateText overwrites an existing file.
            using (var file = File.CreateText(fileName))
            {
                new JsonSerializer().Serialize(file, o);
            }
        }

        /// <summary>
        /// True when every coordinate is greater than or equal to the other vector's.
        /// </summary>
        public static bool GrEqThan(this Vector3D v, Vector3D o)
        {
            return v.X >= o.X && v.Y >= o.Y && v.Z >= o.Z;
        }

        /// <summary>
        /// True when every coordinate is less than the other vector's.
        /// </summary>
        public static bool LessThan(this Vector3D v, Vector3D o)
        {
            return v.X < o.X && v.Y < o.Y && v.Z < o.Z;
        }

        public static Vector3D Sum(this Vector3D v, Vector3D o)
        {
            return new Vector3D(v.X + o.X, v.Y + o.Y, v.Z + o.Z);
        }

        /// <summary>
        /// Copy of the face with every index moved by indexOffset, for a mesh appended after others.
        /// </summary>
        public static Face Clone(this Face f, int indexOffset)
        {
            return new Face(f.Indices.Select(i => i + indexOffset).ToArray());
        }
    }
}
