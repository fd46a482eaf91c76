// Stand-in for UnityEngine.UIElements.Painter2D, LineCap, LineJoin, ArcDirection and FillRule (Unity UI Toolkit): vector drawing API that records state and draws nothing.
namespace UnityEngine.UIElements
{
    public enum LineCap { Butt = 0, Round = 1 }

    public enum LineJoin { Miter = 0, Bevel = 1, Round = 2 }

    public enum ArcDirection { Clockwise = 0, CounterClockwise = 1 }

    public enum FillRule { NonZero = 0, OddEven = 1 }

    public class Painter2D : System.IDisposable
    {
        public float lineWidth { get; set; } = 1f;
        public Color strokeColor { get; set; } = new Color(0, 0, 0, 1);
        public Color fillColor { get; set; } = new Color(1, 1, 1, 1);
        public LineJoin lineJoin { get; set; }
        public LineCap lineCap { get; set; }
        public float miterLimit { get; set; } = 10f;

        /// <summary>
        /// These methods have empty bodies, so Stroke and Fill draw nothing here, unlike Unity,
        /// where they tessellate the current path into the element's mesh.
        /// </summary>
        public void BeginPath() { }
        public void ClosePath() { }
        public void MoveTo(Vector2 pos) { }
        public void LineTo(Vector2 pos) { }
        public void ArcTo(Vector2 p1, Vector2 p2, float radius) { }
        public void Arc(Vector2 center, float radius, Angle startAngle, Angle endAngle, ArcDirection direction = ArcDirection.Clockwise) { }
        public void BezierCurveTo(Vector2 p1, Vector2 p2, Vector2 p3) { }
        public void QuadraticCurveTo(Vector2 p1, Vector2 p2) { }
        public void Stroke() { }
        public void Fill(FillRule fillRule = FillRule.NonZero) { }
        public void Clear() { }
        public void Dispose() { }
    }
}
