// Stand-in for UnityEngine.UIElements.Translate, Rotate, Scale, Angle and AngleUnit (Unity UI Toolkit): transform style values.
using System;

namespace UnityEngine.UIElements
{
    public enum AngleUnit
    {
        Degree = 0,
        Gradian = 1,
        Radian = 2,
        Turn = 3,
    }

    public struct Angle : IEquatable<Angle>
    {
        public Angle(float value) : this(value, AngleUnit.Degree) { }

        public Angle(float value, AngleUnit unit)
        {
            this.value = value;
            this.unit = unit;
        }

        public float value { get; set; }
        public AngleUnit unit { get; set; }

        public static Angle Degrees(float value) => new Angle(value, AngleUnit.Degree);
        public static Angle Radians(float value) => new Angle(value, AngleUnit.Radian);
        public static Angle Turns(float value) => new Angle(value, AngleUnit.Turn);
        public static Angle Gradians(float value) => new Angle(value, AngleUnit.Gradian);

        public float ToDegrees() => unit switch
        {
            AngleUnit.Radian => value * 180f / MathF.PI,
            AngleUnit.Turn => value * 360f,
            AngleUnit.Gradian => value * 0.9f,
            _ => value,
        };

        public float ToRadians() => ToDegrees() * MathF.PI / 180f;

        public static implicit operator Angle(float value) => new Angle(value);

        public static bool operator ==(Angle a, Angle b) => a.Equals(b);
        public static bool operator !=(Angle a, Angle b) => !a.Equals(b);
        public bool Equals(Angle other) => value.Equals(other.value) && unit == other.unit;
        public override bool Equals(object obj) => obj is Angle a && Equals(a);
        public override int GetHashCode() => HashCode.Combine(value, unit);
        /// <summary>
        /// Prints the enum name after the number, e.g. 90 degrees gives "90Degree". Unity prints a
        /// USS unit suffix such as "deg", "rad", "grad" or "turn".
        /// </summary>
        public override string ToString() => $"{value}{unit}";
    }

    public struct Translate : IEquatable<Translate>
    {
        public Translate(Length x, Length y) : this(x, y, 0) { }

        public Translate(Length x, Length y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public Length x { get; set; }
        public Length y { get; set; }
        public float z { get; set; }

        /// <summary>
        /// Unity's Translate.None() sets a none flag that equality compares, so it differs from a
        /// zero translation. Here it is plain default and equals default(Translate).
        /// </summary>
        public static Translate None() => default;

        public static bool operator ==(Translate a, Translate b) => a.Equals(b);
        public static bool operator !=(Translate a, Translate b) => !a.Equals(b);
        public bool Equals(Translate other) => x == other.x && y == other.y && z.Equals(other.z);
        public override bool Equals(object obj) => obj is Translate t && Equals(t);
        public override int GetHashCode() => HashCode.Combine(x, y, z);
        public override string ToString() => $"{x} {y} {z}";
    }

    public struct Rotate : IEquatable<Rotate>
    {
        public Rotate(Angle angle)
        {
            this.angle = angle;
        }

        public Angle angle { get; set; }

        public static Rotate None() => default;

        public static bool operator ==(Rotate a, Rotate b) => a.Equals(b);
        public static bool operator !=(Rotate a, Rotate b) => !a.Equals(b);
        public bool Equals(Rotate other) => angle == other.angle;
        public override bool Equals(object obj) => obj is Rotate r && Equals(r);
        public override int GetHashCode() => angle.GetHashCode();
        public override string ToString() => angle.ToString();
    }

    public struct Scale : IEquatable<Scale>
    {
        public Scale(Vector2 scale)
        {
            value = new Vector3(scale.x, scale.y, 1);
        }

        public Scale(Vector3 scale)
        {
            value = scale;
        }

        public Vector3 value { get; set; }

        /// <summary>
        /// Unity's Scale.None() also sets a none flag that equality compares. Here it is an
        /// ordinary (1, 1, 1) scale, equal to new Scale(new Vector3(1, 1, 1)).
        /// </summary>
        public static Scale None() => new Scale(new Vector3(1, 1, 1));

        public static bool operator ==(Scale a, Scale b) => a.Equals(b);
        public static bool operator !=(Scale a, Scale b) => !a.Equals(b);
        public bool Equals(Scale other) => value.Equals(other.value);
        public override bool Equals(object obj) => obj is Scale s && Equals(s);
        public override int GetHashCode() => value.GetHashCode();
        public override string ToString() => value.ToString();
    }
}
