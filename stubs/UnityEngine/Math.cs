// Stand-in for the engine (Unity): the math value types that the scripts use.
using System;
using System.Globalization;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float X, float Y) { x = X; y = Y; }

        public static Vector2 zero { get { return new Vector2(0f, 0f); } }
        public static Vector2 one { get { return new Vector2(1f, 1f); } }
        public float magnitude { get { return (float)Math.Sqrt(x * x + y * y); } }

        public static Vector2 operator +(Vector2 A, Vector2 B) { return new Vector2(A.x + B.x, A.y + B.y); }
        public static Vector2 operator -(Vector2 A, Vector2 B) { return new Vector2(A.x - B.x, A.y - B.y); }
        public static Vector2 operator *(Vector2 A, float D) { return new Vector2(A.x * D, A.y * D); }
        public static Vector2 operator *(float D, Vector2 A) { return new Vector2(A.x * D, A.y * D); }
        /// <summary>
        /// Compares exactly, unlike Unity, whose Vector2 equality treats vectors closer than about
        /// 1e-5 as equal, so vectors that differ only by rounding count as different here.
        /// </summary>
        public static bool operator ==(Vector2 A, Vector2 B) { return A.x == B.x && A.y == B.y; }
        public static bool operator !=(Vector2 A, Vector2 B) { return !(A == B); }
        public static implicit operator Vector3(Vector2 V) { return new Vector3(V.x, V.y, 0f); }
        public static implicit operator Vector2(Vector3 V) { return new Vector2(V.x, V.y); }

        public override bool Equals(object Other) { return Other is Vector2 && this == (Vector2)Other; }
        public override int GetHashCode() { return x.GetHashCode() ^ (y.GetHashCode() << 2); }
        public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2})", x, y); }
    }

    public struct Vector2Int
    {
        public int x;
        public int y;

        public Vector2Int(int X, int Y) { x = X; y = Y; }

        public static Vector2Int zero { get { return new Vector2Int(0, 0); } }
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float X, float Y, float Z) { x = X; y = Y; z = Z; }
        public Vector3(float X, float Y) { x = X; y = Y; z = 0f; }

        public static Vector3 zero { get { return new Vector3(0f, 0f, 0f); } }
        public static Vector3 one { get { return new Vector3(1f, 1f, 1f); } }
        public static Vector3 forward { get { return new Vector3(0f, 0f, 1f); } }
        public static Vector3 back { get { return new Vector3(0f, 0f, -1f); } }

        public float magnitude { get { return (float)Math.Sqrt(x * x + y * y + z * z); } }
        public Vector3 normalized { get { float M = magnitude; return M > 1e-5f ? this / M : zero; } }

        public static Vector3 operator +(Vector3 A, Vector3 B) { return new Vector3(A.x + B.x, A.y + B.y, A.z + B.z); }
        public static Vector3 operator -(Vector3 A, Vector3 B) { return new Vector3(A.x - B.x, A.y - B.y, A.z - B.z); }
        public static Vector3 operator -(Vector3 A) { return new Vector3(-A.x, -A.y, -A.z); }
        public static Vector3 operator *(Vector3 A, float D) { return new Vector3(A.x * D, A.y * D, A.z * D); }
        public static Vector3 operator *(float D, Vector3 A) { return new Vector3(A.x * D, A.y * D, A.z * D); }
        public static Vector3 operator /(Vector3 A, float D) { return new Vector3(A.x / D, A.y / D, A.z / D); }
        public static bool operator ==(Vector3 A, Vector3 B) { return (A - B).magnitude < 1e-5f; }
        public static bool operator !=(Vector3 A, Vector3 B) { return !(A == B); }

        public static float Dot(Vector3 A, Vector3 B) { return A.x * B.x + A.y * B.y + A.z * B.z; }
        public static float Distance(Vector3 A, Vector3 B) { return (A - B).magnitude; }
        public static Vector3 Scale(Vector3 A, Vector3 B) { return new Vector3(A.x * B.x, A.y * B.y, A.z * B.z); }
        public static Vector3 Min(Vector3 A, Vector3 B) { return new Vector3(Math.Min(A.x, B.x), Math.Min(A.y, B.y), Math.Min(A.z, B.z)); }
        public static Vector3 Max(Vector3 A, Vector3 B) { return new Vector3(Math.Max(A.x, B.x), Math.Max(A.y, B.y), Math.Max(A.z, B.z)); }

        public static Vector3 Lerp(Vector3 A, Vector3 B, float T)
        {
            T = Mathf.Clamp01(T);
            return A + (B - A) * T;
        }

        /// <summary>
        /// Critically damped spring towards the target over the frame's Time.deltaTime, never
        /// passing the target.
        /// </summary>
        public static Vector3 SmoothDamp(Vector3 Current, Vector3 Target, ref Vector3 CurrentVelocity, float SmoothTime)
        {
            float DeltaTime = Time.deltaTime;
            SmoothTime = Math.Max(0.0001f, SmoothTime);
            float Omega = 2f / SmoothTime;
            float X = Omega * DeltaTime;
            float Exp = 1f / (1f + X + 0.48f * X * X + 0.235f * X * X * X);
            Vector3 Change = Current - Target;
            Vector3 Temp = (CurrentVelocity + Omega * Change) * DeltaTime;
            CurrentVelocity = (CurrentVelocity - Omega * Temp) * Exp;
            Vector3 Output = Target + (Change + Temp) * Exp;
            if (Dot(Target - Current, Output - Target) > 0f)
            {
                Output = Target;
                CurrentVelocity = Vector3.zero;
            }
            return Output;
        }

        /// <summary>
        /// Uses the approximate == above, unlike Unity, whose Vector3.Equals compares the
        /// components exactly.
        /// </summary>
        public override bool Equals(object Other) { return Other is Vector3 && this == (Vector3)Other; }
        public override int GetHashCode() { return x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2); }
        public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z); }
    }

    public struct Quaternion
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public Quaternion(float X, float Y, float Z, float W) { x = X; y = Y; z = Z; w = W; }

        public static Quaternion identity { get { return new Quaternion(0f, 0f, 0f, 1f); } }

        /// <summary>
        /// Rotates around z, then x, then y, as the engine does.
        /// </summary>
        public static Quaternion Euler(float X, float Y, float Z)
        {
            return Axis(0f, 1f, 0f, Y) * Axis(1f, 0f, 0f, X) * Axis(0f, 0f, 1f, Z);
        }
        public static Quaternion Euler(Vector3 Angles) { return Euler(Angles.x, Angles.y, Angles.z); }

        private static Quaternion Axis(float AX, float AY, float AZ, float Degrees)
        {
            double Half = Degrees * Math.PI / 360.0;
            float S = (float)Math.Sin(Half);
            return new Quaternion(AX * S, AY * S, AZ * S, (float)Math.Cos(Half));
        }

        public static Quaternion Inverse(Quaternion Q) { return new Quaternion(-Q.x, -Q.y, -Q.z, Q.w); }

        public Vector3 eulerAngles
        {
            get
            {
                // Matrix entries of the rotation, read back in the z, x, y order of Euler.
                float M02 = 2f * (x * z + w * y), M22 = 1f - 2f * (x * x + y * y);
                float M10 = 2f * (x * y + w * z), M11 = 1f - 2f * (x * x + z * z);
                float M12 = 2f * (y * z - w * x), M20 = 2f * (x * z - w * y), M00 = 1f - 2f * (y * y + z * z);
                double AngleX = Math.Asin(Math.Max(-1f, Math.Min(1f, -M12)));
                double AngleY, AngleZ;
                if (Math.Abs(M12) < 0.9999f)
                {
                    AngleY = Math.Atan2(M02, M22);
                    AngleZ = Math.Atan2(M10, M11);
                }
                else
                {
                    AngleY = Math.Atan2(-M20, M00);
                    AngleZ = 0.0;
                }
                return new Vector3(Wrap(AngleX), Wrap(AngleY), Wrap(AngleZ));
            }
        }

        private static float Wrap(double Radians)
        {
            float Degrees = (float)(Radians * 180.0 / Math.PI);
            while (Degrees < 0f) Degrees += 360f;
            while (Degrees >= 360f) Degrees -= 360f;
            return Degrees;
        }

        public static Quaternion operator *(Quaternion A, Quaternion B)
        {
            return new Quaternion(
                A.w * B.x + A.x * B.w + A.y * B.z - A.z * B.y,
                A.w * B.y + A.y * B.w + A.z * B.x - A.x * B.z,
                A.w * B.z + A.z * B.w + A.x * B.y - A.y * B.x,
                A.w * B.w - A.x * B.x - A.y * B.y - A.z * B.z);
        }

        public static Vector3 operator *(Quaternion Q, Vector3 V)
        {
            Quaternion R = Q * new Quaternion(V.x, V.y, V.z, 0f) * Inverse(Q);
            return new Vector3(R.x, R.y, R.z);
        }
    }

    public struct Bounds
    {
        private Vector3 m_Center;
        private Vector3 m_Extents;

        public Bounds(Vector3 Center, Vector3 Size) { m_Center = Center; m_Extents = Size * 0.5f; }

        public Vector3 center { get { return m_Center; } set { m_Center = value; } }
        public Vector3 extents { get { return m_Extents; } set { m_Extents = value; } }
        public Vector3 size { get { return m_Extents * 2f; } set { m_Extents = value * 0.5f; } }
        public Vector3 min { get { return m_Center - m_Extents; } set { SetMinMax(value, max); } }
        public Vector3 max { get { return m_Center + m_Extents; } set { SetMinMax(min, value); } }

        public void SetMinMax(Vector3 Min, Vector3 Max)
        {
            m_Extents = (Max - Min) * 0.5f;
            m_Center = Min + m_Extents;
        }

        public void Encapsulate(Vector3 Point) { SetMinMax(Vector3.Min(min, Point), Vector3.Max(max, Point)); }
        public void Encapsulate(Bounds Other)
        {
            Encapsulate(Other.min);
            Encapsulate(Other.max);
        }

        public override string ToString() { return string.Format("Center: {0}, Extents: {1}", m_Center, m_Extents); }
    }

    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float X, float Y, float Width, float Height) { x = X; y = Y; width = Width; height = Height; }

        public Vector2 position { get { return new Vector2(x, y); } }
        public Vector2 size { get { return new Vector2(width, height); } }
        /// <summary>
        /// These edges are read-only here, unlike Unity's Rect, where xMin, yMin, xMax and yMax can
        /// also be set.
        /// </summary>
        public float xMin { get { return x; } }
        public float yMin { get { return y; } }
        public float xMax { get { return x + width; } }
        public float yMax { get { return y + height; } }
    }

    public struct Ray
    {
        public Vector3 origin;
        public Vector3 direction;

        public Ray(Vector3 Origin, Vector3 Direction) { origin = Origin; direction = Direction.normalized; }

        public Vector3 GetPoint(float Distance) { return origin + direction * Distance; }
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float R, float G, float B, float A) { r = R; g = G; b = B; a = A; }
        public Color(float R, float G, float B) : this(R, G, B, 1f) { }

        public static Color white { get { return new Color(1f, 1f, 1f, 1f); } }
        public static Color black { get { return new Color(0f, 0f, 0f, 1f); } }
        public static Color clear { get { return new Color(0f, 0f, 0f, 0f); } }

        public static Color Lerp(Color A, Color B, float T)
        {
            T = Mathf.Clamp01(T);
            return new Color(A.r + (B.r - A.r) * T, A.g + (B.g - A.g) * T, A.b + (B.b - A.b) * T, A.a + (B.a - A.a) * T);
        }

        public static implicit operator Color(Color32 C) { return new Color(C.r / 255f, C.g / 255f, C.b / 255f, C.a / 255f); }

        public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a); }
    }

    public struct Color32
    {
        public byte r;
        public byte g;
        public byte b;
        public byte a;

        public Color32(byte R, byte G, byte B, byte A) { r = R; g = G; b = B; a = A; }

        public static implicit operator Color32(Color C)
        {
            return new Color32(ToByte(C.r), ToByte(C.g), ToByte(C.b), ToByte(C.a));
        }

        private static byte ToByte(float Value) { return (byte)Math.Round(Mathf.Clamp01(Value) * 255f); }
    }

    public static class Mathf
    {
        public const float PI = (float)Math.PI;
        public const float Deg2Rad = PI / 180f;

        public static float Clamp01(float Value) { return Value < 0f ? 0f : (Value > 1f ? 1f : Value); }
        public static float Clamp(float Value, float Min, float Max) { return Value < Min ? Min : (Value > Max ? Max : Value); }
        public static int Clamp(int Value, int Min, int Max) { return Value < Min ? Min : (Value > Max ? Max : Value); }
        public static float Lerp(float A, float B, float T) { return A + (B - A) * Clamp01(T); }
        public static float InverseLerp(float A, float B, float Value) { return A != B ? Clamp01((Value - A) / (B - A)) : 0f; }
        public static float Min(float A, float B) { return A < B ? A : B; }
        public static int Min(int A, int B) { return A < B ? A : B; }
        public static float Max(float A, float B) { return A > B ? A : B; }
        public static int Max(int A, int B) { return A > B ? A : B; }
        public static float Abs(float Value) { return Math.Abs(Value); }
        public static float Sqrt(float Value) { return (float)Math.Sqrt(Value); }
        public static float Tan(float Radians) { return (float)Math.Tan(Radians); }
    }

    public static class Random
    {
        private static System.Random s_Random = new System.Random();

        /// <summary>
        /// System.Random is used, so a seed gives a different sequence from the one Unity gives for
        /// the same seed.
        /// </summary>
        public static void InitState(int Seed) { s_Random = new System.Random(Seed); }
        /// <summary>
        /// NextDouble stays below 1, so this never returns 1, unlike Unity, whose Random.value can
        /// return 1.
        /// </summary>
        public static float value { get { return (float)s_Random.NextDouble(); } }
        /// <summary>
        /// The maximum is excluded; an empty range gives the minimum.
        /// </summary>
        public static int Range(int Min, int Max) { return Max > Min ? s_Random.Next(Min, Max) : Min; }
        /// <summary>
        /// Max is never returned because value stays below 1, unlike Unity's float Range, which
        /// includes Max.
        /// </summary>
        public static float Range(float Min, float Max) { return Min + (Max - Min) * value; }
    }
}
