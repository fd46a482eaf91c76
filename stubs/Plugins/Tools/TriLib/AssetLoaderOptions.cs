// Stand-in for TriLibCore AssetLoaderOptions: the import options the loader stand-in reads (the others are kept only).
namespace TriLibCore
{
    public class AssetLoaderOptions
    {
        /// <summary>Adds a MeshCollider on every mesh object.</summary>
        public bool GenerateColliders;
        /// <summary>Keeps vertex colours from the file on the meshes.</summary>
        public bool ImportColors = true;
        /// <summary>Multiplies every vertex position.</summary>
        public float ScaleFactor = 1f;
        /// <summary>True: normals are always computed from the triangles; false: the file's normals are used when it has them.</summary>
        public bool UseUnityNativeNormalCalculator;
        public bool UseSharedMaterials;

        public bool OptimizeMeshes = true;
        public bool ImportTextures = true;
        public bool ImportMaterials = true;
        public bool ImportTangents = true;
        public bool ImportBlendShapes = true;
        public bool ImportBlendShapeNormals;
        public int Timeout = 180;
        public bool ReadEnabled;
        public bool UseUnityNativeTextureLoader;
    }
}
