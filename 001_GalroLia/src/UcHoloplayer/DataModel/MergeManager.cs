using System.Collections.Generic;
using System.Linq;
using RenraVo.SimpleUi.Util;

namespace UcHoloplayer.DataModel
{
    /// <summary>
    /// Collects the MergeConflicts of one three-way merge (base/local/online) and tracks the path of the element
    /// that is merged at the moment, so that conflict captions can name it.
    /// </summary>
    public class MergeManager
    {
        /// <summary>
        /// Order of the top level slides while a merge is in progress (set by the container merge, cleared by
        /// finalizeSCMerge), null otherwise
        /// </summary>
        public static Dictionary<long, int> SlideContainerOrder { get; internal set; }

        private readonly List<MergeConflict> mergeConflicts = new List<MergeConflict>();
        private readonly Stack<PathObject> path = new Stack<PathObject>();

        public MergeManager()
        {
        }

        public MergeConflict registerNewMergeConflict()
        {
#pragma warning disable 618
            MergeConflict conflict = new MergeConflict();
#pragma warning restore 618
            conflict.order = SlideContainerOrder;
            mergeConflicts.Add(conflict);
            return conflict;
        }

        public List<MergeConflict> getAllMergeConflicts()
        {
            return mergeConflicts;
        }

        public bool hasMergeConflicts()
        {
            return mergeConflicts.Count > 0;
        }

        public void visitObject(string type, string name)
        {
            path.Push(new PathObject(type, name));
        }

        public void leaveObject()
        {
            if (path.Count > 0)
            {
                path.Pop();
            }
        }

        public PathObject getCurrentPathObject()
        {
            return path.Count > 0 ? path.Peek() : new PathObject("", "");
        }

        /// <summary>
        /// Deep copy; the lazily loaded slide nodes are loaded first so that the copy holds them too
        /// </summary>
        public SlideContainer cloneViaJson(SlideContainer sc)
        {
            if (sc == null)
            {
                return null;
            }
            loadAllSlideNodes(sc.slides);
            return IO.newDefaultJsonReader().Read<SlideContainer>(IO.newDefaultJsonWriter().Write(sc));
        }

        internal static void loadAllSlideNodes(List<Slide> slides)
        {
            if (slides == null)
            {
                return;
            }
            foreach (Slide s in slides)
            {
                if (s != null)
                {
                    loadAllSlideNodes(s.slideNodesV2);
                }
            }
        }

        /// <summary>
        /// Merges the nodes of one slide into baseSlide: new nodes are added, then every node is processed
        /// (attributes, moves, deletes) and the nodes are sorted by the merged order.
        /// </summary>
        public void processChangesInIndexMap(Dictionary<string, MergeableTreeNode<string, NodeMergeable, SlideMergeable>> nodeDict,
            SlideMergeable baseSlide, SlideMergeable local, SlideMergeable online)
        {
            if (nodeDict == null || baseSlide == null)
            {
                return;
            }
            Dictionary<string, int> order = MergeExtensions.createIndexMap<string, NodeMergeable, SlideMergeable>(
                local != null ? local.getOriginalNodeOrder() : null, baseSlide.getOriginalNodeOrder(),
                online != null ? online.getOriginalNodeOrder() : null);
            baseSlide.setNodeIndexMap(order);

            List<MergeableTreeNode<string, NodeMergeable, SlideMergeable>> treeNodes = nodeDict.Values.ToList();
            foreach (var treeNode in treeNodes.Where(x => x.baseVersion == null))
            {
                // new node (local or online): parents come first in the dictionary, so a new parent is already placed
                NodeMergeable newNode = treeNode.localVersion != null ? treeNode.localVersion : treeNode.onlineVersion;
                NodeMergeable parentInBase = MergeExtensions.readBaseVersionOfNodeParentFromDict(newNode, nodeDict);
                newNode.setChildren(new List<NodeMergeable>()); // the children are merged on their own
                if (parentInBase != null && parentInBase.type == Node.TYPE_MODEL_GROUP)
                {
                    parentInBase.addChild(newNode, parentInBase.getChildrenIndexMap());
                }
                else
                {
                    baseSlide.addNode(newNode, order);
                }
                treeNode.baseVersion = newNode;
            }
            foreach (var treeNode in treeNodes)
            {
                treeNode.processChanges(this, nodeDict);
            }
            baseSlide.setNodes(MergeExtensions.sortByIndexMap<string, NodeMergeable, SlideMergeable>(baseSlide.getNodes(), order));
        }
    }
}
