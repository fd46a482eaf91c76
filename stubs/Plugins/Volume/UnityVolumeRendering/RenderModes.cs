// Stand-in for UnityVolumeRendering RenderMode (the app's fork names: Direct, MIP, Isosurface) and TFRenderMode (1D or 2D transfer function).
namespace UnityVolumeRendering
{
    public enum RenderMode { Direct, MIP, Isosurface }

    public enum TFRenderMode { TF1D, TF2D }
}
