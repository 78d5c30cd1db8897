/*
 * Default viewer settings: camera, environment and skybox. UnpackAsProject writes a new instance
 * of them, unchanged, to sceneinfo.json in the output folder.
 */
using Assimp;

namespace Obj2Drc.Models
{
    public class SceneInfo
    {
        public Vector3D CameraPosition { get; set; } = new Vector3D(-500, 50, -500);
        public Vector3D CameraLook { get; set; } = new Vector3D(0,0,0);
        
        public bool EnvShowTerrain { get; set; } = false;
        public bool EnvEnableSkySystem { get; set; } = true;
        public Color3D EnvClearColor { get; set; } = new Color3D(1, 1, 1);

        public bool Use360Map { get; set; } = false;

        public string SkyBox360Filename { get; set; } = "../default_skybox.jpg";
    }
}
