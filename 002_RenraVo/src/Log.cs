/*
 * The library's logging: errors and debug lines go to the Unity console. e(..) returns the logged
 * Exception, so callers can write `throw Log.e("...")`. Not static, so that RenraVo.SimpleUi.Log and
 * RenraVo.SimpleUi.Util.Log (the older names) can inherit these members.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

public class Log {
    public enum LogLevel { Debug, Error }

    protected Log() { }

    public static Exception e(string msg) {
        Debug.LogError(msg);
        return new Exception(msg);
    }

    /// <param name="contextOrCause">the Unity object the message is about, or the Exception that caused it (callers pass null too)</param>
    public static Exception e(string msg, object contextOrCause) {
        if (contextOrCause is Exception ex) {
            var wrapped = new Exception(msg, ex);
            Debug.LogException(wrapped);
            return wrapped;
        }
        Debug.LogError(msg, contextOrCause as Object);
        return new Exception(msg);
    }

    public static Exception e(Exception ex) {
        Debug.LogException(ex);
        return ex;
    }

    public static Exception e(Exception ex, Object context) {
        Debug.LogError(ex, context);
        return ex;
    }


    public static void d(string msg) {
        Debug.Log(msg);
    }

    /// <summary> Trace lines of the threading helpers (task queues, thread pools). </summary>
    public static void libThreading(string msg) {
        Debug.Log("[Threading] " + msg);
    }
}
