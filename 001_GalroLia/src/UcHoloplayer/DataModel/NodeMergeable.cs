/*
 * Wraps a slide's scene node as a tree element that a MergeManager can compare and merge three
 * ways. The constructor copies a Node's attributes and recursively wraps its children, linking
 * each child to its parent group and owning slide. During a merge, mergeAttributes reconciles a
 * local and an online copy into this instance, and diff reports the first attribute that differs.
 * A node is identified by modelGUID or groupId depending on its type. The move helpers
 * (removeElement, moveToOnline, addToNode) edit the parent group's or the slide's nodes list by
 * that ID.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using RenraVo.SimpleUi.Util;

namespace UcHoloplayer.DataModel {

    public class NodeMergeable : MergeableChildBase<string, NodeMergeable, SlideMergeable> {
		/// <summary>
		/// Slide that owns this node; addNodeToGroup sets it to the group's slide, and getRoot
		/// returns it.
		/// </summary>
		public SlideMergeable parentSlide;
		/// <summary>
		/// Enclosing group, or null when the node sits directly in parentSlide.nodes; removeElement
		/// and hasMoved rely on this distinction.
		/// </summary>
		public NodeMergeable parent;

        //List of the children
		public List<NodeMergeable> nodes;

        //Attributes
        public string type;
        public string groupId;
        public string modelGUID;
        public string displayName;
        public FileX localSrc;
        public string modelSource;
        public Float4 position;
        public Float4 scale;
        public Float4 rotation;
        public GameObject linkedGameObjectRef;
        public bool showOnDefault;
        public HoloCommand command;
        public string color;
        public AnimationKeyFrames animationKeyFrames;
        public string fileUrl;
        public bool storedOnServer;
        public String createdBy;
        public long createdAt;
        public long modifiedAt;
        public MarkupData markupData;
        public string fileName;
        public string associatedBlobKey;
        public string objFileName;
        public string ressource;
        public string mtlFileName;
        public int texSide;
        public string md5hash;

        /// <summary>
        /// Builds the wrapper tree depth-first: each child is wrapped with the same slide and with
        /// this instance as its parent, so the parent links are set during construction.
        /// </summary>
        public NodeMergeable(Node nodeObject, SlideMergeable parentSlide, NodeMergeable group = null) {
			this.parentSlide = parentSlide;
			this.parent = group;

            //Add the attributes
            this.type = nodeObject.type;
            this.groupId = nodeObject.groupId;
            this.modelGUID = nodeObject.modelGUID;
            this.displayName = nodeObject.displayName;
            this.localSrc = nodeObject.localSrc;
            this.modelSource = nodeObject.modelSource;
            this.position = nodeObject.position;
            this.scale = nodeObject.scale;
            this.rotation = nodeObject.rotation;
            this.linkedGameObjectRef = nodeObject.linkedGameObjectRef;
            // Taken from the Node's own getGroupVisibility rather than read from a field.
            this.showOnDefault = nodeObject.getGroupVisibility();
            this.command = nodeObject.command;
            this.color = nodeObject.color;
            this.animationKeyFrames = nodeObject.animationKeyFrames;
            this.fileUrl = nodeObject.fileUrl;
            this.storedOnServer = nodeObject.storedOnServer;
            this.createdBy = nodeObject.createdBy;
            this.createdAt = nodeObject.createdAt;
            this.modifiedAt = nodeObject.modifiedAt;
            this.markupData = nodeObject.markupData;
            this.fileName = nodeObject.fileName;
            this.associatedBlobKey = nodeObject.associatedBlobKey;
            this.objFileName = nodeObject.objFileName;
            this.ressource = nodeObject.ressource;
            this.mtlFileName = nodeObject.mtlFileName;
            this.texSide = nodeObject.texSide;
            this.md5hash = nodeObject.md5hash;

            //Merge the children
            this.nodes = new List<NodeMergeable>();
            if (nodeObject.nodes != null) {
                // Strips null entries from the source Node's list itself, not from a copy, before
                // the children are wrapped.
                nodeObject.nodes.removeAllNullEntries();
                foreach (Node node in nodeObject.nodes) {
                    this.nodes.Add(new NodeMergeable(node, parentSlide, this));
                }
            }
        }

        public String getID() {
            // Models are identified by modelGUID and groups by groupId. Every other type returns
            // the shared "-1", so those nodes cannot be told apart by ID. type must be non-null,
            // because Equals is called on it.
            if (this.type.Equals("ToolDefault") || this.type.Equals("2dModel") || this.type.Equals("3dModel")) {
                return this.modelGUID;
            }
            else if (this.type.Equals("ModelGroup")) {
                return this.groupId;
            }
            return "-1";
        }

        /// <summary>
        /// Not a plain getter: it first pushes showOnDefault to the linked GameObject, so each call
        /// in mergeAttributes also syncs that object's active state.
        /// </summary>
        internal bool getGroupVisibility() {
            if (linkedGameObjectRef != null) {
                linkedGameObjectRef.aEx_SetActive(this.showOnDefault);
            }
            return this.showOnDefault;
        }

        /// <summary>
        /// The "showLayer" event, carrying the display name and new state, is broadcast only when a
        /// GameObject is linked; without one, only the flag changes.
        /// </summary>
        internal void setGroupVisibility(bool groupVisible) {
            showOnDefault = groupVisible;
            if (linkedGameObjectRef != null) {
                linkedGameObjectRef.aEx_SetActive(showOnDefault);
                EventBus.Broadcast<string, bool>("showLayer", displayName, groupVisible);
            }
        }

        /// <summary>
        /// This method is a workaround and should be done automatically in merger.
        /// It's used to make all children of an element.
        /// </summary>
        public void initializeOrders() {
            //init own order
            childOrder = getChildren().sIdArrayFromTreeChildArray<string, NodeMergeable, SlideMergeable>();
            foreach (var n in getChildren()) {
                n.initializeOrders();
            }
        }

        public override DifferenceString collectElementsInRoots(MergeableTreeNode<string, NodeMergeable, SlideMergeable> treeNode, Version version, MergeManager m) {
            return null; //obsolete
        }

        /// <summary>
        /// The slide is the tree root, whatever depth the node sits at.
        /// </summary>
        public override SlideMergeable getRoot() {
            return parentSlide;
        }

        public override NodeMergeable getParent() {
            return parent;
        }

        public override string getName() {
            return this.displayName;
        }

        public override string getType() {
            return this.typeStringFromNode();
        }

        /// <summary>
        /// Merges into this instance: for each attribute, the local value, this instance's value
        /// and the online value are passed to mergeAttribute, and the lambda writes the chosen
        /// value back here. visitObject and leaveObject bracket the work, so conflicts registered
        /// in between refer to this node.
        /// </summary>
        public override void mergeAttributes(NodeMergeable localElement, NodeMergeable onlineElement, MergeManager mM) {
            mM.visitObject(localElement.getType(), localElement.getName());

            // A changed local file is only logged; nothing here merges or rejects it.
            if (localElement.localSrc.isNotNullAndExists() &&
                !localElement.localSrc.Equals(onlineElement.localSrc)) {
                Log.e("File in Node " + localElement.getID() + " was changed.");
            }
            this.mergeAttribute(localElement.getGroupVisibility(), this.getGroupVisibility(), onlineElement.getGroupVisibility(), mM,
                "show on default", (x) => this.setGroupVisibility(x));

            // 2D models and dropped 2D tools merge only position and scale as one group. Other
            // nodes merge position, rotation and scale together.
            if (localElement.type == "2dModel" || localElement.modelSource == "dropped_2d_tool") {
                this.mergeAttribute(new Float4[] { localElement.position, localElement.scale }, new Float4[] { this.position, this.scale },
                    new Float4[] { onlineElement.position, onlineElement.scale }, mM,
                    "position of object", new Action<Float4>[]{(x) => this.position = x , (x) => this.scale = x} );
            }
            else {
                this.mergeAttribute(new Float4[] { localElement.position, localElement.rotation, localElement.scale }, 
                    new Float4[] { this.position, this.rotation, this.scale }, new Float4[] { onlineElement.position, onlineElement.rotation, onlineElement.scale }, mM,
                "position of object", new Action<Float4>[] { (x) => this.position = x, (x) => this.rotation = x, (x) => this.scale = x  });
            }

            // Null-aware check on the command first. On a conflict, the captions say for each side
            // whether the action was deleted (null) or changed.
            MergeRes res = localElement.command.mergeNullObjects(this.command, onlineElement.command, mM);
            if (res == MergeRes.conflict) {
                var conflict = mM.registerNewMergeConflict();
                var coPathObject = mM.getCurrentPathObject();
                conflict.mergeCaption = coPathObject.type + " " + coPathObject.name + ": Action deleted /changed";
                if (localElement.command == null)
                    conflict.localInfoText = "Action deleted";
                else
                    conflict.localInfoText = "Action changed";
                if (onlineElement.command == null)
                    conflict.onlineInfoText = "Action deleted";
                else
                    conflict.onlineInfoText = "Action changed";

                //accept changes of online version
                conflict.useOnlineVersion = () => {
                    this.command = onlineElement.command;
                };
            }
            // Runs whether or not a conflict was registered above.
            this.merge(localElement.command, this.command, onlineElement.command, mM);

            localElement.mergeMarkupData(this, onlineElement, mM);

            this.mergeAttribute(localElement.color, this.color, onlineElement.color, mM, "color", x => this.color = x);
            this.mergeAttribute(localElement.fileUrl, this.fileUrl, onlineElement.fileUrl, mM, "fileUrl", x => this.fileUrl = x);
            this.mergeAttribute(localElement.displayName, this.displayName, onlineElement.displayName, mM, "display name", x => this.displayName = x);
            this.mergeAttribute(localElement.animationKeyFrames, this.animationKeyFrames, onlineElement.animationKeyFrames, mM, "animation", x => this.animationKeyFrames = x);
            this.mergeAttribute(localElement.fileName, this.fileName, onlineElement.fileName, mM, "file name", x => this.fileName = x);
            this.mergeAttribute(localElement.associatedBlobKey, this.associatedBlobKey, onlineElement.associatedBlobKey, mM, "associated blob key", x => this.associatedBlobKey = x);
            this.mergeAttribute(localElement.createdBy, this.createdBy, onlineElement.createdBy, mM, "created by", x => this.createdBy = x);
            this.mergeAttribute(localElement.createdAt, this.createdAt, onlineElement.createdAt, mM, "created at", x => this.createdAt = x);
            this.mergeAttribute(localElement.objFileName, this.objFileName, onlineElement.objFileName, mM, "obj file name", x => this.objFileName = x);
            this.mergeAttribute(localElement.ressource, this.ressource, onlineElement.ressource, mM, "resource", x => this.ressource = x);
            this.mergeAttribute(localElement.mtlFileName, this.mtlFileName, onlineElement.mtlFileName, mM, "mtl file name", x => this.mtlFileName = x);

            //first element if created
            this.storedOnServer = this.storedOnServer || localElement.storedOnServer || onlineElement.storedOnServer;
            // Keeps the latest timestamp: with local 100, this 150 and online 120, the result is
            // 150.
            this.modifiedAt = Math.Max(Math.Max(localElement.modifiedAt, this.modifiedAt), onlineElement.modifiedAt);

            mM.leaveObject();
        }

        /// <summary>
        /// Only ModelGroup nodes accept children; for any other type the call does nothing.
        /// </summary>
        public override void addChild(NodeMergeable node, Dictionary<string, int> order) {
            if (this.type == "ModelGroup") {
                addNodeToGroup(node, this);
            }
        }

        /// <summary>
        /// Returns only the first difference found, checking in this order: children, rotation,
        /// position, scale, color, animation, creator, timestamps, markup, command. It returns null
        /// when none differ or when both are the same instance.
        /// </summary>
        public override DifferenceString diff(NodeMergeable other) {
            if (ReferenceEquals(this, other))
                return null;

            if (this == null)
                return new DifferenceString(other.typeStringFromNode() + " added", other.typeStringFromNode() + " " + other.displayName + " added");
            // A missing counterpart means the node was deleted.
            if (other == null)
                return new DifferenceString(this.typeStringFromNode() + " deleted", this.typeStringFromNode() + " " + this.displayName + " deleted");

            if (this.nodes != null) {
                if (other.nodes != null) {
                    // Child lists are compared as sequences, so any difference there is reported
                    // as a group change, and the checks below are skipped.
                    if (!this.nodes.sequenceCompare(other.nodes))
                        return new DifferenceString("Objects in Group " + this.displayName + " changed", null);
                }
                else
                    return new DifferenceString("Objects in Group " + this.displayName + " deleted", null);
            }
            else {
                if (other.nodes != null)
                    return new DifferenceString("Objects in Group " + this.displayName + " added", null);
            }

            // Rotation is skipped for 2D models, matching mergeAttributes. Null on one side only
            // counts as a change, and null on both sides does not.
            if(this.type != "2dModel" && this.modelSource != "dropped_2d_tool") { //2d Models hava no rotation
                if (this.rotation != null || other.rotation != null) {
                    if (this.rotation == null || other.rotation == null || !this.rotation.Equals(other.rotation))
                        return new DifferenceString("Rotation changed", this.displayName + " Rotation changed");
                }
            }
            if (this.position != null || other.position != null) {
                if (this.position == null || other.position == null || !this.position.Equals(other.position))
                    return new DifferenceString("Position changed", this.displayName + " Position changed");
            }
            if (this.scale != null || other.scale != null) {
                if (this.scale == null || other.scale == null || !this.scale.Equals(other.scale))
                    return new DifferenceString("Scale changed", this.displayName + " Scale changed");
            }

            if (this.color != other.color)
                return new DifferenceString("Color changed", this.displayName + " color changed");
            if (!EqualityComparer<AnimationKeyFrames>.Default.Equals(this.animationKeyFrames, other.animationKeyFrames))
                return new DifferenceString("Animation changed", this.displayName + " animation changed");
            if (this.createdBy != other.createdBy)
                return new DifferenceString("Creator changed", "New creator: " + other.createdBy);
            if (this.createdAt != other.createdAt)
                return new DifferenceString("Creation timestamp changed", "New timestamp: " + other.createdAt);
            if (this.modifiedAt != other.modifiedAt)
                return new DifferenceString("Modification timestamp changed", "New timestamp: " + other.modifiedAt);

            if (!EqualityComparer<MarkupData>.Default.Equals(this.markupData, other.markupData)) {
                if (other.markupData != null)
                    return new DifferenceString("Markup data changed", "New markup data: " + other.markupData.toString());
                else
                    return new DifferenceString("Markup data changed", "New markup data: null");
            }

            DifferenceString diff = null;

            // The command comparison comes last and produces the "Action" difference, labelled
            // with this node's string form.
            diff = this.command.differenceWithEquals(other.command, "Action", this.stringFromNode());
            if (diff != null)
                return diff;
                
            return null;
        }

        public override string getElementID() {
            return getID();
        }

        public override List<NodeMergeable> getChildren() {
            return nodes;
        }

        /// <summary>
        /// Null becomes an empty list, so getChildren and initializeOrders can always iterate.
        /// </summary>
        public override void setChildren(List<NodeMergeable> newChildren) {
            if (newChildren != null) {
                nodes = newChildren;
            } else {
                nodes = new List<NodeMergeable>();
            }
        }

        public String toString() {
            return displayName + " (" + type + ")";
        }

        /// <summary>
        /// Move element in offline to same position as online.
        /// </summary>
        public void moveToOnline(NodeMergeable parent, NodeMergeable online, SlideMergeable onlineRoot) {
            // Does nothing without an online root. Otherwise the node is detached from its current
            // container, then added to the given group or, when parent is null, directly to
            // onlineRoot.
            if(onlineRoot != null) {
                removeElement();
                if(parent != null) {
                    addNodeToGroup(this, parent);
                } else {
                    addNodeToSlide(this, onlineRoot);
                }
            }
        }

        /// <summary>
        /// The node has moved unless both parents are null or both have the same ID. For example,
        /// parents null and G1 counts as moved, and G1 and G1 does not. Only the direct parent is
        /// compared, so a move deeper in the tree shows up on the ancestor that changed.
        /// </summary>
        public override bool hasMoved(NodeMergeable baseNode) {
            var thisParent = this.parent;
            var baseNodeParent = baseNode.parent;
            return !(thisParent == null && baseNodeParent == null) && 
                !(thisParent != null && baseNodeParent != null && thisParent.getID() == baseNodeParent.getID());
        }

        /// <summary>
        /// Removes by ID rather than by reference from the parent group's list, or from the slide's
        /// list when there is no parent. Every sibling with the same ID is removed, including all
        /// nodes sharing "-1".
        /// </summary>
        public override void removeElement() {
            var nodeParent = this.parent;
            var nodeId = this.getID();
            if (nodeParent != null) {
                nodeParent.nodes.RemoveAll(x => x.getID() == nodeId);
            }
            else {
                parentSlide.nodes.RemoveAll(x => x.getID() == nodeId);
            }
        }

        /// <summary>
        /// Attaches to the group, or to the current slide when parent is null, then replaces nodes
        /// with an empty list, so the node arrives without its former children.
        /// </summary>
        public void addToNode(NodeMergeable parent) {
            if(getRoot() != null) {
                if (parent != null) {
                    addNodeToGroup(this, parent);
                }
                else {
                    addNodeToSlide(this, getRoot());
                }
                nodes = new List<NodeMergeable>();
            }
        }

        public override bool equals(NodeMergeable other) {
            // A null argument yields false; otherwise the result is whatever Equals decides for
            // this type.
            return other != null && this.Equals(other);
        }

        /// <summary>
        /// Keeps the back-links in step with the list: the node joins the group's slide and records
        /// the group as its parent.
        /// </summary>
        private void addNodeToGroup(NodeMergeable n, NodeMergeable group) {
            group.nodes.Add(n);
            n.parentSlide = group.parentSlide;
            n.parent = group;
        }

        /// <summary>
        /// A null parent marks the node as top-level in the slide, which is what removeElement and
        /// hasMoved check.
        /// </summary>
        private void addNodeToSlide(NodeMergeable n, SlideMergeable slide) {
            slide.nodes.Add(n);
            n.parentSlide = slide;
            n.parent = null;
        }
    }
}
