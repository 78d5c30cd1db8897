/*
 * Merges the meshes that share one material into a single mesh and writes it out as a Draco file.
 * PutAndJoin is called once per source mesh and appends to the private _mesh. ExportDrc then wraps
 * _mesh in a one-node scene named after Mesh and exports it as OBJ into the working directory. It
 * runs Obj2DrcAPI.Convert on that file and deletes the intermediate files.
 */
using Assimp;
using System;
using System.IO;
using System.Linq;

namespace Obj2Drc.Models
{
    public class MeshPart
    {
        public string Material { get; set; } = "";
        public string Mesh { get; set; } = "";

        private Mesh _mesh = new Mesh(PrimitiveType.Triangle);

        public MeshPart() { }
        public MeshPart(string name) { Mesh = name; }

        public void PutAndJoin(Mesh mesh)
        {
            // This count is read before the append: it is the offset of the new vertices and sets
            // the zero padding below. For example, 4 existing vertices without normals joined to 3
            // with normals add 4 zeros, then the 3 normals.
            int verts = _mesh.VertexCount;
            _mesh.Vertices.AddRange(mesh.Vertices);
            
            // Normals and texture coordinates are kept in step with the vertices: where one of the
            // joined meshes has them and the other not, the missing ones are zeros.
            if (mesh.HasNormals || _mesh.HasNormals)
            {
                _mesh.Normals.AddRange(Enumerable.Repeat(new Vector3D(), verts - _mesh.Normals.Count));
                _mesh.Normals.AddRange(mesh.HasNormals ? mesh.Normals : Enumerable.Repeat(new Vector3D(), mesh.VertexCount));
            }
            if (mesh.HasTextureCoords(0) || _mesh.HasTextureCoords(0))
            {
                _mesh.TextureCoordinateChannels[0].AddRange(Enumerable.Repeat(new Vector3D(), verts - _mesh.TextureCoordinateChannels[0].Count));
                _mesh.TextureCoordinateChannels[0].AddRange(mesh.HasTextureCoords(0) ? mesh.TextureCoordinateChannels[0] : Enumerable.Repeat(new Vector3D(), mesh.VertexCount));
            }

            // Each face is cloned with Clone, which is given the vertex count from before the
            // append.
            mesh.Faces.ForEach(f => _mesh.Faces.Add(f.Clone(verts)));
        }

        public string ExportDrc(string workingDir, AssimpContext assimp)
        {
            try
            {
                Scene scene = new Scene();
                scene.RootNode = new Node("scene");
                scene.Meshes.Add(_mesh);
                scene.Materials.Add(new Material() { Name = "default" });
                Node node = new Node(Mesh);
                node.MeshIndices.Add(0);
                scene.RootNode.Children.Add(node);
                string objSrc = Path.Combine(workingDir, $"{Mesh}.obj");
                string drc = Path.Combine(workingDir, $"{Mesh}.drc");
                // If the OBJ export returns false, the method returns null and writes no .drc. Any
                // exception, including a failed encode from Convert, is caught below and also
                // gives null.
                if (assimp.ExportFile(scene, objSrc, "obj"))
                {
                    Obj2DrcAPI.Convert(objSrc, drc);
                    // Deleting the temporary .obj and any .mtl beside it is best effort; a failure
                    // here still returns the .drc path.
                    try
                    {
                        File.Delete(objSrc);
                        string mtlname = Path.ChangeExtension(objSrc, ".mtl");
                        if (File.Exists(mtlname))
                        {
                            File.Delete(mtlname);
                        }
                    }
                    catch { }
                    return drc;
                }
                return null;
            } catch (Exception)
            {
                return null;
            }
        }
    }
}
