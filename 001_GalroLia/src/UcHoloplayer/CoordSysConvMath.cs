/*
 * Converts positions and rotations between a web scene's coordinate frame and Unity's. Positions
 * only swap the x and z axes, so the two position methods undo each other. Web rotations are Euler
 * angles in radians held in the first three components of a Float4. They are negated, turned into
 * degrees and composed from per-axis Unity quaternions, with variants that add a 90 degree yaw,
 * flip the y angle for animation data, or start from XMP angles. The Unity-to-web direction swaps
 * quaternion components, reads Unity's Euler angles and converts them back to negated radians.
 */
using UnityEngine;

namespace UcHoloplayer
{
    /**
     * Mathematical conversions from the WebGL coordinate system to the Unity coordinate system and the other way around.
     */
    public class CoordSysConvMath
    {
        /**
         * From web rotation (e.g. from easyTag.initial.rotation) to unity rotation (e.g. camera.rotation) but with
         * different storage format: WebRot is (#,#,#,#) UnityRot is (#,#,#) -> (X=pitch, Y=yaw, Z=roll)
         **/
        public static Vector3 fromWebRotToUnityPitchRoll(Float4 webRot)
        {
            Vector3 rot = fromWebToUnityQuat(webRot).eulerAngles;

            // Unity's eulerAngles lie in [0, 360), so x ends up in (-360, 0] and y in [180, 540);
            // the results are not wrapped back into range.
            rot.x = -rot.x;
            rot.y = 180 + rot.y;

            return rot;
        }

        public static Quaternion fromWebToUnityAnimQuat(Float4 rotI)
        {
            // fromWebToUnityQuat2 negates y again, so the animation path uses +y in degrees while
            // x and z stay negated.
            rotI.y *= -1;
            return fromWebToUnityQuat2(rotI);
        }

        static Quaternion fromWebToUnityQuat(Float4 webRot)
        {
            Vector3 eulerAngles = fromWebRotToUnityEuler(webRot);
            Quaternion X = Quaternion.Euler(eulerAngles.x, 0, 0);
            Quaternion Y = Quaternion.Euler(0, eulerAngles.y, 0);
            Quaternion Z = Quaternion.Euler(0, 0, eulerAngles.z);
            // Under Unity's quaternion product, the Z rotation acts on a vector first, then Y,
            // then X.
            return X * Y * Z;
        }

        static Vector3 fromWebRotToUnityEuler(Float4 webRot)
        {
            // Example: webRot.y = π/2 gives 180 - 90 = 90 degrees, and 0 gives 180.
            return new Vector3
            {
                x = -webRot.x * Mathf.Rad2Deg,
                y = 180 - webRot.y * Mathf.Rad2Deg,
                z = -webRot.z * Mathf.Rad2Deg
            };
        }



        public static Vector3 fromWebToUnityPos(Float4 webPos)
        {
            // Example: web (1, 2, 3) becomes Unity (3, 2, 1), and fromUnityToWebPos maps it back
            // to (1, 2, 3) with w = 0.
            return new Vector3(webPos.z, webPos.y, webPos.x);
        }

        public static Float4 fromUnityToWebPos(Vector3 unityPos)
        {
            return new Float4(unityPos.z, unityPos.y, unityPos.x, 0.0f);
        }

        public static Quaternion fromWebToUnityQuat3(Float4 webRot)
        {
            // The extra 90 degree yaw is applied in local space after the converted rotation;
            // fromWebToUnityQuat4 uses -90 instead.
            Quaternion rot3 = fromWebToUnityQuat2(webRot) * Quaternion.Euler(0, 90, 0);
            return rot3;
        }
        internal static Quaternion fromWebToUnityQuat4(Float4 webRot)
        {
            Quaternion rot3 = fromWebToUnityQuat2(webRot) * Quaternion.Euler(0, -90, 0);
            return rot3;
        }

        public static Float4 fromUnityToWebQuat3(Quaternion unityRot)
        {
            // The -90 degree yaw cancels the +90 that fromWebToUnityQuat3 adds, before the plain
            // conversion runs.
            Quaternion unityRot2 = unityRot * Quaternion.Euler(0, -90, 0);
            return fromUnityToWebQuat(unityRot2);
        }

        public static Float4 fromUnityToWebQuat(Quaternion unityRot)
        {
            // Only the x and y components trade places; z and w stay where they are.
            unityRot = new Quaternion(unityRot.y, unityRot.x, unityRot.z, unityRot.w);

            Vector3 eulerAngles = unityRot.eulerAngles;
            eulerAngles *= -1 * Mathf.Deg2Rad;
            // The degrees are negated and turned into radians, then stored in web order: Unity z
            // first, then x, then y, with w = 0.
            Float4 rot = new Float4(eulerAngles.z, eulerAngles.x, eulerAngles.y, /* w*/ 0);
            return rot;
        }



        public static Quaternion fromWebToUnityQuat2(Float4 webRot)
        {
            // Web z feeds the Unity X rotation and web x feeds the Unity Z rotation; all three
            // angles are negated radians converted to degrees.
            float z = webRot.z * -1 * Mathf.Rad2Deg;
            float y = webRot.y * -1 * Mathf.Rad2Deg;
            float x = webRot.x * -1 * Mathf.Rad2Deg;
            Quaternion X = Quaternion.Euler(z, 0, 0);
            Quaternion Y = Quaternion.Euler(0, y, 0);
            Quaternion Z = Quaternion.Euler(0, 0, x);
            // Here X acts on a vector first, then Y, then Z, which is the reverse of
            // fromWebToUnityQuat's order.
            Quaternion unityRot = Z * Y * X;
            return unityRot;
        }

        public static Quaternion fromXmpToUnityRotQuad(Vector3 xmpRotation)
        {
            Quaternion r = Quaternion.Euler(0, 180, 0);
            // The XMP angles are in radians; the 180 degree yaw is applied afterwards in world
            // space, turning the result half around the up axis.
            Quaternion returnQ = r * Quaternion.Euler(xmpRotation * Mathf.Rad2Deg);
            return returnQ;
        }
    }
}
