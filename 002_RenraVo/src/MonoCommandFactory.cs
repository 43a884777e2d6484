/*
 * Extension methods that schedule an Action on a GameObject by adding a PrivateMonoCommand and
 * configuring it through setCommand. The Component overload forwards to the GameObject overload
 * with a debug tag built from the component.
 */
using System;

using UnityEngine;

using RenraVo.SimpleUi.Commands;
using RenraVo.SimpleUi.Util;

public static class MonoCommandFactory
{
	/**
	 * @param debugTag	A useful string which helps you to identify this private mono in the hierarchy-view in Unity.
	 */
	[Obsolete("Use execOnNextFrame() instead")]
	public static bool execOnNextUpdate(this Component self, Action command, int repetitions = 1, int repPerSec = 1, float delayInSecBeforeFirstExecution = 0)
	{
		return execOnNextUpdate(self.gameObject, command, repetitions, repPerSec, delayInSecBeforeFirstExecution, "Mono:" + self);
	}

	[Obsolete("Use execOnNextFrame() instead")]
	public static bool execOnNextUpdate(this GameObject self, Action command, int repetitions = 1, int repPerSec = 1, float delayInSecBeforeFirstExecution = 0, string debugTag = null)
	{
		// A null command throws before any component is added.
		if (command == null)
			throw new Exception("Passed command was null");
		// In edit mode nothing is added and false is returned. Otherwise the result of setCommand
		// is returned, which is always true.
		if (SystemHelper.isExecutingScriptInEditMode(true))
			return false;
		var ci = self.AddComponent<PrivateMonoCommand>();
		ci.debugTag = debugTag;
		return ci.setCommand(command, repetitions, repPerSec, delayInSecBeforeFirstExecution);
	}
}
