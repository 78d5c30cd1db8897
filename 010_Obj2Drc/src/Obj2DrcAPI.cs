/*
 * Turns an OBJ file into a folder of Draco files plus JSON descriptions. UnpackAsProject imports
 * the model with Assimp and groups its meshes by material into MeshPart objects.
 * ProjectStructure.Serialize then exports each part, which calls Convert to run draco_encoder.exe
 * from the assembly's directory. A sceneinfo.json with default settings is written last.
 */
using Assimp;
using Obj2Drc.Models;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Obj2Drc
{
    public static class Obj2DrcAPI
    {
        public static void Convert(string objIn, string drcOut)
        {
            Process p = Process.Start(new ProcessStartInfo(
                Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "draco_encoder.exe"),
                $"-i \"{objIn}\" -o \"{drcOut}\"")
            { CreateNoWindow = true, WindowStyle = ProcessWindowStyle.Hidden });
            // Blocks until the encoder finishes; a nonzero exit code becomes an
            // InvalidOperationException naming the input file.
            p.WaitForExit();
            if (p.ExitCode != 0)
            {
                throw new InvalidOperationException("Failed encode Obj to Drc format. Filename: " + objIn);
            }
        }

        public static void UnpackAsProject(string objFileIn, string folderOut)
        {
            using (var assimp = new AssimpContext())
            {
                PostProcessSteps steps = PostProcessSteps.Triangulate | PostProcessSteps.SortByPrimitiveType;
                Scene scene = assimp.ImportFile(objFileIn, steps);

                string modelName = Path.GetFileNameWithoutExtension(objFileIn);
                // Sorting puts meshes with equal material index side by side, so the loop opens
                // one part per index. For example, indices 2,0,2,1 become 0,1,2,2 and give parts
                // model_mesh_0 to model_mesh_2, the last one joining two meshes.
                List<Mesh> meshes = scene.Meshes.OrderBy(mesh => mesh.MaterialIndex).ToList();

                ProjectStructure project = new ProjectStructure(modelName);

                int indxMtl = int.MinValue;
                MeshPart part = null;
                int counter = -1;
                foreach (var mesh in meshes)
                {
                    if (mesh.MaterialIndex != indxMtl)
                    {
                        indxMtl = mesh.MaterialIndex;
                        part = new MeshPart();
                        project.Parts.Add(part);
                        // Without materials, the part's Material stays empty.
                        if (scene.HasMaterials)
                        {
                            part.Material = scene.Materials[mesh.MaterialIndex].Name;
                        }

                        part.Mesh = string.Format("{0}_mesh_{1}", modelName, ++counter);
                    }
                    part.PutAndJoin(mesh);
                }

                // The folder must exist before Serialize, because each part writes its files into
                // it.
                if (!Directory.Exists(folderOut))
                {
                    Directory.CreateDirectory(folderOut);
                }
                project.Serialize(folderOut, assimp);
                var sceneInfo = new SceneInfo();
                sceneInfo.ToJson(Path.Combine(folderOut, "sceneinfo.json"));
            }
        }
    }
}
