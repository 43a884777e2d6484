/*
 * Wraps a slide container as the root of a mergeable slide tree so that local, base and online
 * copies can be merged. The constructor copies the container's fields and wraps each slide as a
 * child pointing back to this root. getOriginalNodeOrder returns null until initializeSlideOrders
 * has run. During merging, addNode puts slides back into the list by a precomputed index map, and
 * mergeAttributes reconciles the container-level settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace UcHoloplayer.DataModel
{
    public class SlideContainerMergeable : MergeableClassBase<SlideContainerMergeable>, IMergeableTreeRoot<long, SlideContainerMergeable, SlideMergeable>
    {
        public List<SlideMergeable> slides;
        public Settings settings;
        public Premium premium;
        public Labels labels;
        public Integrations integrations;
        public Floorplan floorplan;
        public long containerCreationDate;
        public string containerFileName;
        public bool hasLocalChanges;
        public LocationMarker locationMarker;

        private Dictionary<long, MergeableTreeNode<long, SlideMergeable, SlideContainerMergeable>> nodeDict;
        private List<long> slideOrder;
        private Dictionary<long, int> nodeIndexMap;


        public SlideContainerMergeable(SlideContainer slideContainerObject)
        {
            this.settings = slideContainerObject.settings;
            this.premium = slideContainerObject.premium;
            this.labels = slideContainerObject.labels;
            this.integrations = slideContainerObject.integrations;
            this.floorplan = slideContainerObject.floorplan;
            this.containerCreationDate = slideContainerObject.containerCreationDate;
            this.containerFileName = slideContainerObject.containerFileName;
            this.hasLocalChanges = slideContainerObject.hasLocalChanges;
            this.locationMarker = slideContainerObject.locationMarker;

            this.slides = new List<SlideMergeable>();
            if (slideContainerObject.slides != null)
            {
                // Null entries are removed from the source list before wrapping.
                slideContainerObject.slides.removeAllNullEntries();
                foreach (Slide s in slideContainerObject.slides)
                {
                    // Each slide gets this container as its root and null as the third argument.
                    this.slides.Add(new SlideMergeable(s, this, null));
                }
            }
        }
        public void initializeSlideOrders()
        {
            // Captures the slide IDs in their current list order for getOriginalNodeOrder. Each
            // slide then records its own child order.
            this.slideOrder = MergeExtensions.sIdArrayFromTreeChildArray<long, SlideMergeable, SlideContainerMergeable>(getNodes());
            foreach (SlideMergeable slide in getNodes())
            {
                slide.initializeOrders();
            }
        }
        public List<long> getOriginalNodeOrder()
        {
            return this.slideOrder;
        }
        public Dictionary<long, MergeableTreeNode<long, SlideMergeable, SlideContainerMergeable>> getNodeDictionary()
        {
            return this.nodeDict;
        }
        public Dictionary<long, int> getNodeIndexMap()
        {
            return this.nodeIndexMap;
        }
        public void setNodeIndexMap(Dictionary<long, int> map)
        {
            this.nodeIndexMap = map;
        }
        public List<SlideMergeable> getNodes()
        {
            return this.slides;
        }
        public void setNodes(List<SlideMergeable> newNodes)
        {
            // A null argument becomes an empty list, so addNode and getNodes keep working on a
            // list after this call.
            if (newNodes != null)
            {
                this.slides = newNodes;
            }
            else
            {
                this.slides = new List<SlideMergeable>();
            }
        }

        public void addNode(SlideMergeable node, Dictionary<long, int> order)
        {

            if (order != null)
            {
                List<SlideMergeable> nodes = MergeExtensions.sortByIndexMap<long, SlideMergeable, SlideContainerMergeable>(getNodes(), order);
                // IDs missing from the map fall back to -1 for existing slides and order.Count for
                // the new node. Example: order {10:0, 20:1, 30:2} with slides [10, 30]. Inserting
                // 20 (value 1) finds 30 as the first slide with a value above 1, at position 1,
                // which gives [10, 20, 30]. A new node absent from the map gets 3, nothing exceeds
                // it, and it is appended.
                int insertPosition = nodes.FindIndex(x => order.getValue(x.sId, -1) > order.getValue(node.sId, order.Count));


                if (insertPosition >= 0)
                {
                    this.slides.Insert(insertPosition, node);
                }
                else
                {
                    this.slides.Add(node);
                }
            }
            else
            {
                this.slides.Add(node);
            }
            // The node is reattached at top level: any slide parent is cleared and this container
            // becomes its parent.
            node.parentSlide = null;
            node.parent = this;
        }
        /// <summary>
        /// Only settings and premium are merged three-way, with this instance as base. Labels,
        /// floorplan and the other fields are not touched here.
        /// </summary>
        public override void mergeAttributes(SlideContainerMergeable localElement, SlideContainerMergeable onlineElement, MergeManager mM)
        {
            MergeExtensions.merge(localElement.settings, this.settings, onlineElement.settings, mM);
            MergeExtensions.merge(localElement.premium, this.premium, onlineElement.premium, mM);
        }
        /// <summary>
        /// Always reports a change, regardless of any stored diff string.
        /// </summary>
        public override bool hasChanged()
        {
            return true;
        }
        /// <summary>
        /// Always null, so Equals treats any two containers as equal.
        /// </summary>
        public override DifferenceString diff(SlideContainerMergeable other)
        {
            return null;
        }
    }
}
