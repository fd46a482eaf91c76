/*
 * Shows a surface asset in the Unity scene, either as TriLib-imported meshes from its OBJ file or,
 * when the line-renderer flag is set, as a Shapes polyline through the file's vertices. Four flags
 * are read from the model's metadata in the constructor and written back, with a change
 * registered, when a setter sees a new value. Mesh import is asynchronous: OnMaterialLoaded fills
 * the renderer map, sets shaders, texture, centring and scale, and only then calls base.Load,
 * while the polyline path finishes before Load returns. The Set methods retune the mapped
 * materials from an asset setting, and Unload destroys the object and empties the map.
 */
#nullable enable

using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Dravinor.Data;
using Dravinor.Models;
using RTG;
using Shapes;
using UnityEngine;
using UnityEngine.SceneManagement;

using static UnityEngine.Object;

namespace Dravinor.ViewModels
{
	public class SurfaceAssetViewModel : AssetViewModel
	{
	    /// <summary>
	    /// Property IDs are looked up once and shared by every instance, so the SetFloat calls
	    /// below skip a string lookup each time.
	    /// </summary>
	    private static readonly int alphaId = Shader.PropertyToID("_Alpha");
		private static readonly int metallicId = Shader.PropertyToID("_Metallic");
	    private static readonly int glossinessId = Shader.PropertyToID("_Glossiness");
	    /// <summary>
	    /// Both shaders are found by name once; the opaque variant is chosen when alpha or
	    /// smoothness reaches 1, the transparent one below that.
	    /// </summary>
	    private static readonly Shader opaqueVertexColorShader = Shader.Find("Custom/VertexColorLitOpaque");
	    private static readonly Shader transparentVertexColorShader = Shader.Find("Custom/VertexColorLitTransparent");

		private const string ASSET_PARENT_TAG = "AssetParent";

		/// <summary>
		/// Base colour that SetBrightness scales; white for sculpted and segmented meshes,
		/// otherwise the material's colour after its texture is set.
		/// </summary>
		private Color initialMaterialColor;

		/// <summary>
		/// Keyed by each renderer's GameObject name as imported, before OnMaterialLoaded renames
		/// the objects; Dictionary.Add throws if two renderers share a name.
		/// </summary>
		public Dictionary<string, MeshRenderer> MeshRenderers { get; private set; } = new Dictionary<string, MeshRenderer>();
		/// <summary>
		/// Shared by all instances and created on first use; LoadAssetFiles reassigns its fields
		/// before each import.
		/// </summary>
		private static TriLibCore.AssetLoaderOptions? assetLoaderOptions;

		const string DOES_OPTIMIZE_MESH_PROPERTY = "does_optimize_mesh";
		const string LOAD_VERTEX_COLOR_PROPERTY = "load_vertex_color";
		const string CENTER_MODEL = "center_model";
		const string USE_LINE_RENDERER = "use_line_renderer";

		bool doesOptimizeMesh;
		public bool DoesOptimizeMesh
		{
			get { return doesOptimizeMesh; }
			set
			{
				// Metadata is written and a change registered only when the value really changes;
				// the other three flags follow the same rule.
				if (doesOptimizeMesh != value)
				{
					doesOptimizeMesh = value;
					AssetModel.SetMetadataValue(DOES_OPTIMIZE_MESH_PROPERTY, value.ToString());
					RegisterChange();
				}
			}
		}

		bool importVertexColor;
		public bool ImportVertexColor
		{
			get { return importVertexColor; }
			set
			{
				if (importVertexColor != value)
				{
					importVertexColor = value;
					AssetModel.SetMetadataValue(LOAD_VERTEX_COLOR_PROPERTY, value.ToString());
					RegisterChange();
				}
			}
		}

		bool centerModel;
		public bool CenterModel
		{
			get { return centerModel; }
			set
			{
				if (centerModel != value)
				{
					centerModel = value;
					AssetModel.SetMetadataValue(CENTER_MODEL, value.ToString());
					RegisterChange();
				}
			}
		}

		public override AssetType Type => AssetType.Surface;

		public SurfaceAssetModel? SurfaceAssetModel => AssetModel as SurfaceAssetModel;
		
		public SurfaceAssetModel.AssetSubType SubType => ((SurfaceAssetModel)AssetModel).SubType;

