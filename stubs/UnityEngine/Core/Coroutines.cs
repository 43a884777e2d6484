// Stand-in for Unity's coroutine types: Coroutine, YieldInstruction and its kinds, CustomYieldInstruction, AsyncOperation.
// A Coroutine is a stack of enumerators (nested IEnumerators run to completion first), stepped by Engine.Frame().
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float until;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; until = Time.realtimeSinceStartup + time; }
        public override bool keepWaiting { get { return Time.realtimeSinceStartup < until; } }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting { get { return !predicate(); } }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting { get { return predicate(); } }
    }

    // Subclasses (web requests) either override isDone/progress or call setDone(); completed fires on the main thread.
    public class AsyncOperation : YieldInstruction
    {
        volatile bool doneFlag;
        Action<AsyncOperation> onCompleted;
        bool completedFired;

        public virtual bool isDone { get { return doneFlag; } }
        public virtual float progress { get { return isDone ? 1f : 0f; } }
        public int priority { get; set; }

        public event Action<AsyncOperation> completed {
            add { onCompleted += value; if (completedFired) value(this); }
            remove { onCompleted -= value; }
        }

        // Thread-safe: marks done and raises `completed` on the frame thread.
        protected internal void setDone() {
            doneFlag = true;
            Engine.Post(fireCompleted);
        }

        internal void fireCompleted() {
            if (completedFired) return;
            completedFired = true;
            onCompleted?.Invoke(this);
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator root;
        internal string methodName;
        internal bool done;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        int resumeFrame, eofFrame = -1;
        float until;
        AsyncOperation waitOp;
        Coroutine waitCo;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName) {
            this.owner = owner; root = routine; this.methodName = methodName;
            stack.Push(routine);
        }

        internal void stop() { done = true; }

        internal bool ready(bool endOfFrame) {
            if (done) return false;
            if (endOfFrame || eofFrame >= 0) return endOfFrame && eofFrame >= 0 && eofFrame <= Time.frameCount;
            if (Time.frameCount < resumeFrame || Time.time < until) return false;
            if (waitOp != null && !waitOp.isDone) return false;
            return waitCo == null || waitCo.done;
        }

        internal void step(bool inEndOfFrame) {
            waitOp = null; waitCo = null; until = 0; eofFrame = -1;
            while (stack.Count > 0 && !done) {
                var top = stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); done = true; return; }
                if (done) return;
                if (!moved) { stack.Pop(); continue; }
                var y = top.Current;
                resumeFrame = Time.frameCount + 1;
                if (y is WaitForSeconds w) until = Time.time + w.seconds;
                else if (y is WaitForEndOfFrame) eofFrame = inEndOfFrame ? Time.frameCount + 1 : Time.frameCount;
                else if (y is AsyncOperation op) waitOp = op;
                else if (y is Coroutine co) { if (co.done) continue; waitCo = co; }
                else if (y is IEnumerator e) { stack.Push(e); continue; }
                return;
            }
            done = true;
        }
    }
}
