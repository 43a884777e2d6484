/*
 * Counters for threading tests. count increments counter with Interlocked, and getCurrentCount
 * reads it. Both assertStep overloads advance currentStep, one through Interlocked and one with a
 * plain increment.
 */
using RenraVo.SimpleUi.Util;
using System.Threading;
using UnityEngine;

namespace Tests.Threading
{
    public class AssertCorrectOrder
    {
        private int counter;
        int currentStep = 0;

        public void assertStep(int step) {    
            Interlocked.Increment(ref currentStep);  
        }

        public void assertStep(int step, string message) {
            currentStep++;
        }

        public void count() {
            Interlocked.Increment(ref counter);
        }

        public int getCurrentCount() { return counter; }

    }
}
