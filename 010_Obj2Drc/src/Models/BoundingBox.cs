/*
 * Finds the extreme and central vertices of an Assimp scene. Compute gathers the vertices of all
 * meshes into one list and keeps as Max and Min the vertices that pass the GrEqThan and LessThan
 * tests against the current pick. It then divides the Sum of all vertices by their count to give
 * Center.
 */
using Assimp;
using System.Collections.Generic;
using System.Linq;

namespace Obj2Drc.Models
{
    public class BoundingBox
    {

        public Vector3D Min { get; set; } = new Vector3D(0,0,0);
        public Vector3D Max { get; set; } = new Vector3D(0, 0, 0);
        public Vector3D Center { get; set; } = new Vector3D(0, 0, 0);
        public Vector3D MinLeft { get; set; } = new Vector3D(0, 0, 0);
        public Vector3D MinRight { get; set; } = new Vector3D(0, 0, 0);
        public Vector3D MaxLeft { get; set; } = new Vector3D(0, 0, 0);
        public Vector3D MaxRight { get; set; } = new Vector3D(0, 0, 0);

        public void Compute(Scene scene)
        {
            // With no vertices in any mesh, vertices[0] throws, so the scene needs at least one
            // vertex.
            List<Vector3D> vertices = scene.Meshes.SelectMany(m => m.Vertices).ToList();
            int count = vertices.Count;
            Max = vertices[0];
            Min = Max;
            Center = Max;
            for (int i = 1;i < count; i++)
            {
                Vector3D v = vertices[i];
                if (v.GrEqThan(Max))
                {
                    Max = v;
                }
                if (v.LessThan(Min))
                {
                    Min = v;
                }
                Center = Center.Sum(v);
            }
            Center = new Vector3D(Center.X / count, Center.Y / count, Center.Z / count);
        }
    }
}
