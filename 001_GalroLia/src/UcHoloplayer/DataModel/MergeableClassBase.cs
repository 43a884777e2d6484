/*
 * Keeps per-element merge state: a label, the difference from the base version, and a flag raised
 * once a conflict is added. Subclasses supply diff and mergeAttributes. MergeableTreeNode stores
 * base.diff(version) with setDiffString when it loads the local and online versions, so hasChanged
 * reports whether that diff was non-null.
 */
using UnityEngine;

namespace UcHoloplayer.DataModel
{
    public abstract class MergeableClassBase<T> : IMergeable<T> where T : IMergeable<T>
    {
        private DifferenceString diffString;
        private NodeLabel label;

        private bool conflicted;
        public NodeLabel getLabel()
        {
            return label;
        }
        public bool hasConflict()
        {
            return conflicted;
        }
        /// <summary>
        /// Only the flag is recorded. The conflict object itself is not kept.
        /// </summary>
        public void addConflict(MergeConflict conflict)
        {
            conflicted = true;
        }

        public void setLabel(NodeLabel label)
        {
            this.label = label;
        }
        public DifferenceString getDiffString()
        {
            return this.diffString;
        }
        public void setDiffString(DifferenceString diffString)
        {
            this.diffString = diffString;
        }
        public abstract DifferenceString diff(T other);
        /// <summary>
        /// Two elements count as equal exactly when diff yields null, so equality follows whatever
        /// each subclass's diff reports.
        /// </summary>
        public bool Equals(T other)
        {
            return this.diff(other) == null;
        }
        public abstract void mergeAttributes(T localElement, T onlineElement, MergeManager mM);
        public virtual bool hasChanged()
        {
            return this.diffString != null;
        }
    }
}
