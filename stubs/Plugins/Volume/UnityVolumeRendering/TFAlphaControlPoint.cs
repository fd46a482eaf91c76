// Stand-in for UnityVolumeRendering TFAlphaControlPoint: an opacity at a normalised data value of a 1D transfer function.
namespace UnityVolumeRendering
{
    public struct TFAlphaControlPoint
    {
        public float dataValue;
        public float alphaValue;

        public TFAlphaControlPoint(float dataValue, float alphaValue)
        {
            this.dataValue = dataValue;
            this.alphaValue = alphaValue;
        }
    }
}
