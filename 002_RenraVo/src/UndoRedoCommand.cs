/*
 * A user command that UndoRedoCommandManager can do, undo and redo. Both methods return whether they
 * succeeded; only successful commands go onto the manager's stacks.
 */
public interface UndoRedoCommand {
    bool _doOrRedo();
    bool _undo();
}
