/*
 * Runs marker slicing for slides one at a time on a single shared FutureQueue and reports the
 * outcome through the given callbacks. The class is marked obsolete with error set to true, so any
 * reference to it fails to compile.
 */
using System;

using System.Threading;

using RenraVo.SimpleUi.Util;



namespace GalroLia {

    [Obsolete("use queues in HoloUploadHelper instead", true)]
    public class QueueManager {
        private static FutureQueue<bool> slideQueue = new FutureQueue<bool>(1, forceMainThreadCallback: true, timeoutInMS: -1, throwTimeoutError: true, abortOnCancellationException: true);



        public static void EnqueueSlideToSliceMarkerV3(Slide slide, UnityEngine.Events.UnityAction<bool> onMarkerV3Sliced, UnityEngine.Events.UnityAction<string> callbackErr) {
            slideQueue.addTask(() => {
                var resQueue = false;

                slide.markerV3.sliceMarkerV3(null);

                // Polls every 200 ms and leaves the loop only once slices has at least one entry.
                // Because of that, the check below always sets resQueue to true.
                while(slide.markerV3.slices.isNullOrEmpty()) {
                    Thread.Sleep(200);
                }

                if(!slide.markerV3.slices.isNullOrEmpty()) {
                    resQueue = true;
                }

                return resQueue;
            }, resQueue => {
                onMarkerV3Sliced?.Invoke(resQueue);
            }, e => {
                callbackErr?.Invoke(e + "");
            });
        }



        internal static void Clear() {
            if(!RenraVo.SimpleUi.Util.SystemHelper.isExecutingScriptInEditMode()) {
                slideQueue.AbortAndCancelAllTasks();
            }
        }
    }
}
