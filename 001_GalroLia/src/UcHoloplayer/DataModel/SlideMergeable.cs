/*
 * Wraps a loaded Slide as one element of a three-way merge tree: each slide holds its own
 * properties, a list of child slides and a list of nodes, and it is the root of a string-keyed
 * tree of those nodes. The constructor copies a Slide and builds every child slide and node
 * recursively. initializeOrders then records the child and node order. Merging runs
 * collectElementsInRoots, which sets up a node dictionary shared across versions, and then
 * mergeAttributes, which writes the merged attribute values into this instance. diff reports the
 * first user-visible change between two slides. The remaining methods re-parent, move or remove
 * slides within the container or under a parent slide.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using UC;
using UnityEngine.XR;
using UnityEngine.Rendering;
using UnityEngine.Networking;

namespace UcHoloplayer.DataModel
{
    /// <summary>
    /// The generic arguments key slides by long ids under a SlideContainerMergeable root, and make
    /// the slide itself the root of a string-keyed tree of NodeMergeable items.
    /// </summary>
    public class SlideMergeable : MergeableChildBase<long, SlideMergeable, SlideContainerMergeable>, IMergeableTreeRoot<string, SlideMergeable, NodeMergeable>
    {
        
        #region (1) Node Variables
        /// <summary>
        /// Null for a top-level slide; removeElement uses this to choose between the root
        /// container's slides list and the parent slide's slideNodes list.
        /// </summary>
        public SlideMergeable parentSlide;

        /// <summary>
        /// Never null after construction or after setChildren, which turns a null argument into an
        /// empty list.
        /// </summary>
        public List<SlideMergeable> slideNodes; //child collection
        /// <summary>
        /// Filled in the constructor and by addNode, which appends and sets the node's parentSlide
        /// to this slide.
        /// </summary>
        public List<NodeMergeable> nodes; //child collection
        /// <summary>
        /// The constructor passes the same root unchanged to every child slide, so a whole subtree
        /// shares one container.
        /// </summary>
        public SlideContainerMergeable parent; //get parent collection

        // Slide properties
        public long sId;
        public string slideName;
        public string slideDescription;
        public string thumbnailUrl;
        public Float4 savedCamRot;
        public SlideCam camera;
        public Floorplan floorplanDetails;
        public MarkerV3 markerV3;
        public Labels labels;
        /// <summary>
        /// When a merge reports a conflict on this value, mergeAttributes keeps the larger
        /// duration.
        /// </summary>
        public long cinematicDuration; // in MS, inclusive of both node fading WaitTimeSec
        public string marker; // sahred doc Key
        public string markerUrl;
        public float markerHeight;
        public float markerWidth;

        public string pointcloudName; // name change for the point cloud
        public string pointcloudUrl; // url of the point cloud
        public string pointcloudUuid; // the uuid generated when processing of the point cloud is finished
        public MeasurementTools measurementTools;
        public MarkerV2 markerV2;
        public GPSData gpsData;
        public long timeStamp;
        /// <summary>
        /// Not copied from the source slide; the constructor always starts it as null.
        /// </summary>
        public Float4 parent_floorplan_pos_temp;
        public string slideType;
        public string markerType;
        public string htmlPath;
        public string origFile;
        public LiveStream livestream;
        public string slideNodesUrl;
        public SlideNodesSummary slideNodesSummary;
        public string createdBy;
        public SlideMetadata metadata;

        #endregion

        #region (2) Internal Variables
        /// <summary>
        /// Assigned only in collectElementsInRoots, so it stays null until that method runs for a
        /// version that stores it here; mergeAttributes passes it on to processChangesInIndexMap.
        /// </summary>
        private Dictionary<string, MergeableTreeNode<string, NodeMergeable, SlideMergeable>> nodeDict;
        /// <summary>
        /// Node ids in their order at the time initializeOrders ran; getOriginalNodeOrder returns
        /// null before that.
        /// </summary>
        private List<string> nodeOrder;
        /// <summary>
        /// Only set from outside through setNodeIndexMap; this class never fills it itself.
        /// </summary>
        private Dictionary<string, int> nodeIndexMap; //<nodeId, index>
        #endregion

        #region (3) Initialization

        /// <summary>
        /// Copies every field of the source slide, then wraps its nodes and child slides. A child
        /// slide receives the same root and this slide as its parentSlide, so the recursion goes as
        /// deep as slideNodesV2 nests.
        /// </summary>
        public SlideMergeable(Slide slideObject, SlideContainerMergeable root, SlideMergeable parentSlide)
        {
            parent = root;
            this.parentSlide = parentSlide;
            // Node
            this.sId = slideObject.sId;
            this.slideName = slideObject.slideName;
            this.slideDescription = slideObject.slideDescription;
            this.thumbnailUrl = slideObject.thumbnailUrl;
            this.savedCamRot = slideObject.savedCamRot;
            this.camera = slideObject.camera;
            this.floorplanDetails = slideObject.floorplanDetails;
            this.markerV3 = slideObject.markerV3;
            this.labels = slideObject.labels;
            this.cinematicDuration = slideObject.cinematicDuration;
            this.marker = slideObject.marker;
            this.markerUrl = slideObject.markerUrl;
            this.markerHeight = slideObject.markerHeight;
            this.markerWidth = slideObject.markerWidth;
            this.pointcloudName = slideObject.pointcloudName;
            this.pointcloudUrl = slideObject.pointcloudUrl;
            this.pointcloudUuid = slideObject.pointcloudUuid;
            this.measurementTools = slideObject.measurementTools;
            this.markerV2 = slideObject.markerV2;
            this.gpsData = slideObject.gpsData;
            this.timeStamp = slideObject.timeStamp;
            this.parent_floorplan_pos_temp = null;
            this.slideType = slideObject.slideType;
            this.markerType = slideObject.markerType;
            this.htmlPath = slideObject.htmlPath;
            this.origFile = slideObject.origFile;
            this.livestream = slideObject.livestream;
            this.slideNodesUrl = slideObject.slideNodesUrl;
            this.slideNodesSummary = slideObject.slideNodesSummary;
            this.createdBy = slideObject.createdBy;
            this.metadata = slideObject.metadata;

            // Initialize nodes recursively
            this.nodes = new List<NodeMergeable>();
            // A missing node list gives an empty list instead of null, so later loops over nodes
            // need no null check.
            if (slideObject.nodes != null)
            {
                // Null entries are stripped first so that no NodeMergeable is built from a null
                // Node.
                slideObject.nodes.removeAllNullEntries();
                foreach (Node node in slideObject.nodes)
                {
                    nodes.Add(new NodeMergeable(node, this, null));
                }
            }

            this.slideNodes = new List<SlideMergeable>();
            if (slideObject.slideNodesV2 != null)
            {
                slideObject.slideNodesV2.removeAllNullEntries();
                foreach (var slide in slideObject.slideNodesV2)
                {
                    // Recursive call: for example, a slide with two children that each hold one
                    // child builds four SlideMergeable objects in total.
                    slideNodes.Add(new SlideMergeable(slide, root, this));
                }
            }
        }
        #endregion


        #region (4) Hot Storage Layer
        /// <summary>
        /// Records the current child ids into the inherited childOrder and the node ids into
        /// nodeOrder, then repeats this for each child slide and node, so one call on a top-level
        /// slide covers its whole subtree.
        /// </summary>
        public void initializeOrders()
        {
            childOrder = getChildren().sIdArrayFromTreeChildArray();
            foreach (var child in getChildren())
            {
                child.initializeOrders();
            }
            nodeOrder = getNodes().sIdArrayFromTreeChildArray();
            foreach (var node in getNodes())
            {
                node.initializeOrders();
            }

        }
        #endregion

        #region (5) IHotStorage methods

        /// <summary>
        /// Does nothing unless the parent slide is a floorplan slide. A non-null waypoint becomes a
        /// position with zero third and fourth parts; for example, x=2.5 and y=4 give Float4(2.5,
        /// 4, 0, 0). A null waypoint removes this slide's floorplan item. mergeAttributes uses this
        /// method as the setter for merged waypoints.
        /// </summary>
        public void setWaypoint(FloorplanItem waypoint) {
            // parent floorplan nodes should be checked instead of this floorplan, since the call starts from this node

            if (this.parentSlide != null && this.parentSlide.isFloorplanSlide()) {
                if (waypoint != null) {
                    this.setPositionOnFp(new Float4(waypoint.x, waypoint.y, 0, 0), parentSlide);
                } else {
                    this.removeFloorplanItemOfSlide();
                }
            }

        }
        public List<string> getOriginalNodeOrder() {
            return nodeOrder;
        }
        public void setNodeIndexMap(Dictionary<string, int> map) {
            nodeIndexMap = map;
        }
        public Dictionary<string, int> getNodeIndexMap() {
            return nodeIndexMap;
        }
        /// <summary>
        /// Null whenever there is no parent floorplan; otherwise it returns this slide's floorplan
        /// item, which may itself be null.
        /// </summary>
        public FloorplanItem getWaypoint()
        {
            if (this.getParentFloorplan() == null) return null;
            var floorplanItem = this.getFloorplanItem();
            return floorplanItem;
        }
        #endregion

        #region (6) Merge Methods
        /// <summary>
        /// Takes the node dictionary from the first version that exists, in the order base, local,
        /// online. Those versions therefore share one dictionary. When none exists, a new
        /// dictionary is created and stored only on the instance for the given version. This
        /// slide's nodes are then collected into it, with the base version passed along for
        /// comparison.
        /// </summary>
        public override DifferenceString collectElementsInRoots(MergeableTreeNode<long, SlideMergeable, SlideContainerMergeable> treeNode,
            Version version, MergeManager m)
        {
            Dictionary<string, MergeableTreeNode<string, NodeMergeable, SlideMergeable>> nodeDictionary = null;
            if (treeNode.baseVersion != null) nodeDictionary = treeNode.baseVersion.getNodeDictionary();
            else if (treeNode.localVersion != null) nodeDictionary = treeNode.localVersion.getNodeDictionary();
            else if (treeNode.onlineVersion != null) nodeDictionary = treeNode.onlineVersion.getNodeDictionary();

            if (nodeDictionary == null)
            {
                nodeDictionary = new Dictionary<string, MergeableTreeNode<string, NodeMergeable, SlideMergeable>>();
                treeNode.getNode(version).nodeDict = nodeDictionary;
            }

            var result = nodeDictionary.collectAndProcessTreeChildren(this.getNodes(), version, m, treeNode.baseVersion);

            return result;
        }
        public Dictionary<string, MergeableTreeNode<string, NodeMergeable, SlideMergeable>> getNodeDictionary() {
            return nodeDict;
        }
        #endregion

        #region (7) Inherited functions
        public override string getType()
        {
            return MergeExtensions.typeFromSlide(this);
        }
        public override string getName()
        {
            return MergeExtensions.nameFromSlide(this);
        }
        /// <summary>
        /// The root container, shared by all slides built from the same root.
        /// </summary>
        public override SlideContainerMergeable getRoot()
        {
            return parent;
        }
        /// <summary>
        /// Null for a top-level slide.
        /// </summary>
        public override SlideMergeable getParent()
        {
            return parentSlide;
        }
        #endregion
        #region (8) Slide specific methods
        public List<NodeMergeable> getNodes()
        {
            return nodes;
        }
        /// <summary>
        /// A null argument becomes an empty list, which keeps nodes non-null for diff and the node
        /// loops.
        /// </summary>
        public void setNodes(List<NodeMergeable> newNodes)
        {
            if (newNodes != null)
                nodes = newNodes;
            else
                nodes = new List<NodeMergeable>();
        }
        /// <summary>
        /// Places the slide using its own floorplan item and the given order map. It then sets both
        /// parent links, so that removeElement later edits this slide's slideNodes list.
        /// </summary>
        public override void addChild(SlideMergeable node, Dictionary<long, int> order)
        {
            MergeExtensions.addSlideOnParent(node, node.getFloorplanItem(), this, order);
            node.parent = parent;
            node.parentSlide = this;
        }

        /// <summary>
        /// The order argument is not used here; the node is always appended at the end.
        /// </summary>
        public void addNode(NodeMergeable newNode, Dictionary<string, int> order)
        {
            nodes.Add(newNode);
            newNode.parentSlide = this;
            newNode.parent = null;
        }
        #endregion

        #region (9) Diff methods
        /// <summary>
        /// Returns only the first difference found, checked in a fixed order: name, description,
        /// thumbnail, default view, date, waypoint, floorplan details (floorplan slides only),
        /// markerV3 (360 or AR-with-marker slides only), labels, child slides and then nodes. It
        /// returns null when nothing differs. Fields outside this list, such as point cloud, GPS
        /// data or livestream, do not affect the result.
        /// </summary>
        public override DifferenceString diff(SlideMergeable other)
        {
            DifferenceString difference = null;
            // The same instance never differs from itself.
            if (this == other)
            {
                return null;
            }
            if (this == null) // other was added
            {
                return new DifferenceString(MergeExtensions.stringFromSlide(other) + " added", null);
            }
            if (other == null)
            {
                return new DifferenceString(MergeExtensions.stringFromSlide(this) + " deleted", null);
            }

            if (this.slideName != other.slideName)
            {
                return new DifferenceString("Scene renamed", "New name: " + other.slideName);
            }

            if (this.slideDescription != other.slideDescription)
            {
                return new DifferenceString("Description changed", "New description: " + other.slideDescription);
            }

            if (this.thumbnailUrl != other.thumbnailUrl)
            {
                return new DifferenceString("Thumbnail changed", "New thumbnail image");
            }

            // savedCamRot and camera produce the same message, so a caller cannot tell which of
            // the two changed.
            if (this.savedCamRot != other.savedCamRot)
            {
                return new DifferenceString("Default view changed", "Default view changed");
            }

            if (this.camera != other.camera)
            {
                return new DifferenceString("Default view changed", "Default view changed");
            }

            if (!this.getTimeStampUtc().Equals(other.getTimeStampUtc()))
            {
                return new DifferenceString("Date changed", "New date: " + other.getTimeStampUtc());
            }

            // If the waypoint was changed
            if (!this.sameWaypoint(other))
            {
                return new DifferenceString("Waypoint changed", "Waypoint changed");

            }

            // If the floorplan variables were changed
            if (this.isFloorplanSlide())
            {
                difference = MergeExtensions.findFirstDifferentVariable(floorplanDetails, other.floorplanDetails);
                if (difference != null) return difference;
            }

            // If the markerV3 variables were changed
            if (this.is360Slide() || this.isArWithMarkerSlide())
            {
                difference = MergeExtensions.findFirstDifferentVariable(markerV3, other.markerV3);
                if (difference != null) return difference;
            }

            difference = MergeExtensions.findFirstDifferentVariable(labels, other.labels);
            if (difference != null) return difference;

            // Child Slides Deleted/Added
            if (this.slideNodes != null && this.slideNodes.Count > 0)
            {
                if (other.slideNodes != null)
                {
                    foreach (var myChildSlide in this.slideNodes)
                    {
                        var otherChildSlide = other.slideNodes.Find(x => x.sId.Equals(myChildSlide.sId));
                        if (otherChildSlide != null)
                        {
                            difference = MergeExtensions.findFirstDifferentVariable(myChildSlide, otherChildSlide);
                            if (difference != null) return difference;
                        }
                        else
                        {
                            return new DifferenceString(MergeExtensions.typeFromSlide(myChildSlide) + " deleted", MergeExtensions.stringFromSlide(myChildSlide) + " deleted from " + MergeExtensions.stringFromSlide(this));
                        }
                    }
                }
                else  // (other.slideNodes == null)
                {
                    return new DifferenceString(this.childTypeOfSlide() + "s deleted", this.childTypeOfSlide() + "s deleted from " + MergeExtensions.stringFromSlide(this));
                }
            }

            // Second pass: reports children that exist only in the other slide. Matched pairs are
            // compared again with the arguments swapped.
            if (other.slideNodes != null && other.slideNodes.Count > 0)
            {
                if (this.slideNodes != null)
                {
                    foreach (var childSlide in other.slideNodes)
                    {
                        var myChildSlide = this.slideNodes.Find(x => x.sId.Equals(childSlide.sId));
                        if (myChildSlide != null)
                        {
                            difference = MergeExtensions.findFirstDifferentVariable(childSlide, myChildSlide);
                            if (difference != null) return difference;
                        }
                        else
                        {
                            return new DifferenceString(MergeExtensions.typeFromSlide(childSlide) + " added", MergeExtensions.stringFromSlide(childSlide) + " added to " + MergeExtensions.stringFromSlide(other));
                        }
                    }
                }
                else // (this.slideNodes == null)
                {
                    return new DifferenceString(this.childTypeOfSlide() + "s added", this.childTypeOfSlide() + "s added to " + MergeExtensions.stringFromSlide(this));
                }
            }

            // Nodes deleted/added
            if (this.nodes != null && this.nodes.Count > 0)
            {
                if (other.nodes != null)
                {
                    foreach (var myNode in this.nodes)
                    {
                        var otherNode = other.nodes.Find(x => x.getID().Equals(myNode.getID()));
                        if (otherNode != null)
                        {
                            difference = MergeExtensions.findFirstDifferentVariable(myNode, otherNode);
                            if (difference != null) return difference;
                        }
                        else
                        {
                            return new DifferenceString(MergeExtensions.typeStringFromNode(myNode) + " deleted", MergeExtensions.typeStringFromNode(myNode) + " deleted from " + MergeExtensions.stringFromSlide(this));
                        }
                    }
                }
                else  // (other.nodes == null)
                {
                    return new DifferenceString("Objects deleted", "Objects deleted in " + MergeExtensions.stringFromSlide(this));
                }
            }

            if (other.nodes != null && other.nodes.Count > 0)
            {
                if (this.nodes != null)
                {
                    foreach (var otherNode in other.nodes)
                    {
                        var myNode = this.nodes.Find(x => x.getID().Equals(otherNode.getID()));
                        if (myNode != null)
                        {
                            difference = MergeExtensions.findFirstDifferentVariable(otherNode, myNode);
                            if (difference != null) return difference;
                        }
                        else
                        {
                            return new DifferenceString(MergeExtensions.typeStringFromNode(otherNode) + " added", MergeExtensions.typeStringFromNode(otherNode) + " added to " + MergeExtensions.stringFromSlide(other));
                        }
                    }
                }
                else // (this.nodes == null)
                {
                    return new DifferenceString("Objects added", "Objects added to " + MergeExtensions.stringFromSlide(this));
                }
            }
            // Null means no checked field, child slide or node differs.
            return null;
        }
        #endregion

        /// <summary>
        /// The slide id is the element key in the long-keyed merge tree.
        /// </summary>
        public override long getElementID()
        {
            return sId;
        }

        #region (10) Merge methods
        /// <summary>
        /// Three-way merge in which this instance is the target: each attribute passes the local,
        /// this and online values plus a label, and its setter writes the result into this.
        /// visitObject and the closing leaveObject bracket the whole call.
        /// </summary>
        public override void mergeAttributes(SlideMergeable localElement, SlideMergeable onlineElement, MergeManager mM)
        {
            mM.visitObject(localElement.getType(), localElement.getName());
            // Unlike the other attributes, cinematicDuration is written into localElement. If the
            // online value was used, local takes it; on a conflict the larger value wins. For
            // example, local 3000 and online 5000 leave local at 5000.
            MergeRes res = localElement.cinematicDuration.checkAutomergeAttribute(
                this.cinematicDuration, onlineElement.cinematicDuration);
            if (res == MergeRes.onlineUsed)
            {
                localElement.cinematicDuration = onlineElement.cinematicDuration; // online won.
            }
            if (res == MergeRes.conflict)
            {
                if (localElement.cinematicDuration < onlineElement.cinematicDuration) localElement.cinematicDuration = onlineElement.cinematicDuration;
            }

            MergeExtensions.mergeAttribute(localElement.slideName, this.slideName, onlineElement.slideName, mM, "Name", x => this.slideName = x, true, false);
            MergeExtensions.mergeAttribute(localElement.slideDescription, this.slideDescription, onlineElement.slideDescription, mM, "Description", x => this.slideDescription = x, true, false);
            MergeExtensions.mergeAttribute(localElement.thumbnailUrl, this.thumbnailUrl, onlineElement.thumbnailUrl, mM, "Thumbnail URL", x => this.thumbnailUrl = x, true, true);
            MergeExtensions.mergeAttribute(localElement.camera, this.camera, onlineElement.camera, mM, "Default view", x => this.camera = x, true, false);
            MergeExtensions.mergeAttribute(localElement.savedCamRot, this.savedCamRot, onlineElement.savedCamRot, mM, "Default view", x => this.savedCamRot = x, true, false);
            MergeExtensions.mergeAttribute(localElement.getTimeStampUtc(), this.getTimeStampUtc(), onlineElement.getTimeStampUtc(), mM, "Date", x => this.setTimeStamp(x), true, false);
            MergeExtensions.mergeAttribute(localElement.marker, this.marker, onlineElement.marker, mM, "Sphere", x => this.marker = x, true, false);
            MergeExtensions.mergeAttribute(localElement.markerUrl, this.markerUrl, onlineElement.markerUrl, mM, "Sphere image", x => this.markerUrl = x, true, true);
            MergeExtensions.mergeAttribute(localElement.htmlPath, this.htmlPath, onlineElement.htmlPath, mM, "htmlPath", x => this.htmlPath = x, true, false);
            MergeExtensions.mergeAttribute(localElement.origFile, this.origFile, onlineElement.origFile, mM, "origFile", x => this.origFile = x, true, false);

            // Height and width go in as one pair under a single label, so they are resolved
            // together rather than mixed from two sides; the point cloud URL and uuid are treated
            // the same way.
            MergeExtensions.mergeAttribute(
                new float[] { localElement.markerHeight, localElement.markerWidth },
                new float[] { this.markerHeight, this.markerWidth },
                new float[] { onlineElement.markerHeight, onlineElement.markerWidth },
                mM,
                "Sphere image dimensions",
                new Action<float>[] { x => this.markerHeight = x, x => this.markerWidth = x }
            );

            MergeExtensions.mergeAttribute(localElement.pointcloudName, this.pointcloudName, onlineElement.pointcloudName, mM, "point cloud name", x => this.pointcloudName = x, true, false);
            MergeExtensions.mergeAttribute(new string[] { localElement.pointcloudUrl, localElement.pointcloudUuid }, new string[] { this.pointcloudUrl, this.pointcloudUuid }, new string[] { onlineElement.pointcloudUrl, onlineElement.pointcloudUuid }, mM, "point cloud URL", new Action<string>[] { x => this.pointcloudUrl = x, x => this.pointcloudUuid = x });

            MergeExtensions.merge(localElement.measurementTools, this.measurementTools, onlineElement.measurementTools, mM, localElement.slideName);

            MergeExtensions.merge(localElement.markerV2, this.markerV2, onlineElement.markerV2, mM);
            MergeExtensions.merge(localElement.markerV3, this.markerV3, onlineElement.markerV3, mM);
            MergeExtensions.merge(localElement.labels, this.labels, onlineElement.labels, mM);

            localElement.mergeLivestream(this, onlineElement, mM);

            MergeExtensions.mergeAttribute(localElement.gpsData, this.gpsData, onlineElement.gpsData, mM, "GPS data", x => this.gpsData = x, true, false);

            // angle and scaling do not appear to be attributes of a floorplan slide, but attributes of the floorplan graphic itself
            MergeExtensions.merge(localElement.floorplanDetails, this.floorplanDetails, onlineElement.floorplanDetails, mM, localElement, onlineElement);

            // Merge waypoint
            if (localElement.getWaypoint() != null && onlineElement.getWaypoint() != null && localElement.sameParent(onlineElement))
            {
                MergeExtensions.merge(localElement.getWaypoint(), this.getWaypoint(), onlineElement.getWaypoint(), mM, localElement.getName(), value => {
                    this.setWaypoint(value);
                });
            }

            // Passes nodeDict, which holds a dictionary only after collectElementsInRoots stored
            // one on this instance.
            mM.processChangesInIndexMap(
                this.nodeDict,
                this,
                localElement,
                onlineElement);

            // Pairs with the visitObject call at the start of this method.
            mM.leaveObject();
        }

        public override List<SlideMergeable> getChildren()
        {
           return slideNodes;
        }
        /// <summary>
        /// A null argument becomes an empty list, so getChildren keeps returning a list.
        /// </summary>
        public override void setChildren(List<SlideMergeable> newChildren)
        {
            if (newChildren != null)
                slideNodes = newChildren;
            else
                slideNodes = new List<SlideMergeable>();
        }
        #endregion

        #region (11) global functions
        /// <summary>
        /// The slide type and name joined by a single space.
        /// </summary>
        public string toString()
        {
            return MergeExtensions.typeFromSlide(this) + " " + MergeExtensions.nameFromSlide(this);
        }
        #endregion

        #region  (12) New merge - IMergeTreeChild implementation
        /// <summary>
        /// Returns at once when there is no online root. If the parent is a floorplan slide and
        /// this slide already shares the online slide's parent, only the position is updated from
        /// the online floorplan item. Otherwise the slide is removed and reinserted under the given
        /// parent, or at the top level of the online root when the parent is null.
        /// </summary>
        public void moveToOnline(SlideMergeable parent, SlideMergeable online, SlideContainerMergeable onlineRoot)
        {
            if (onlineRoot == null) return;
            if (parent != null && parent.isFloorplanSlide() && this.sameParent(online))
            {
                var fpItem = online.getFloorplanItem();
                this.setPositionOnFp(fpItem.GetPositionF4(), parent);
                return;
            }
            var onlineFpItem = online.getFloorplanItem();
            this.removeSlideFromHolo();
            if (parent != null)
            {
                MergeExtensions.addSlideOnParent(this, onlineFpItem, parent, MergeManager.SlideContainerOrder);
            }
            else
            {
                onlineRoot.addSlide(this);
            }
        }

        /// <summary>
        /// True when either the parent or the waypoint differs from the base version.
        /// </summary>
        public override bool hasMoved(SlideMergeable baseNode)
        {
            return !(this.sameParent(baseNode) && this.sameWaypoint(baseNode));
        }
        /// <summary>
        /// Removes the slide from whichever list holds it, the root's slides or the parent's
        /// slideNodes. When IndexOf returns -1 the slide is not in that list and nothing changes.
        /// </summary>
        public override void removeElement()
        {
            if (parentSlide == null)
            {
                var index = parent.slides.IndexOf(this);
                if (index > -1)
                {
                    parent.slides.RemoveAt(index);
                }
            }
            else
            {
                var index = parentSlide.slideNodes.IndexOf(this);
                if (index > -1)
                {
                    parentSlide.slideNodes.RemoveAt(index);
                }
            }
        }

        /// <summary>
        /// Inserts the slide under the parent, or at the root top level, using its own floorplan
        /// item. It then clears its child slides and, for a floorplan slide, its hotspots, so the
        /// slide arrives without any child content.
        /// </summary>
        public void addToNode(SlideMergeable parent)
        {
            var sFP = this.getFloorplanItem();
            if (parent != null)
            {
                MergeExtensions.addSlideOnParent(this, sFP, parent, MergeManager.SlideContainerOrder);
            }
            else
            {
                getRoot().addSlide(this);
            }
            this.slideNodes = new List<SlideMergeable>();
            if (this.isFloorplanSlide() && this.floorplanDetails != null)
            {
                this.floorplanDetails.hotspotsV2 = new List<FloorplanItem>();
            }
        }

        #endregion


        /// <summary>
        /// True exactly when findFirstDifferentVariable finds no differing variable between the two
        /// slides.
        /// </summary>
        public override bool equals(SlideMergeable other)
        {
            return MergeExtensions.findFirstDifferentVariable(this, other) == null;
        }
    }
}
