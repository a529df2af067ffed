// Stand-in for Unity's Matrix4x4: only what the GUI's matrix needs.
namespace UnityEngine
{
    /// <summary>A 4 by 4 transform matrix, row by column.</summary>
    public struct Matrix4x4
    {
        /// <summary>
        /// Holds a 4 by 4 matrix for the GUI. A default-valued struct reads as identity here,
        /// unlike Unity, whose default Matrix4x4 is all zeros.
        /// </summary>
        readonly float[,] m;

        Matrix4x4(float[,] values) => m = values;

        float this[int row, int col] => m == null ? (row == col ? 1f : 0f) : m[row, col];

        public static Matrix4x4 identity => new Matrix4x4(new float[,] { { 1, 0, 0, 0 }, { 0, 1, 0, 0 }, { 0, 0, 1, 0 }, { 0, 0, 0, 1 } });

        /// <summary>Translation, rotation and scale, applied scale first.</summary>
        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
        {
            Vector3 x = q * new Vector3(s.x, 0f, 0f), y = q * new Vector3(0f, s.y, 0f), z = q * new Vector3(0f, 0f, s.z);
            return new Matrix4x4(new float[,]
            {
                { x.x, y.x, z.x, pos.x },
                { x.y, y.y, z.y, pos.y },
                { x.z, y.z, z.z, pos.z },
                { 0f, 0f, 0f, 1f },
            });
        }

        public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b)
        {
            var r = new float[4, 4];
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    for (int k = 0; k < 4; k++)
                        r[i, j] += a[i, k] * b[k, j];
            return new Matrix4x4(r);
        }

        public Vector3 MultiplyPoint3x4(Vector3 p) => new Vector3(
            this[0, 0] * p.x + this[0, 1] * p.y + this[0, 2] * p.z + this[0, 3],
            this[1, 0] * p.x + this[1, 1] * p.y + this[1, 2] * p.z + this[1, 3],
            this[2, 0] * p.x + this[2, 1] * p.y + this[2, 2] * p.z + this[2, 3]);
    }
}
