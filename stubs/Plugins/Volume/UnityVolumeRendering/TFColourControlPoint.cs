// Stand-in for UnityVolumeRendering TFColourControlPoint: a colour at a normalised data value of a 1D transfer function.
using UnityEngine;

namespace UnityVolumeRendering
{
    public struct TFColourControlPoint
    {
        public float dataValue;
        public Color colourValue;

        public TFColourControlPoint(float dataValue, Color colourValue)
        {
            this.dataValue = dataValue;
            this.colourValue = colourValue;
        }
    }
}