		bool useLineRenderer;
		public bool UseLineRenderer
		{
			get { return useLineRenderer; }
			set
			{
				if (useLineRenderer != value)
				{
					useLineRenderer = value;
					AssetModel.SetMetadataValue(USE_LINE_RENDERER, value.ToString());
					RegisterChange();
				}
			}
		}
		Polyline polyLine;

		public SurfaceAssetViewModel(AssetModel assetModel) : base(assetModel)
		{
			// Missing metadata makes the first three flags true and useLineRenderer false; a
			// stored value must parse with bool.Parse, which accepts the "True" and "False" that
			// the setters write.
			doesOptimizeMesh = AssetModel.GetMetadataValue(DOES_OPTIMIZE_MESH_PROPERTY) == null || bool.Parse(AssetModel.GetMetadataValue(DOES_OPTIMIZE_MESH_PROPERTY));
			importVertexColor = AssetModel.GetMetadataValue(LOAD_VERTEX_COLOR_PROPERTY) == null || bool.Parse(AssetModel.GetMetadataValue(LOAD_VERTEX_COLOR_PROPERTY));
			centerModel = AssetModel.GetMetadataValue(CENTER_MODEL) == null || bool.Parse(AssetModel.GetMetadataValue(CENTER_MODEL));
			useLineRenderer = AssetModel.GetMetadataValue(USE_LINE_RENDERER) != null && bool.Parse(AssetModel.GetMetadataValue(USE_LINE_RENDERER));
		}

		public override void Load()
		{
			// A second call while loading or loaded does nothing.
			if (IsLoaded || IsLoading)
			{
				return;
			}

			// The mesh path stays Loading after this method returns, until OnMaterialLoaded calls
			// base.Load or the error callback sets Failed.
			AssetLoadStatus = LoadStatus.Loading;
			if (!useLineRenderer)
			{
				LoadAssetFiles();
			}
			else
			{
				LoadLineFromOBJFile(SurfaceAssetModel!.ObjFile!.LocalPath);
			}

			// Both paths create GameObject before returning, so it can be named and parented now
			// even while meshes are still arriving; an active object tagged AssetParent must
			// exist.
			GameObject!.name = Id;
			GameObject parentGameObjectObj = GameObject.FindGameObjectWithTag(ASSET_PARENT_TAG);
			GameObject.transform.SetParent(parentGameObjectObj.transform);
		}

		public override void Unload()
		{
			// An asset still loading is not unloaded, so its wrapper is kept.
			if (!IsLoaded)
			{
				return;
			}

			if (GameObject != null)
			{
				Destroy(GameObject);
			}

			// Emptying the map lets a later Load register the same renderer names without a
			// duplicate-key error.
			MeshRenderers.Clear();

			base.Unload();
		}

		internal void SetSmoothness(float value)
		{
			if (!GameObject || !IsLoaded)
			{
				Logger.LogWarning("Cannot set smoothness on null object");
				return;
			}

			var subType = SubType;

			switch (subType)
			{
				case SurfaceAssetModel.AssetSubType.Sculpted:
					// For sculpted meshes the value acts as opacity: 0.4 selects the transparent
					// shader with _Alpha 0.4, while 1 or more goes back to the opaque shader.
					if (value >= 1)
					{
						foreach (var meshRenderer in MeshRenderers.Values)
						{
							meshRenderer.material.shader = opaqueVertexColorShader;
						}
					}
					else
					{
						foreach (var meshRenderer in MeshRenderers.Values)
						{
							meshRenderer.material.shader = transparentVertexColorShader;
							meshRenderer.material.SetFloat(alphaId, value);
						}
					}

					break;
				case SurfaceAssetModel.AssetSubType.Photogrammetry:
				case SurfaceAssetModel.AssetSubType.Segmented:
				// Other subtypes take the value as glossiness.
				default:
					foreach (var meshRenderer in MeshRenderers.Values)
					{
						meshRenderer.material.SetFloat(glossinessId, value);
					}

					break;
			}
		}

