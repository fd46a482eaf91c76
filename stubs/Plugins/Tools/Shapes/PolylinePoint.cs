// Stand-in for Shapes PolylinePoint: one point of a polyline, with its own colour and thickness factor.
using UnityEngine;

namespace Shapes
{
    public struct PolylinePoint
    {
        public Vector3 point;
        public Color color;
        public float thickness;

        public PolylinePoint(Vector3 point) : this(point, Color.white, 1f) { }
        public PolylinePoint(Vector3 point, Color color, float thickness) { this.point = point; this.color = color; this.thickness = thickness; }
    }
}
