/*
 * Turns DNA joint values into Unity transform data by building a 3×3 rotation from Euler degrees
 * and converting it to a quaternion. EulerToUnity and EulerToDnaQuat build the same product in
 * row-major nine-float arrays; only the Unity path flips the X axis before MatrixToQuat runs.
 * ApplyJointLocal reads one joint's translation, rotation and scale and writes them to a
 * Transform. All work goes through shared static scratch arrays, so calls must not run
 * concurrently.
 */
using UnityEngine;

namespace MHBridge
{
    /// <summary>
    /// Conversion of DNA joint values to Unity transforms.
    /// Rotations are composed as R = Rz·Ry·Rx from Euler degrees; for Unity the result is
    /// mirrored across X by S = diag(-1,1,1).
    /// </summary>
    public static class MHConvert
    {
        const float Deg2Rad = Mathf.PI / 180f;

        /// <summary>
        /// Shared row-major scratch matrices, element (i, j) at index i*3+j; every conversion
        /// overwrites them, so their contents are only valid inside one call.
        /// </summary>
        static readonly float[] _rx = new float[9], _ry = new float[9], _rz = new float[9];
        static readonly float[] _tmp = new float[9], _R = new float[9];

        /// <summary>
        /// Fills r with the right-handed rotation about X by a radians, overwriting all nine
        /// entries.
        /// </summary>
        static void RotX(float a, float[] r)
        {
            float c = Mathf.Cos(a), s = Mathf.Sin(a);
            r[0] = 1; r[1] = 0; r[2] = 0;
            r[3] = 0; r[4] = c; r[5] = -s;
            r[6] = 0; r[7] = s; r[8] = c;
        }

        static void RotY(float a, float[] r)
        {
            float c = Mathf.Cos(a), s = Mathf.Sin(a);
            r[0] = c; r[1] = 0; r[2] = s;
            r[3] = 0; r[4] = 1; r[5] = 0;
            r[6] = -s; r[7] = 0; r[8] = c;
        }

        static void RotZ(float a, float[] r)
        {
            float c = Mathf.Cos(a), s = Mathf.Sin(a);
            r[0] = c; r[1] = -s; r[2] = 0;
            r[3] = s; r[4] = c; r[5] = 0;
            r[6] = 0; r[7] = 0; r[8] = 1;
        }

        /// <summary>
        /// Writes o = a·b; o must be a different array from a and b because entries are written
        /// while a and b are still being read, which the distinct _tmp and _R arrays guarantee.
        /// </summary>
        static void Mul(float[] a, float[] b, float[] o)
        {
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                {
                    float s = 0;
                    for (int k = 0; k < 3; k++)
                        s += a[i * 3 + k] * b[k * 3 + j];
                    o[i * 3 + j] = s;
                }
        }

        /// <summary>
        /// Example: (0, 0, 90) gives Rz with m01 = -1 and m10 = 1; the mirror flips those to 1 and
        /// -1, and MatrixToQuat yields (0, 0, -0.707, 0.707), a -90° turn about Z.
        /// </summary>
        public static Quaternion EulerToUnity(float rxDeg, float ryDeg, float rzDeg)
        {
            RotX(rxDeg * Deg2Rad, _rx);
            RotY(ryDeg * Deg2Rad, _ry);
            RotZ(rzDeg * Deg2Rad, _rz);
            Mul(_rz, _ry, _tmp);   // R = Rz·Ry·Rx
            Mul(_tmp, _rx, _R);
            // negate row 0 and column 0 off the diagonal: M' = S·R·S
            float m00 = _R[0], m01 = -_R[1], m02 = -_R[2];
            float m10 = -_R[3], m11 = _R[4], m12 = _R[5];
            float m20 = -_R[6], m21 = _R[7], m22 = _R[8];
            return MatrixToQuat(m00, m01, m02, m10, m11, m12, m20, m21, m22);
        }

