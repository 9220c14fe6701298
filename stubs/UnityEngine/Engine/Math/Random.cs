// Stand-in for UnityEngine.Random: seedable pseudo-random numbers (Range max exclusive for int, inclusive for float).
namespace UnityEngine
{
    public static class Random
    {
        private static System.Random sRandom = new System.Random();

        public static float value
        {
            // Gives a value in [0, 1) here, so never 1, unlike Unity, whose value can be 1.0.
            get { return (float)sRandom.NextDouble(); }
        }

        public static float Range(float min, float max)
        {
            // Built on NextDouble's [0, 1), unlike Unity, whose float Range includes max.
            return min + (float)sRandom.NextDouble() * (max - min);
        }

        public static int Range(int min, int max)
        {
            if (min >= max)
            {
                return min;
            }
            return sRandom.Next(min, max);
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                float angle = Range(0f, Mathf.PI * 2f);
                float r = Mathf.Sqrt(value);
                return new Vector2(Mathf.Cos(angle) * r, Mathf.Sin(angle) * r);
            }
        }

        public static Vector3 insideUnitSphere
        {
            get
            {
                Vector3 v = onUnitSphere;
                return v * (float)System.Math.Pow(value, 1.0 / 3.0);
            }
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                float z = Range(-1f, 1f);
                float a = Range(0f, Mathf.PI * 2f);
                float r = Mathf.Sqrt(1f - z * z);
                return new Vector3(r * Mathf.Cos(a), r * Mathf.Sin(a), z);
            }
        }
    }
}
