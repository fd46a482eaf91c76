// Stand-in for TriLibCore AssetLoaderContext: one load's file, options and the GameObjects it built.
using UnityEngine;

namespace TriLibCore
{
    public class AssetLoaderContext
    {
        public string Filename;
        public AssetLoaderOptions Options;
        public GameObject WrapperGameObject;
        /// <summary>The model's root object (a child of the wrapper when one was given); its children carry the meshes.</summary>
        public GameObject RootGameObject;
        public object CustomData;
    }
}
