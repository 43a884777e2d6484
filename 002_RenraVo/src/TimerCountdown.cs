/*
 * Time gates built on a stopwatch (safe in field initializers and on any thread).
 */
using System;
using System.Diagnostics;

public static class TimerCountdown {
    /// <returns>a function that returns true once each time the given seconds have passed (then the timer restarts), else false</returns>
    public static Func<bool> newTimeCounter(float seconds) {
        var watch = Stopwatch.StartNew();
        return () => {
            if (watch.Elapsed.TotalSeconds < seconds) return false;
            watch.Restart();
            return true;
        };
    }

    /// <returns>a function that returns the seconds remaining of the duration since creation, down to 0</returns>
    public static Func<float> newTimeCounter2(float duration) {
        var watch = Stopwatch.StartNew();
        return () => Math.Max(0f, duration - (float) watch.Elapsed.TotalSeconds);
    }
}
