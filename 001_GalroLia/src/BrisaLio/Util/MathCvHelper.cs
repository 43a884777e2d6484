/*
 * Converts a marker rotation reported by the detector into a Unity world rotation. It inverts the
 * rotation, moves its Euler angles onto Unity's axes and composes the result with the camera's
 * world rotation. A second class times the steps of each frame with a shared stopwatch and logs
 * how long each step took. calcMarkerWorldRot is the public entry point and routes to variant9,
 * which also overwrites the caller's ref argument with the remapped marker rotation.
 * PerformanceEvaluator expects Start, then AddEvent calls, then Stop and Print for each round;
 * Start clears the events, so Print has to run before the next Start.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BrisaLio.Util
{
    /// <summary>
    /// Each conversion takes the camera's world rotation and the marker rotation by ref. Several of
    /// them write the remapped marker-space rotation back into that ref parameter, so the caller
    /// sees the changed value after the call.
    /// </summary>
    public static class MathCvHelper
    {
        /// <summary>
        /// Delegates to variant9. After the call, markerRotInMarkerSpace holds the marker rotation
        /// already remapped to Unity axes but not yet multiplied by the camera rotation, and the
        /// return value is camWorldRot times that rotation.
        /// </summary>
        public static Quaternion calcMarkerWorldRot(Quaternion camWorldRot, ref Quaternion markerRotInMarkerSpace)
        {
            return variant9(camWorldRot, ref markerRotInMarkerSpace);
        }
        /// <summary>
        /// Inverts the marker rotation, then rebuilds it from a fixed base rotation (90, 180, 0)
        /// followed by the inverse's angles reordered and sign-flipped: new x = -old x, new y =
        /// -old z, new z = old y.
        /// </summary>
        static Quaternion variant9(Quaternion camWorldRot, ref Quaternion markerRotInMarkerSpace)
        {
            // The inversion has to come before eulerAngles is read, because the remap below works
            // on the inverse's angles, not on the raw detector rotation.
            markerRotInMarkerSpace = Quaternion.Inverse(markerRotInMarkerSpace);

            // eulerAngles returns each component in 0..360, so -30 degrees arrives here as 330.
            // Negating it gives -330, which Quaternion.Euler treats as the same rotation as 30.
            Vector3 angles = markerRotInMarkerSpace.eulerAngles;
            markerRotInMarkerSpace = Quaternion.Euler(90, 180, 0); // transform to Unity CS
            // The right-hand factor rotates a vector first, so the remapped angles act before the
            // base rotation. Example: inverse angles (10, 20, 30) become Euler(-10, -30, 20).
            markerRotInMarkerSpace = markerRotInMarkerSpace * Quaternion.Euler(-angles.x, -angles.z, angles.y);

            // The camera rotation goes on the left so the marker rotation, expressed relative to
            // the camera, is carried into world space.
            Quaternion ret = camWorldRot * markerRotInMarkerSpace; // cam rotation * maker rotation
            return ret;
        }
        /// <summary>
        /// Uses the same base rotation as variant9 but skips the inversion and uses the signs (x,
        /// z, -y). It returns the remapped marker-space rotation itself, the same value it writes
        /// into the ref parameter.
        /// </summary>
        static Quaternion variant8(Quaternion camWorldRot, ref Quaternion markerRotInMarkerSpace)
        {
            Vector3 angles = markerRotInMarkerSpace.eulerAngles;
            markerRotInMarkerSpace = Quaternion.Euler(90, 180, 0); // transform to Unity CS
            markerRotInMarkerSpace = markerRotInMarkerSpace * Quaternion.Euler(angles.x, angles.z, -angles.y);

            Quaternion ret = markerRotInMarkerSpace;
            return ret;
        }
        /// <summary>
        /// Does the same inversion and remap as variant9 but returns the marker-space result
        /// without composing it with the camera rotation.
        /// </summary>
        static Quaternion variant7(Quaternion camWorldRot, ref Quaternion markerRotInMarkerSpace)
        {
            markerRotInMarkerSpace = Quaternion.Inverse(markerRotInMarkerSpace);

            Vector3 angles = markerRotInMarkerSpace.eulerAngles;
            markerRotInMarkerSpace = Quaternion.Euler(90, 180, 0); // transform to Unity CS
            markerRotInMarkerSpace = markerRotInMarkerSpace * Quaternion.Euler(-angles.x, -angles.z, angles.y);

            Quaternion ret = markerRotInMarkerSpace;
            return ret;
        }
        static Quaternion variant6(Quaternion camWorldRot, ref Quaternion markerRotInMarkerSpace)
        {
            Vector3 angles = markerRotInMarkerSpace.eulerAngles;
            markerRotInMarkerSpace = Quaternion.Euler(90, 180, 0); // transform to Unity CS
            markerRotInMarkerSpace = markerRotInMarkerSpace * Quaternion.Euler(angles.x, angles.z, -angles.y);

            Quaternion ret = markerRotInMarkerSpace;
            return ret;
        }

        /// <summary>
        /// Builds the rotation from separate single-axis quaternions so the order is explicit: x *
        /// z * y applies y first, then z, then x.
        /// </summary>
        static Quaternion variant5(Quaternion camWorldRot, ref Quaternion markerRotInMarkerSpace)
        {
            // for cam markers (should only be used with markers in the same coordinate system)
            markerRotInMarkerSpace = Quaternion.Inverse(markerRotInMarkerSpace);
            invertRotationAxes(markerRotInMarkerSpace, -1, -1, 1);
            markerRotInMarkerSpace = Quaternion.Inverse(markerRotInMarkerSpace);

            Vector3 angles = markerRotInMarkerSpace.eulerAngles;

            Quaternion x;
            // The sign of the x angle depends on z. When z is strictly between 90 and 270 the x
            // angle is kept, otherwise it is negated. Example: z = 180 keeps x, while z = 90 or
            // exactly 270 negates it.
            if(angles.z > 90 && angles.z < 270){
                x = Quaternion.Euler(angles.x, 0, 0);
            }
            else{
                x = Quaternion.Euler(-angles.x, 0, 0);
            }
            Quaternion y = Quaternion.Euler(0, -angles.y, 0);
            Quaternion z = Quaternion.Euler(0, 0, angles.z);
            markerRotInMarkerSpace = x * z * y;

            // The rebuilt rotation is inverted and placed after the camera rotation. The fixed
            // (-90, 180, 0) correction is multiplied on the right, so it acts in the marker's
            // local frame.
            Quaternion markerWorldRot = camWorldRot * Quaternion.Inverse(markerRotInMarkerSpace);
            markerWorldRot *= Quaternion.Euler(new Vector3(-90, 180, 0));

            return markerWorldRot;
        }

        /// <summary>
        /// Composes x * z * y from the angles with x and y negated and z kept. It inverts that,
        /// places it after the camera rotation and applies the (-90, 180, 0) correction locally.
        /// </summary>
        static Quaternion variant4(Quaternion camWorldRot, ref Quaternion markerRotInMarkerSpace)
        {
            markerRotInMarkerSpace = Quaternion.Inverse(markerRotInMarkerSpace);
            invertRotationAxes(markerRotInMarkerSpace, -1, 1, -1);
            markerRotInMarkerSpace = Quaternion.Inverse(markerRotInMarkerSpace);

            Vector3 angles = markerRotInMarkerSpace.eulerAngles;

            Quaternion x = Quaternion.Euler(-angles.x, 0, 0);
            Quaternion y = Quaternion.Euler(0, -angles.y, 0);
            Quaternion z = Quaternion.Euler(0, 0, angles.z);
            markerRotInMarkerSpace = x * z * y;

            Quaternion markerWorldRot = camWorldRot * Quaternion.Inverse(markerRotInMarkerSpace);
            markerWorldRot *= Quaternion.Euler(new Vector3(-90, 180, 0));

            return markerWorldRot;
        }

        static Quaternion variant3(Quaternion camWorldRot, ref Quaternion markerRotInMarkerSpace)
        {
            markerRotInMarkerSpace = Quaternion.Inverse(markerRotInMarkerSpace);
            invertRotationAxes(markerRotInMarkerSpace, -1, -1, 1);
            markerRotInMarkerSpace = Quaternion.Inverse(markerRotInMarkerSpace);

            Vector3 angles = markerRotInMarkerSpace.eulerAngles;

            // Mirrors variant5's branch: here x is negated when z is strictly between 90 and 270,
            // and kept otherwise.
            Quaternion x;
            if(angles.z > 90 && angles.z < 270){
                x = Quaternion.Euler(-angles.x, 0, 0);
            }
            else{
                x = Quaternion.Euler(angles.x, 0, 0);
            }
            Quaternion y = Quaternion.Euler(0, -angles.y, 0);
            Quaternion z = Quaternion.Euler(0, 0, angles.z);
            markerRotInMarkerSpace = x * z * y;

            Quaternion markerWorldRot = camWorldRot * Quaternion.Inverse(markerRotInMarkerSpace);
            markerWorldRot *= Quaternion.Euler(new Vector3(-90, 180, 0));

            return markerWorldRot;
        }

        static Quaternion variant2(Quaternion camWorldRot, ref Quaternion markerRotInMarkerSpace)
        {
            markerRotInMarkerSpace = Quaternion.Inverse(markerRotInMarkerSpace);
            invertRotationAxes(markerRotInMarkerSpace, -1, -1, 1);
            markerRotInMarkerSpace = Quaternion.Inverse(markerRotInMarkerSpace);

            Vector3 angles = markerRotInMarkerSpace.eulerAngles;

            Quaternion x = Quaternion.Euler(-angles.x, 0, 0);
            Quaternion y = Quaternion.Euler(0, -angles.y, 0);
            Quaternion z = Quaternion.Euler(0, 0, angles.z);
            markerRotInMarkerSpace = x * z * y;

            Quaternion markerWorldRot = camWorldRot * Quaternion.Inverse(markerRotInMarkerSpace);
            markerWorldRot *= Quaternion.Euler(new Vector3(-90, 180, 0));

            return markerWorldRot;
        }

        /// <summary>
        /// Round-trips the inverse through toMatrixR(-1, -1, 1) and toQuaternion. It then maps axes
        /// differently from the other variants: Unity x takes -z, y takes -x, z takes y, composed
        /// as x * y * z. The final correction is only (-90, 0, 0).
        /// </summary>
        static Quaternion variant1(Quaternion camWorldRot, ref Quaternion markerRotInMarkerSpace)
        {
            // for cam markers (should only be used with markers in the same coordinate system)
            markerRotInMarkerSpace = Quaternion.Inverse(markerRotInMarkerSpace);
            Matrix4x4 mat = markerRotInMarkerSpace.toMatrixR(-1, -1, 1);
            markerRotInMarkerSpace = mat.toQuaternion();

            markerRotInMarkerSpace = Quaternion.Inverse(markerRotInMarkerSpace);
            Vector3 angles = markerRotInMarkerSpace.eulerAngles;

            Quaternion x = Quaternion.Euler(-angles.z, 0, 0);
            Quaternion y = Quaternion.Euler(0, -angles.x, 0);
            Quaternion z = Quaternion.Euler(0, 0, angles.y);
            markerRotInMarkerSpace = x * y * z;

            Quaternion markerWorldRot = camWorldRot * Quaternion.Inverse(markerRotInMarkerSpace);
            markerWorldRot *= Quaternion.Euler(new Vector3(-90, 0, 0));

            return markerWorldRot;
        }

        /// <summary>
        /// Does the same matrix round trip as variant1 but keeps each angle on its own axis, with x
        /// and y negated. It composes x * z * y and applies the (-90, 0, 0) correction.
        /// </summary>
        static Quaternion variant1Old(Quaternion camWorldRot, ref Quaternion markerRotInMarkerSpace)
        {
            // for cam markers (should only be used with markers in the same coordinate system)
            markerRotInMarkerSpace = Quaternion.Inverse(markerRotInMarkerSpace);
            Matrix4x4 mat = markerRotInMarkerSpace.toMatrixR(-1, -1, 1);
            markerRotInMarkerSpace = mat.toQuaternion();
            markerRotInMarkerSpace = Quaternion.Inverse(markerRotInMarkerSpace);

            Vector3 angles = markerRotInMarkerSpace.eulerAngles;

            Quaternion x = Quaternion.Euler(-angles.x, 0, 0);
            Quaternion y = Quaternion.Euler(0, -angles.y, 0);
            Quaternion z = Quaternion.Euler(0, 0, angles.z);
            markerRotInMarkerSpace = x * z * y;

            Quaternion markerWorldRot = camWorldRot * Quaternion.Inverse(markerRotInMarkerSpace);
            markerWorldRot *= Quaternion.Euler(new Vector3(-90, 0, 0));

            return markerWorldRot;
        }

        /// <summary>
        /// Multiplies each Euler angle by its factor and rebuilds the rotation. Because eulerAngles
        /// yields 0..360, (350, 20, 0) with factors (-1, 1, -1) becomes Euler(-350, 20, 0), which
        /// equals (10, 20, 0).
        /// </summary>
        public static Quaternion invertRotationAxes(Quaternion worldRotFromCpp, float xF, float yF, float zF)
        {
            Vector3 cppEuler = worldRotFromCpp.eulerAngles;
            Quaternion ret = Quaternion.Euler(cppEuler.x * xF, cppEuler.y * yF, cppEuler.z * zF);
            return ret;
        }

        /// <summary>
        /// Negates the x and z Euler angles and keeps y. Example: (0, 45, 10) becomes (0, 45, -10).
        /// </summary>
        public static Quaternion fixOdometryCamRot(Quaternion worldRotFromCpp)
        {
            return MathCvHelper.invertRotationAxes(worldRotFromCpp, -1, 1, -1);
        }
    }
}

/// <summary>
/// Measures one round at a time with a single Stopwatch and a list of named timestamps, then logs
/// the round time, a smoothed average and each step's share of the round.
/// </summary>
public class PerformanceEvaluator
{
    /// <summary>
    /// Counts the Start calls made while enabled. Print uses it to choose the smoothing weight.
    /// </summary>
    private long roundCounter = 0;

    /// <summary>
    /// avg in ms
    /// </summary>
    private double avg = 0;

    /// <summary>
    /// Created on the first GetSharedInstance call and returned on every later one.
    /// </summary>
    static PerformanceEvaluator instance = null;
    System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
    /// <summary>
    /// When false, Start, Stop, Restart, AddEvent and Print return at once, so timing, events and
    /// the average stay frozen.
    /// </summary>
    bool enabled = true;

    /// <summary>
    /// Holds (elapsed ms, name) pairs in the order they were recorded since the last Start. Print
    /// reports the gaps between neighbours.
    /// </summary>
    List<RenraVo.SimpleUi.Util.Pair<long, string>> eventList = new List<RenraVo.SimpleUi.Util.Pair<long, string>>();

    public PerformanceEvaluator()
    {

    }

    static public PerformanceEvaluator GetSharedInstance()
    {
        if (instance == null)
        {
            instance = new PerformanceEvaluator();
        }
        return instance;
    }

    public void Enable()
    {
        enabled = true;
    }

    public void Disable()
    {
        enabled = false;
    }

    public void Start()
    {
        if (!enabled)
            return;
        // Stopping and resetting before the new start makes each round count from zero, even if
        // the previous round was never stopped.
        sw.Stop();
        eventList.Clear();
        sw.Reset();
        sw.Start();
        // The start event is added only after sw.Start, because AddEvent drops calls while the
        // stopwatch is not running.
        AddEvent("start()");
        roundCounter++;
    }

    public void Restart()
    {
        if (!enabled)
            return;
        // Closes the current round and opens a new one. Start clears the closed round's events, so
        // they are lost unless Print runs in between.
        Stop();
        Start();
    }

    public void Stop()
    {
        if (!enabled)
            return;
        // stop() is recorded before the stopwatch halts. After that, AddEvent calls are dropped
        // until the next Start.
        AddEvent("stop()");
        sw.Stop();
    }

    public void Print()
    {
        if (!enabled)
            return;
        // After Stop this is the full round length. If the round is still running, it is the time
        // elapsed so far.
        long t = this.sw.ElapsedMilliseconds;
        // For the first five rounds the new time gets weight 0.4, afterwards 0.1. Example: avg 20
        // and t 30 give 24 in an early round and 21 later.
        if (roundCounter <= 5)
        {
            // An average below 0.01 counts as empty, so the first time is taken as is. A 0 ms
            // round leaves it empty, and the next round seeds it again.
            if (avg < 0.01)
            {
                // no values yet
                avg = t;
            }
            else
            {
                avg = 0.6 * avg + 0.4 * t;
            }
        }
        else
        {
            avg = 0.9 * avg + 0.1 * t;
        }

        long lastTime = 0;
        bool first = true;
        // The current fps divides by at least 1 ms, so a 0 ms round reports 1000. The average fps
        // divides by at least 1 ms in the same way, cut to a whole number.
        string str = "Round Time: " + t + " ms (avg: " + (long)avg + "), fps: " + 1000 / System.Math.Max(1, t) + " (avg: " + (long)(1000 / System.Math.Max(1.0, avg)) + ") ";
        foreach (RenraVo.SimpleUi.Util.Pair<long, string> evPair in eventList)
        {
            // The first event prints only its name, since there is no earlier timestamp to measure
            // from.
            if (first)
            {
                str += "[" + evPair.second + "]";
                first = false;
            }
            else
            {
                // Each later event shows the time since the previous one and its whole-number
                // percentage of the round. Example: events at 0, 12 and 40 in a 40 ms round give
                // 12 ms (30%) and 28 ms (70%).
                long timeDiff = evPair.first - lastTime;
                if (t < 0.01)
                {
                    str += " " + timeDiff + " ms [" + evPair.second + "]";
                }
                else
                {
                    long p = timeDiff * 100 / t;
                    str += " " + timeDiff + " ms (" + p + "% ) [" + evPair.second + "]";
                }
            }
            lastTime = evPair.first;
        }
        Debug.Log(str);
    }

    /// <summary>
    /// Timestamps are whole milliseconds since Start, so two events within the same millisecond
    /// show a 0 ms gap.
    /// </summary>
    public void AddEvent(string name)
    {
        if (!enabled)
            return;
        if (!this.sw.IsRunning) // skip if stop event was already added
            return;
        long t = this.sw.ElapsedMilliseconds;
        eventList.Add(new RenraVo.SimpleUi.Util.Pair<long, string>(t, name));
    }
}
