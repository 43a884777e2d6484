/*
 * What a FutureCallback sees of a finished or running future: its state, result and error.
 */
using System;

namespace RenraVo.SimpleUi.Util
{
    public interface IFuture<T>
    {
        FutureState state { get; }
        T result { get; }
        Exception error { get; }
    }
}
