// Stands in for the engine's UnityEngine.Matrix4x4: a 4x4 float matrix for transforms and projections.
using System;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>
    /// A 4x4 matrix; mRC is row R, column C. Points are columns, so a * b applies b first.
    /// </summary>
    public struct Matrix4x4
    {
        public float m00;
        public float m10;
        public float m20;
        public float m30;
        public float m01;
        public float m11;
        public float m21;
        public float m31;
        public float m02;
        public float m12;
        public float m22;
        public float m32;
        public float m03;
        public float m13;
        public float m23;
        public float m33;

        public static Matrix4x4 identity
        {
            get
            {
                Matrix4x4 result = new Matrix4x4();
                result.m00 = result.m11 = result.m22 = result.m33 = 1f;
                return result;
            }
        }

        /// <summary>
        /// The element at row, column: the fields lie column by column, so it is the field row + 4 * column after m00.
        /// </summary>
        public float this[int row, int column]
        {
            get { return Unsafe.Add(ref this.m00, Matrix4x4.Index(row, column)); }
            set { Unsafe.Add(ref this.m00, Matrix4x4.Index(row, column)) = value; }
        }

        /// <summary>
        /// The inverse, by Gauss-Jordan elimination with partial pivoting; a singular matrix gives the zero matrix.
        /// </summary>
        public Matrix4x4 inverse
        {
            get
            {
                Matrix4x4 source = this;
                Matrix4x4 result = Matrix4x4.identity;
                for (int column = 0; column < 4; column++)
                {
                    int pivot = column;
                    for (int row = column + 1; row < 4; row++)
                    {
                        if (Math.Abs(source[row, column]) > Math.Abs(source[pivot, column]))
                        {
                            pivot = row;
                        }
                    }

                    if (source[pivot, column] == 0f)
                    {
                        return new Matrix4x4();
                    }

                    for (int k = 0; k < 4; k++)
                    {
                        float swap = source[column, k];
                        source[column, k] = source[pivot, k];
                        source[pivot, k] = swap;
                        swap = result[column, k];
                        result[column, k] = result[pivot, k];
                        result[pivot, k] = swap;
                    }

                    float scale = 1f / source[column, column];
                    for (int k = 0; k < 4; k++)
                    {
                        source[column, k] *= scale;
                        result[column, k] *= scale;
                    }

                    for (int row = 0; row < 4; row++)
                    {
                        float factor = source[row, column];
                        if (row == column || factor == 0f)
                        {
                            continue;
                        }

                        for (int k = 0; k < 4; k++)
                        {
                            source[row, k] -= factor * source[column, k];
                            result[row, k] -= factor * result[column, k];
                        }
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Translation, rotation and scale: scales first, then rotates, then moves.
        /// </summary>
        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
        {
            Vector3 axisX = q * new Vector3(s.x, 0f, 0f);
            Vector3 axisY = q * new Vector3(0f, s.y, 0f);
            Vector3 axisZ = q * new Vector3(0f, 0f, s.z);
            Matrix4x4 result = new Matrix4x4();
            result.SetColumn(0, new Vector4(axisX.x, axisX.y, axisX.z, 0f));
            result.SetColumn(1, new Vector4(axisY.x, axisY.y, axisY.z, 0f));
            result.SetColumn(2, new Vector4(axisZ.x, axisZ.y, axisZ.z, 0f));
            result.SetColumn(3, new Vector4(pos.x, pos.y, pos.z, 1f));
            return result;
        }

        public Vector4 GetColumn(int i)
        {
            return new Vector4(this[0, i], this[1, i], this[2, i], this[3, i]);
        }

        public void SetColumn(int i, Vector4 v)
        {
            this[0, i] = v.x;
            this[1, i] = v.y;
            this[2, i] = v.z;
            this[3, i] = v.w;
        }

        /// <summary>
        /// Transforms a position, with the perspective divide.
        /// </summary>
        public Vector3 MultiplyPoint(Vector3 v)
        {
            Vector4 result = this * new Vector4(v.x, v.y, v.z, 1f);
            return new Vector3(result.x, result.y, result.z) / result.w;
        }

        /// <summary>
        /// Transforms a direction: no translation.
        /// </summary>
        public Vector3 MultiplyVector(Vector3 v)
        {
            Vector4 result = this * new Vector4(v.x, v.y, v.z, 0f);
            return new Vector3(result.x, result.y, result.z);
        }

        public static Matrix4x4 operator *(Matrix4x4 lhs, Matrix4x4 rhs)
        {
            Matrix4x4 result = new Matrix4x4();
            for (int row = 0; row < 4; row++)
            {
                for (int column = 0; column < 4; column++)
                {
                    result[row, column] = lhs[row, 0] * rhs[0, column] + lhs[row, 1] * rhs[1, column] + lhs[row, 2] * rhs[2, column] + lhs[row, 3] * rhs[3, column];
                }
            }

            return result;
        }

        public static Vector4 operator *(Matrix4x4 lhs, Vector4 v)
        {
            return new Vector4(
                lhs.m00 * v.x + lhs.m01 * v.y + lhs.m02 * v.z + lhs.m03 * v.w,
                lhs.m10 * v.x + lhs.m11 * v.y + lhs.m12 * v.z + lhs.m13 * v.w,
                lhs.m20 * v.x + lhs.m21 * v.y + lhs.m22 * v.z + lhs.m23 * v.w,
                lhs.m30 * v.x + lhs.m31 * v.y + lhs.m32 * v.z + lhs.m33 * v.w);
        }

        private static int Index(int row, int column)
        {
            // Row and column must each be 0 to 3, or IndexOutOfRangeException is thrown. Unity
            // checks only the combined index row + 4 * column, so, for example, row 4 of column 0
            // reads m01 there but throws here.
            if ((uint)row > 3 || (uint)column > 3)
            {
                throw new IndexOutOfRangeException("Invalid matrix index!");
            }

            return row + column * 4;
        }
    }
}
