/*
 * Bouncy interpolation: moves a value towards a target with momentum (kept by the caller in
 * velocity across frames), so it overshoots a little and swings back before it settles.
 */
public static class Lerp {
    /// <param name="t">step of this frame, e.g. Time.deltaTime * speed (0..1)</param>
    public static float lerpFloatTo(float current, float target, ref float velocity, float t) {
        if (t > 1) t = 1;
        velocity = velocity * (1 - t) + (target - current) * t;
        return current + velocity;
    }
}
