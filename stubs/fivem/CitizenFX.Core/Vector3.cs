// Stand-in for FiveM's CitizenFX.Core Vector3 (client and server builds): only the members this project calls.
using System;
using System.Globalization;

namespace CitizenFX.Core
{
    /// <summary>
    /// Only a subset of the CitizenFX Vector3 members exists here; members such as Normalize, Dot
    /// or Cross are absent.
    /// </summary>
    public struct Vector3 : IEquatable<Vector3>
    {
        public float X;
        public float Y;
        public float Z;

        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static Vector3 Zero => new Vector3(0f, 0f, 0f);

        public bool IsZero => X == 0f && Y == 0f && Z == 0f;

        public float Length() => (float)Math.Sqrt(LengthSquared());

        public float LengthSquared() => X * X + Y * Y + Z * Z;

        public float DistanceToSquared(Vector3 position) => (position - this).LengthSquared();

        public float DistanceTo(Vector3 position) => (float)Math.Sqrt(DistanceToSquared(position));

        public float DistanceToSquared2D(Vector3 position)
        {
            var dx = position.X - X;
            var dy = position.Y - Y;
            return dx * dx + dy * dy;
        }

        public float DistanceTo2D(Vector3 position) => (float)Math.Sqrt(DistanceToSquared2D(position));

        public static float Distance(Vector3 a, Vector3 b) => a.DistanceTo(b);

        public static float DistanceSquared(Vector3 a, Vector3 b) => a.DistanceToSquared(b);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);

        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);

        public static Vector3 operator -(Vector3 a) => new Vector3(-a.X, -a.Y, -a.Z);

        public static Vector3 operator *(Vector3 a, float scale) => new Vector3(a.X * scale, a.Y * scale, a.Z * scale);

        public static Vector3 operator *(float scale, Vector3 a) => a * scale;

        public static bool operator ==(Vector3 a, Vector3 b) => a.Equals(b);

        public static bool operator !=(Vector3 a, Vector3 b) => !a.Equals(b);

        public bool Equals(Vector3 other) => X == other.X && Y == other.Y && Z == other.Z;

        public override bool Equals(object obj) => obj is Vector3 other && Equals(other);

        public override int GetHashCode() => (X.GetHashCode() * 397 ^ Y.GetHashCode()) * 397 ^ Z.GetHashCode();

        /// <summary>
        /// Uses the invariant culture, whereas the CitizenFX Vector3 formats with the current
        /// culture, so the decimal separator can differ under some locales.
        /// </summary>
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "X:{0} Y:{1} Z:{2}", X, Y, Z);
    }
}
