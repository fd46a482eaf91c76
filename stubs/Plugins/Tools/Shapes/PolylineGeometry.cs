// Stand-in for Shapes (Freya Holmér) PolylineGeometry: how a polyline's thickness is laid out.
namespace Shapes
{
    public enum PolylineGeometry { Flat2D, Billboard }
}
