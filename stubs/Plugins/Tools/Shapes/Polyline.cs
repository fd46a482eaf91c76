// Stand-in for Shapes Polyline: a line through points, drawn with a colour and thickness (values kept, nothing drawn).
using System.Collections.Generic;
using UnityEngine;

namespace Shapes
{
    public class Polyline : MonoBehaviour
    {
        public List<PolylinePoint> points = new List<PolylinePoint>();

        public PolylineGeometry Geometry { get; set; } = PolylineGeometry.Flat2D;
        public bool Closed { get; set; } = true;
        public float Thickness { get; set; } = 0.125f;
        public Color Color { get; set; } = Color.white;
        public int RenderQueue { get; set; } = -1;

        public void AddPoint(Vector3 pos) => points.Add(new PolylinePoint(pos));
    }
}
