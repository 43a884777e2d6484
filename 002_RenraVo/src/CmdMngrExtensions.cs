/*
 * Lets an UndoRedoCommand run itself through the shared UndoRedoCommandManager instance.
 */
using UnityEngine;

public static class CmdMngrExtensions
{
	//====================> UndoRedo
	public static bool execute(this UndoRedoCommand cmd)
	{
		var mngr = Singleton.instance<UndoRedoCommandManager>(true);
		return mngr.execute(cmd);
	}
}
