/*
 * Holds the shared state of a mergeable tree child, namely the recorded order of its child IDs and
 * an index map for placing children. Parent, root, children, identity and move detection are left
 * abstract for subclasses. MergeableTreeNode.processChanges stores a merged index map here through
 * setChildrenIndexMap. moveBaseTo and the conflict delegates then pass getChildrenIndexMap to
 * addChild.
 */
using System.Collections.Generic;

namespace UcHoloplayer.DataModel
{
    public abstract class MergeableChildBase<X, T, R> : MergeableClassBase<T>, IMergeableTreeChild<X, T, R> where R : IMergeableTreeRoot<X, R, T> where T : IMergeableTreeChild<X, T, R>
    {
        /// <summary>
        /// Returned as is by getOriginalChildOrder. processChanges reads it from the local, base
        /// and online versions to build the merged index map.
        /// </summary>
        public List<X> childOrder;
        /// <summary>
        /// Null until setChildrenIndexMap is called. processChanges sets it only on the base
        /// version.
        /// </summary>
        private Dictionary<X, int> childrenIndexMap;

        public abstract void addChild(T node, Dictionary<X, int> order);
        public abstract R getRoot();
        public abstract string getName();
        public abstract T getParent();
        public abstract string getType();
        public abstract X getElementID();
        public abstract List<T> getChildren();
        public abstract void setChildren(List<T> newChildren);
        public abstract bool hasMoved(T baseNode);
        public abstract void removeElement();
        public abstract bool equals(T other);
        public abstract DifferenceString collectElementsInRoots(MergeableTreeNode<X, T, R> treeNode, Version version, MergeManager m);

        public bool hasParent()
        {
            return (this.getParent() != null);
        }
        public List<X> getOriginalChildOrder()
        {
            return this.childOrder;
        }
        public Dictionary<X, int> getChildrenIndexMap()
        {
            return this.childrenIndexMap;
        }
        public void setChildrenIndexMap(Dictionary<X, int> newIndexMap)
        {
            this.childrenIndexMap = newIndexMap;
        }


    }
}