		internal void SetBrightness(float brightness)
		{
			if (!GameObject || !IsLoaded)
			{
				Logger.LogWarning($"Cannot set brightness on null object");
				return;
			}

			var subType = SubType;
			switch (subType)
			{
				case SurfaceAssetModel.AssetSubType.Sculpted:
					foreach (var meshRenderer in MeshRenderers.Values)
					{
						// Each call starts from the stored base colour, so calls do not compound;
						// the three-argument Color sets alpha to 1, and white at 0.5 gives (0.5,
						// 0.5, 0.5, 1).
						meshRenderer.material.color = new Color(initialMaterialColor.r * brightness, initialMaterialColor.g * brightness, initialMaterialColor.b * brightness);
					}
					break;
				case SurfaceAssetModel.AssetSubType.Photogrammetry:
				case SurfaceAssetModel.AssetSubType.Segmented:
				default:
					foreach (var meshRenderer in MeshRenderers.Values)
					{
						meshRenderer.material.color = new Color(initialMaterialColor.r * brightness, initialMaterialColor.g * brightness, initialMaterialColor.b * brightness);
					}
					break;
			}
		}

		internal void SetMetallic(float metallic)
		{
			if (!GameObject || !IsLoaded)
			{
				Logger.LogWarning($"Cannot set metallic on null object");
				return;
			}

			var subType = SubType;

			foreach (var meshRenderer in MeshRenderers.Values)
			{
				// Metallic is set the same way for every subtype.
				meshRenderer.material.SetFloat(metallicId, metallic);
			}
		}

		internal void SetColor(Color newColor)
		{
			if (useLineRenderer)
			{
				// polyLine is assigned only by LoadLineFromOBJFile, the path this flag selects.
				polyLine.Color = newColor;
			}
			else if (newColor.a >= 1)
			{
				foreach (var meshRenderer in MeshRenderers.Values)
				{
					meshRenderer.material.shader = opaqueVertexColorShader;
					meshRenderer.material.color = newColor;
				}
			}
			else
			{
				foreach (var meshRenderer in MeshRenderers.Values)
				{
					meshRenderer.material.shader = transparentVertexColorShader;
					meshRenderer.material.color = newColor;
				}
			}
		}

		internal void SetChildColor(Color newColor, string childAssetName)
		{
			// A name with no registered renderer is ignored.
			if (!MeshRenderers.TryGetValue(childAssetName, out MeshRenderer meshRenderer))
			{
				return;
			}

			if (newColor.a >= 1)
			{
				meshRenderer.material.shader = opaqueVertexColorShader;
			}
			else
			{
				meshRenderer.material.shader = transparentVertexColorShader;
			}

			meshRenderer.material.color = newColor;
		}

		void LoadAssetFiles()
		{
			Logger.LogInfo("Loading asset " + Id + " of surface type", this);

			SurfaceAssetModel? surfaceAssetModel = (SurfaceAssetModel)AssetModel;
			if (surfaceAssetModel == null)
			{
				Logger.LogDebug($"Cannot load Obj file with a null SurfaceAssetModel. Did you initialize it?");
				return;
			}

			SyncableFile objFile = surfaceAssetModel.ObjFile!;

			// Created once and kept for every later surface load.
			assetLoaderOptions ??= TriLibCore.AssetLoader.CreateDefaultLoaderOptions(false, false);

			assetLoaderOptions.GenerateColliders = true;
			assetLoaderOptions.OptimizeMeshes = DoesOptimizeMesh;
			assetLoaderOptions.ImportTextures = false;
			assetLoaderOptions.ImportMaterials = false;
			assetLoaderOptions.ImportTangents = false;
            assetLoaderOptions.ImportBlendShapes = false;
            assetLoaderOptions.ImportBlendShapeNormals = false;
            assetLoaderOptions.Timeout = 120;
            assetLoaderOptions.ReadEnabled = true;
            assetLoaderOptions.UseUnityNativeNormalCalculator = true;
            assetLoaderOptions.UseUnityNativeTextureLoader = true;
            assetLoaderOptions.UseSharedMaterials = false;
            // Vertex colours are imported only for sculpted or segmented models, and only when the
            // flag allows it.
            assetLoaderOptions.ImportColors = (SubType == SurfaceAssetModel.AssetSubType.Sculpted || SubType == SurfaceAssetModel.AssetSubType.Segmented) && ImportVertexColor;
			
			// Passed below as wrapperGameObject, so the imported model sits under this object,
			// which Load names and parents.
			GameObject = new GameObject(Id);

			if (CenterModel)
            {
				assetLoaderOptions!.ScaleFactor = 0.01f;
            }
			assetLoaderOptions!.ScaleFactor = 0.01f;

			string localPath = objFile.LocalPath;

			TriLibCore.AssetLoader.LoadModelFromFile(localPath, onLoad: (TriLibCore.AssetLoaderContext obj) =>
			{
				Logger.LogInfo("Model loaded successfully!", this);
			}, onMaterialsLoad: OnMaterialLoaded,
			onProgress: (TriLibCore.AssetLoaderContext _, float progress) =>
			{
				// TriLib reports a fraction, stored here as a percentage.
				LoadProgress = progress * 100;
			}, onError: (TriLibCore.IContextualizedError obj) =>
			{
				Logger.LogError($"An error occurred while loading your Model: {obj.GetInnerException()}", this, false);
				// The load has failed: its wrapper is destroyed, as Unload would, and a later Load
				// can try again.
				Destroy(GameObject);
				AssetLoadStatus = LoadStatus.Failed;
			}, wrapperGameObject: GameObject, assetLoaderOptions: assetLoaderOptions, null, false,
			null, false);
		}