        /// <summary>
        /// Picks the branch with the largest of the trace and the three diagonal entries, so the
        /// divisor s stays well away from zero.
        /// </summary>
        static Quaternion MatrixToQuat(float m00, float m01, float m02,
                                       float m10, float m11, float m12,
                                       float m20, float m21, float m22)
        {
            float tr = m00 + m11 + m22;
            float w, x, y, z;
            if (tr > 0f)
            {
                // In this branch s equals 4w, so w = s/4 and the other parts are the antisymmetric
                // differences divided by s; the identity gives s = 4 and (0, 0, 0, 1).
                float s = Mathf.Sqrt(tr + 1f) * 2f;
                w = 0.25f * s;
                x = (m21 - m12) / s;
                y = (m02 - m20) / s;
                z = (m10 - m01) / s;
            }
            else if (m00 > m11 && m00 > m22)
            {
                // Used when the X diagonal dominates; here s equals 4x.
                float s = Mathf.Sqrt(1f + m00 - m11 - m22) * 2f;
                w = (m21 - m12) / s;
                x = 0.25f * s;
                y = (m01 + m10) / s;
                z = (m02 + m20) / s;
            }
            else if (m11 > m22)
            {
                // Used when the Y diagonal dominates; here s equals 4y.
                float s = Mathf.Sqrt(1f + m11 - m00 - m22) * 2f;
                w = (m02 - m20) / s;
                x = (m01 + m10) / s;
                y = 0.25f * s;
                z = (m12 + m21) / s;
            }
            else
            {
                // Remaining case, the Z diagonal dominates; here s equals 4z.
                float s = Mathf.Sqrt(1f + m22 - m00 - m11) * 2f;
                w = (m10 - m01) / s;
                x = (m02 + m20) / s;
                y = (m12 + m21) / s;
                z = 0.25f * s;
            }
            return new Quaternion(x, y, z, w);
        }

        /// <summary>
        /// Quaternion of an Euler rig value in the DNA's own frame: R = Rz·Ry·Rx without mirroring.
        /// </summary>
        public static Quaternion EulerToDnaQuat(float rxDeg, float ryDeg, float rzDeg)
        {
            // Same Rz·Ry·Rx product as EulerToUnity, but the matrix goes to MatrixToQuat
            // unchanged.
            RotX(rxDeg * Deg2Rad, _rx);
            RotY(ryDeg * Deg2Rad, _ry);
            RotZ(rzDeg * Deg2Rad, _rz);
            Mul(_rz, _ry, _tmp);
            Mul(_tmp, _rx, _R);
            float m00 = _R[0], m01 = _R[1], m02 = _R[2];
            float m10 = _R[3], m11 = _R[4], m12 = _R[5];
            float m20 = _R[6], m21 = _R[7], m22 = _R[8];
            return MatrixToQuat(m00, m01, m02, m10, m11, m12, m20, m21, m22);
        }

        // Applies one joint's nine values (translation, Euler rotation, scale) to a Transform.
        // Position mirrors x: (-tx, ty, tz).
        public static void ApplyJointLocal(Transform bone, float[] values, int baseIdx, float transScale)
        {
            // A missing bone is ignored before values is touched.
            if (bone == null) return;
            // transScale scales only the translation; for example baseIdx 18 reads values[18] to
            // values[26], and the scale entries are applied as is.
            float tx = values[baseIdx] * transScale;
            float ty = values[baseIdx + 1] * transScale;
            float tz = values[baseIdx + 2] * transScale;

            var pos = new Vector3(-tx, ty, tz);
            var quat = EulerToUnity(values[baseIdx + 3], values[baseIdx + 4], values[baseIdx + 5]);
            var scl = new Vector3(values[baseIdx + 6], values[baseIdx + 7], values[baseIdx + 8]);

            bone.localPosition = pos;
            bone.localRotation = quat;
            bone.localScale = scl;
        }
    }
}
