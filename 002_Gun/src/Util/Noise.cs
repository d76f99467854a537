namespace Util
{
    /// <summary>
    /// Smooth 3D gradient (Perlin) noise, mapped to 0..1: nearby points give nearby values, whole
    /// coordinates give 0.5.
    /// </summary>
    public static class Noise
    {
        private static readonly int[] perm = BuildPermutation();

        private static int[] BuildPermutation()
        {
            // A fixed shuffle, so the noise is the same on every run.
            int[] p = new int[256];
            for (int i = 0; i < 256; i++)
            {
                p[i] = i;
            }
            System.Random random = new System.Random(1234);
            for (int i = 255; i > 0; i--)
            {
                int j = random.Next(i + 1);
                int t = p[i];
                p[i] = p[j];
                p[j] = t;
            }
            int[] doubled = new int[512];
            for (int i = 0; i < 512; i++)
            {
                doubled[i] = p[i & 255];
            }
            return doubled;
        }

        public static float GetNoise(double x, double y, double z)
        {
            double fx = System.Math.Floor(x);
            double fy = System.Math.Floor(y);
            double fz = System.Math.Floor(z);
            int X = (int)((long)fx & 255);
            int Y = (int)((long)fy & 255);
            int Z = (int)((long)fz & 255);
            x -= fx;
            y -= fy;
            z -= fz;
            double u = Fade(x);
            double v = Fade(y);
            double w = Fade(z);

            int a = perm[X] + Y;
            int aa = perm[a] + Z;
            int ab = perm[a + 1] + Z;
            int b = perm[X + 1] + Y;
            int ba = perm[b] + Z;
            int bb = perm[b + 1] + Z;

            double result = Lerp(w,
                Lerp(v, Lerp(u, Grad(perm[aa], x, y, z), Grad(perm[ba], x - 1, y, z)),
                        Lerp(u, Grad(perm[ab], x, y - 1, z), Grad(perm[bb], x - 1, y - 1, z))),
                Lerp(v, Lerp(u, Grad(perm[aa + 1], x, y, z - 1), Grad(perm[ba + 1], x - 1, y, z - 1)),
                        Lerp(u, Grad(perm[ab + 1], x, y - 1, z - 1), Grad(perm[bb + 1], x - 1, y - 1, z - 1))));
            // Gradient noise stays about within -1..1; the clamp keeps the mapped value in 0..1.
            result = System.Math.Max(-1.0, System.Math.Min(1.0, result));
            return (float)((result + 1.0) * 0.5);
        }

        private static double Fade(double t)
        {
            return t * t * t * (t * (t * 6 - 15) + 10);
        }

        private static double Lerp(double t, double a, double b)
        {
            return a + t * (b - a);
        }

        /// <summary>
        /// Dot product with one of twelve edge directions of a cube, picked by the hash.
        /// </summary>
        private static double Grad(int hash, double x, double y, double z)
        {
            int h = hash & 15;
            double u = h < 8 ? x : y;
            double v = h < 4 ? y : (h == 12 || h == 14 ? x : z);
            return ((h & 1) == 0 ? u : -u) + ((h & 2) == 0 ? v : -v);
        }
    }
}
