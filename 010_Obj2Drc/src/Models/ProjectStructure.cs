using Assimp;
using System.Collections.Generic;
using System.IO;
using System.Linq;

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
            foreach (var part in Parts.ToArray())
            {
                // Each part writes its own .drc file here; a null return from a failed part does
                // not stop the loop, and the part is left out of the project.
                if (part.ExportDrc(workingDir, assimp) == null)
                    Parts.Remove(part);
            }
            this.ToJson(Path.Combine(workingDir, $"{ModelName}.json"));
        }
    }
}
