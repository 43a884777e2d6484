/*
 * A component that runs a stored Action on a timer. After an optional start delay it skips one
 * more frame, then runs the action each time the time it has added up exceeds the interval,
 * counting down repetitions and calling aEx_RemoveFromParent when they run out. Exceptions thrown
 * by the action are wrapped with the stack traces taken in the constructor and in setCommand, plus
 * the object's scene path, and logged instead of being passed on.
 */
using System;
using System.Diagnostics;
using UnityEngine;

namespace RenraVo.SimpleUi.Commands
{
	[Obsolete("Use the MonoCommandFactory instead of using this MonoBehaviour directly!")]
	class PrivateMonoCommand : MonoBehaviour
	{
		//					TIMING
		float currTimeSum;
		bool firstTime = true;
		public int repetitions = 1;
		public float updateRateInSeconds = 1.0f;
		public float delayInSecBeforeFirstExecution = 0;
		//					COMMAND
		public string debugTag = null;
		Action command;
		StackTrace constructorStacktrace;
		StackTrace setCommandStackTrace;

		public PrivateMonoCommand()
		{
			constructorStacktrace = new StackTrace();
		}

		internal bool setCommand(Action command, int repetitions = 1, float repPerSec = 1, float delayInSecBeforeFirstExecution = 0)
		{
			this.command = command;
			this.repetitions = repetitions;
			// The rate becomes an interval: 2 runs per second gives 0.5 s, and a rate of 0 gives
			// an infinite interval, so the action never runs.
			updateRateInSeconds = 1.0f / repPerSec;//Convert to seconds
			this.delayInSecBeforeFirstExecution = delayInSecBeforeFirstExecution;

			setCommandStackTrace = new StackTrace();
			return true;
		}

		public void Update()
		{
			currTimeSum += Time.deltaTime;

			if (firstTime && currTimeSum < delayInSecBeforeFirstExecution)
				return;

			// The sum is not reset here. With a 1 s delay and a 1 s interval, the delay frame only
			// clears firstTime, and the next frame, at about 1.02 s, already runs the action.
			if (firstTime)
			{
				firstTime = false;
				return;//Skip first frame in general because the view is not fully initialized at this point
			}

			if (currTimeSum > updateRateInSeconds)
			{
				// Setting the sum to zero discards the overshoot, so each interval runs slightly
				// long.
				currTimeSum = 0;//Reset

				try
				{
					if (debugTag == null)
						debugTag = "GO:" + gameObject.name;
					if (command != null)
						command();
				}
				catch (Exception e)
				{
					if (setCommandStackTrace != null)
						e = new Exception("  > setCommandTrace=" + setCommandStackTrace, e);
					e = new Exception("  > " + gameObject.aEx_getPathInScene() + "  > constructorTrace=" + constructorStacktrace, e);
					Log.e(e, gameObject);
				}

				// Negative counts repeat forever. A count of 1, or of 0, runs once and then leads
				// to removal.
				if (repetitions >= 0)
				{
					repetitions--;
					if (repetitions <= 0) this.aEx_RemoveFromParent(false);
				}
			}
		}
	}
}
