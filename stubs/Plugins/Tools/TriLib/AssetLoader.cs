// Stand-in for TriLibCore AssetLoader (loads OBJ, STL and PLY into a GameObject tree with real meshes on the next frame; other formats end in onError).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;

namespace TriLibCore
{
    public static class AssetLoader
    {
        public static AssetLoaderOptions CreateDefaultLoaderOptions(bool generateAssets = false, bool supressWarning = false) => new AssetLoaderOptions();

        /// <summary>
        /// Starts loading; on the next frame builds the model under wrapperGameObject, then calls onProgress (0, then 1),
        /// onLoad and onMaterialsLoad, or onError when the file cannot be read. A load whose wrapper is destroyed meanwhile is dropped.
        /// </summary>
        public static AssetLoaderContext LoadModelFromFile(string path, Action<AssetLoaderContext> onLoad = null,
            Action<AssetLoaderContext> onMaterialsLoad = null, Action<AssetLoaderContext, float> onProgress = null,
            Action<IContextualizedError> onError = null, GameObject wrapperGameObject = null, AssetLoaderOptions assetLoaderOptions = null,
            object customContextData = null, bool haltTask = false, Action<AssetLoaderContext> onPreLoad = null, bool isZipFile = false)
        {
            var context = new AssetLoaderContext
            {
                Filename = path, Options = assetLoaderOptions ?? CreateDefaultLoaderOptions(), WrapperGameObject = wrapperGameObject,
                CustomData = customContextData,
            };
            bool hadWrapper = wrapperGameObject is not null;
            var runner = new GameObject("TriLib Loader").AddComponent<LoadRunner>();
            runner.Work = () =>
            {
                if (hadWrapper && wrapperGameObject == null) return;
                onPreLoad?.Invoke(context);
                onProgress?.Invoke(context, 0f);
                List<MeshData> meshes;
                try { meshes = Read(path); }
                catch (Exception e)
                {
                    var error = new ContextualizedError(e, context);
                    if (onError != null) onError(error); else Debug.LogError(error.ToString());
                    return;
                }
                context.RootGameObject = Build(meshes, Path.GetFileNameWithoutExtension(path), wrapperGameObject, context.Options);
                onProgress?.Invoke(context, 1f);
                onLoad?.Invoke(context);
                onMaterialsLoad?.Invoke(context);
            };
            return context;
        }

        static List<MeshData> Read(string path)
        {
            if (string.IsNullOrEmpty(path)) throw new ArgumentException("No model path was given.");
            if (!File.Exists(path)) throw new FileNotFoundException($"Model file not found: {path}", path);
            switch (Path.GetExtension(path).ToLowerInvariant())
            {
                case ".obj": return ObjReader.Read(path);
                case ".stl": return StlReader.Read(path);
                case ".ply": return PlyReader.Read(path);
                // Any other extension fails, unlike TriLib, which also loads formats such as FBX,
                // glTF and 3MF.
                default: throw new NotSupportedException($"The TriLib stand-in reads .obj, .stl and .ply only, not {Path.GetExtension(path)}.");
            }
        }

        // File axes are right-handed: x is mirrored into Unity's left-handed axes, which flips the triangle winding too.
        static GameObject Build(List<MeshData> meshes, string name, GameObject wrapper, AssetLoaderOptions options)
        {
            var root = new GameObject(name);
            if (wrapper != null) root.transform.SetParent(wrapper.transform, false);
            var used = new HashSet<string>();
            foreach (var data in meshes)
            {
                string childName = data.Name;
                for (int i = 1; !used.Add(childName); i++) childName = data.Name + "_" + i;
                var child = new GameObject(childName);
                child.transform.SetParent(root.transform, false);

                int n = data.Positions.Count;
                var mesh = new Mesh { name = childName };
                if (n > 65535) mesh.indexFormat = IndexFormat.UInt32;
                float s = options.ScaleFactor;
                mesh.vertices = data.Positions.Select(p => new Vector3(-p.x * s, p.y * s, p.z * s)).ToArray();
                if (data.UVs.Count == n) mesh.uv = data.UVs.ToArray();
                if (options.ImportColors && data.Colors.Count == n) mesh.colors = data.Colors.ToArray();
                var tris = data.Triangles.ToArray();
                for (int i = 0; i + 2 < tris.Length; i += 3) (tris[i + 1], tris[i + 2]) = (tris[i + 2], tris[i + 1]);
                mesh.triangles = tris;
                if (data.Normals.Count == n && !options.UseUnityNativeNormalCalculator)
                    mesh.normals = data.Normals.Select(v => new Vector3(-v.x, v.y, v.z)).ToArray();
                else mesh.RecalculateNormals();

                child.AddComponent<MeshFilter>().sharedMesh = mesh;
                // Each mesh gets a new, plain Standard material and no textures, unlike TriLib,
                // which builds materials and textures from the model file.
                child.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard")) { name = childName };
                if (options.GenerateColliders && tris.Length > 0) child.AddComponent<MeshCollider>().sharedMesh = mesh;
            }
            return root;
        }
    }
}