		private void OnMaterialLoaded(TriLibCore.AssetLoaderContext context)
		{
			// Outside the theater and the quiz scenes the loaded root is destroyed and base.Load is
			// never reached, so the asset stays in the Loading state.
			if (SceneManager.GetActiveScene() != SceneManager.GetSceneByName("DravinorTheater") && SceneManager.GetActiveScene() != SceneManager.GetSceneByName("AssessmentGame"))
			{
				Logger.LogWarning("Cannot load surface asset outside of DravinorTheater or AssessmentGame", context);
				Destroy(context.RootGameObject);
				return;
			}

			Logger.LogInfo("Material loaded", this);

			GameObject root = context.RootGameObject;

			// A texture file may be absent; it is used only when its local copy exists.
			SyncableFile? textureFile = ((SurfaceAssetModel)AssetModel).TextureFile;
			// An edited asset setting must be active here; its smoothness seeds the non-sculpted
			// material.
			SurfaceAssetSettingModel editedAssetSetting = (SurfaceAssetSettingModel)ActiveAssetSettingViewModel.EditedAssetSetting!;

			MeshRenderer[] meshRenderers = root.GetComponentsInChildren<MeshRenderer>();

			var subType = SubType;
			if (subType == SurfaceAssetModel.AssetSubType.Sculpted || subType == SurfaceAssetModel.AssetSubType.Segmented)
			{
				float max_maxScale = 0;

				// Each renderer is registered, given the opaque vertex-colour shader, and its
				// largest bounds side kept if it beats the running maximum.
				for (int i = 0; i < meshRenderers.Length; i++)
				{
					MeshRenderer meshRenderer = meshRenderers[i];
					MeshRenderers.Add(meshRenderer.name, meshRenderer);

					meshRenderer.material.shader = opaqueVertexColorShader;
					max_maxScale = Mathf.Max(meshRenderer.bounds.size.x,
						meshRenderer.bounds.size.y,
						meshRenderer.bounds.size.z,
						max_maxScale);
				}

				// scale to within the reasonable bounds of the edit panel, give a little room to breath
				if (CenterModel && max_maxScale > 0.0f)
                {
					// With a largest side of 2.828 the factor is 0.5, so that side ends at 1.414
					// units.
					float scaleFactor = 1.414f / max_maxScale;
					root.transform.localScale = new Vector3(scaleFactor, scaleFactor, scaleFactor);
                }

				initialMaterialColor = Color.white;
			}
			else
			{
				float maxScale = 0;
				// Only the first renderer and the first child of the root are used; a model with
				// none would throw here.
				MeshRenderer meshRenderer = meshRenderers[0];
				GameObject model = root.GetAllChildren()[0];
				MeshRenderers.Add(meshRenderer.name, meshRenderer);

				Material material = meshRenderer.material;
				material.SetFloat(glossinessId, editedAssetSetting.Smoothness);

				// Loading the texture from SyncableFile so can persist after deletion of model from Poly
				if (textureFile != null && textureFile.LocalFileExists)
				{
					// The 2×2 size is replaced by the image's own size when LoadImage succeeds; on
					// failure the material keeps no texture.
					var tex = new Texture2D(2, 2);
					if (tex.LoadImage(File.ReadAllBytes(textureFile.LocalPath)))
					{
						Logger.LogDebug("Texture loaded successfully", this);
						material.mainTexture = tex;
					}
				}

				// Read after the texture is set, as the base for SetBrightness.
				initialMaterialColor = material.color;

				if (CenterModel)
                {
					// The model is turned half a turn about Y, then moved by its bounds centre
					// with y negated, taken through its transform.
					model.transform.Rotate(0.0f, 180.0f, 0.0f);
					Vector3 center = meshRenderer.bounds.center;
					model.transform.position += model.transform.TransformPoint(new Vector3(center.x, -center.y, center.z));

					// scale to within the reasonable bounds of the edit panel, give a little room to breath
					maxScale = Mathf.Max(meshRenderer.bounds.size.x, meshRenderer.bounds.size.y, meshRenderer.bounds.size.z);
					if (maxScale > 0.0f)
                    {
						float scaleFactor = 1.414f / maxScale;
						root.transform.localScale = new Vector3(scaleFactor, scaleFactor, scaleFactor);
                    }
				}
			}

			// Called only once the renderer map is filled and materials set, so later Set calls
			// find every renderer.
			base.Load();
			// Every object in the hierarchy takes the asset Id as its name; the map keys were
			// captured before this and still hold the imported names.
			root.GetAllChildrenAndSelf().ForEach(gameObject =>
			{
				gameObject.name = Id;
			});
		}

