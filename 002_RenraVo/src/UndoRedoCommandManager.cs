/*
 * Keeps two stacks of commands. A successful execute or redo pushes onto the undo stack, and a
 * successful undo moves the top command onto the redo stack. A new execute clears the redo stack,
 * so redo only replays commands undone since the last fresh action.
 */
using System.Collections.Generic;
using UnityEngine;

public class UndoRedoCommandManager : MonoBehaviour
{
	Stack<UndoRedoCommand> undoStack = new Stack<UndoRedoCommand>();
	Stack<UndoRedoCommand> redoStack = new Stack<UndoRedoCommand>();

	public bool execute(UndoRedoCommand cmd)
	{
		// The redo history is discarded even when the new command fails.
		redoStack.Clear();
		return doOrRedo(cmd);
	}

	bool doOrRedo(UndoRedoCommand cmd)
	{
		if (cmd._doOrRedo())
		{
			undoStack.Push(cmd);
			return true;
		}
		return false;
	}

	//////// Singleton part:

	public static bool undoLastCmd()
	{
		var me = Singleton.instance<UndoRedoCommandManager>(true);
		if (me.undoStack.Count == 0)
			return false;
		var result = me.undoStack.Peek()._undo();
		// A failed undo leaves the command on top of the undo stack, so it can be retried.
		if (result)
			me.redoStack.Push(me.undoStack.Pop());
		return result;
	}

	public static bool redoLastCmd()
	{
		var me = Singleton.instance<UndoRedoCommandManager>(true);
		if (me.redoStack.Count == 0)
			return false;
		var result = me.doOrRedo(me.redoStack.Peek());
		if (result)
			me.redoStack.Pop();
		return result;
	}
}
