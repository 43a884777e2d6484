/*
 * Generic contracts for merging tree-shaped data. IMergeable is the base for any element that
 * diffs against another of its own type, carries a NodeLabel, a DifferenceString and conflicts,
 * and merges attributes from a local and an online element through a MergeManager. The child and
 * root interfaces refer to each other through their type parameters, with X as the element ID
 * type.
 */
using System.Collections.Generic;

namespace UcHoloplayer.DataModel
{

    /// <summary>
    /// The constraint makes T the implementing type itself, so diff, Equals and mergeAttributes
    /// take arguments of that same type.
    /// </summary>
    public interface IMergeable<T> : System.IEquatable<T> where T : IMergeable<T>
    {
        bool hasChanged();
        DifferenceString diff(T other);
        NodeLabel getLabel();
        void setLabel(NodeLabel label);
        DifferenceString getDiffString();
        void setDiffString(DifferenceString diffString);
        void mergeAttributes(T localElement, T onlineElement, MergeManager mM);

        bool hasConflict();
        void addConflict(MergeConflict conflict);
    }

    /// <summary>
    /// R must be a root whose child type is this same T, which keeps each node type paired with its
    /// root type.
    /// </summary>
    public interface IMergeableTreeChild<X, T, R> : IMergeable<T>
        where T : IMergeableTreeChild<X, T, R> where R : IMergeableTreeRoot<X, R, T>
    {
        string getName();
        R getRoot();
        T getParent();
        bool hasParent();

        void addChild(T node, Dictionary<X, int> order);

        string getType();
        bool hasMoved(T other);
        void removeElement();

        List<T> getChildren();
        Dictionary<X, int> getChildrenIndexMap();
        void setChildrenIndexMap(Dictionary<X, int> map);
        void setChildren(List<T> newChildren);
        List<X> getOriginalChildOrder();
        X getElementID();
        DifferenceString collectElementsInRoots(MergeableTreeNode<X, T, R> treeNode, Version version, MergeManager m);
    }

    public interface IMergeableTreeRoot<X, T, C> : IMergeable<T>
        where T : IMergeableTreeRoot<X, T, C> where C : IMergeableTreeChild<X, C, T>
    {
        List<C> getNodes();
        void setNodes(List<C> newNodes);
        List<X> getOriginalNodeOrder();
        void addNode(C newNode, Dictionary<X, int> order);
        Dictionary<X, MergeableTreeNode<X, C, T>> getNodeDictionary();
        Dictionary<X, int> getNodeIndexMap();
        void setNodeIndexMap(Dictionary<X, int> map);
    }
}