        private void LoadLineFromOBJFile(string path)
        {
			List<Vector3> vertices = new List<Vector3>();
			foreach (var line in File.ReadLines(path))
            {
				// Only vertex lines are read. Each line is expected to be "v x y z" with single
				// spaces, and the numbers are parsed with the invariant culture.
				if (line.StartsWith("v "))
                {
					// Fields after z, such as vertex colours, are ignored.
					string[] words = line.Split(' ');
					float x = float.Parse(words[1], CultureInfo.InvariantCulture);
					float y = float.Parse(words[2], CultureInfo.InvariantCulture);
					float z = float.Parse(words[3], CultureInfo.InvariantCulture);
					vertices.Add(new Vector3(x, y, z));
                }
            }
			// Left unnamed here; Load names and parents it after this returns.
			GameObject = new GameObject();
			var newPolyline = new GameObject();
			newPolyline.transform.parent = GameObject.transform;
			// The negative X scale mirrors the points, and 0.01 matches the scale factor used for
			// mesh imports.
			newPolyline.transform.localScale = new Vector3(-0.01f, 0.01f, 0.01f);
			polyLine = newPolyline.AddComponent<Polyline>();
			polyLine.points.Clear();
			polyLine.Geometry = PolylineGeometry.Billboard;
			polyLine.Closed = false;
			polyLine.Thickness = 0.01f;
			polyLine.Color = Color.cyan;
			polyLine.RenderQueue = 1;

			// Points follow file order, and the open polyline does not join the last point back to
			// the first.
			vertices.ForEach(vertice => { polyLine.AddPoint(vertice); });

			// This path is synchronous, so the asset is loaded before Load returns.
			base.Load();
		}

		public override void SetPropertiesWithAssetSetting(AssetSettingModel assetSetting)
		{
			// Settings are ignored until the asset is loaded or when they are not surface
			// settings.
			if (assetSetting is SurfaceAssetSettingModel surfaceAssetSetting && IsLoaded)
            {
				SetBrightness(surfaceAssetSetting.Brightness);
				SetSmoothness(surfaceAssetSetting.Smoothness);
				SetMetallic(surfaceAssetSetting.Metallic);

				// Per-child colours take precedence; one colour for the whole model is applied
				// only to sculpted or segmented models without child settings.
				if (surfaceAssetSetting.HasChildAssetSetting())
				{
					foreach (var childAssetSetting in surfaceAssetSetting.ChildAssetSettingList)
					{
						SetChildColor(childAssetSetting.Color, childAssetSetting.Name);
					}
				}
				else if (SubType == SurfaceAssetModel.AssetSubType.Sculpted || SubType == SurfaceAssetModel.AssetSubType.Segmented)
				{
					SetColor(surfaceAssetSetting.Color);
				}
			}
		}

		/// <summary>
		/// True when more than one renderer was registered, which only sculpted and segmented loads
		/// can produce.
		/// </summary>
		public bool HasSubmeshes()
		{
			return MeshRenderers.Count > 1;
		}
	}
}
