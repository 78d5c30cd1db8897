using Assimp;
using System.Collections.Generic;
using System.IO;

namespace Obj2Drc.Models
{
    public class ProjectStructure
    {
        public string ModelName { get; set; }
        public string MaterialFilename { get; set; }
        public List<MeshPart> Parts { get; private set; } = new List<MeshPart>();

        public ProjectStructure(string name)
        {
            ModelName = name;
            // For a model named "chair" this gives "chair.mtl".
            MaterialFilename = name + ".mtl";
        }

        public void Serialize(string workingDir, AssimpContext assimp)
        {
            foreach (var part in Parts)
            {
                // Each part writes its own .drc file here; a null return from a failed part does
                // not stop the loop.
                part.ExportDrc(workingDir, assimp);
            }
            this.ToJson(Path.Combine(workingDir, $"{ModelName}.json"));
        }
    }
}
