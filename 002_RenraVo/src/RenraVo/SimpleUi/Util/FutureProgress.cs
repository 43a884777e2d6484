/*
 * Defines the callback signature a future invokes with itself, plus the states a future can be in.
 * Handlers receive the IFuture<T> object rather than a bare T.
 */
namespace RenraVo.SimpleUi.Util
{
    /// <summary>
    /// <para>A future is an object that represents the result of a result that will 
    /// be given at a future time. Since we don't know when the result
    /// will be given, our thread must not wait until the future object
    /// is ready. When the future is ready a callback function that is
    /// registered on the future class will be called.</para>
    /// 
    /// <para>Your app can also listen to state-change of this future, 
    /// e.g. when it's canceled.</para>
    /// </summary>
    public delegate void FutureCallback<T>(IFuture<T> future);


    /// <summary>
    /// The members take the implicit values 0 to 4 in the listed order, so stored or compared
    /// integers depend on this order.
    /// </summary>
    public enum FutureState
    {
        Pending,
        Processing,
        Success,
        Error,
        Aborted
    }
}
