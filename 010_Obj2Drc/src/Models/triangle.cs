/*
 * Holds the three corner positions of one triangle as public fields.
 */
using Assimp;

namespace Obj2Drc.Models
{
    public struct triangle
    {
        public Vector3D v1;
        public Vector3D v2;
        public Vector3D v3;
    }
}
