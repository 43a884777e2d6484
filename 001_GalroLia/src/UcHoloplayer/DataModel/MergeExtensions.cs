using System;
using System.Collections.Generic;
using System.Linq;
using RenraVo.SimpleUi.Util;
using UcHoloplayer.Util;
using UnityEngine;

namespace UcHoloplayer.DataModel
{
    /// <summary>
    /// Three-way merge of a project (base = last synced version, local, online). The base objects are the result:
    /// a change made on one side only is copied into base, a change made on both sides differently registers a
    /// MergeConflict whose useLocalVersion/useOnlineVersion set base (until the user decides, base keeps local).
    /// </summary>
    public static class MergeExtensions
    {
        #region merge entry points

        /// <summary>
        /// Loads the slide nodes of all three containers (format 2.5 keeps them in separate files) and then calls onDone
        /// </summary>
        public static void preProcessContainersForMerge(this SlideContainer baseContainer, SlideContainer localContainer,
            SlideContainer onlineContainer, MergeManager m, Action onDone)
        {
            List<Slide> toDownload = new List<Slide>();
            foreach (SlideContainer sc in new[] { baseContainer, localContainer, onlineContainer })
            {
                if (sc != null && sc.slides != null)
                {
                    // slideNodesV2 loads the nodes from the extracted file if it can
                    toDownload.AddRange(sc.slides.Where(s => s != null && s.slideNodesV2 == null && !s.slideNodesUrl.isNullOrEmpty()));
                }
            }
            if (toDownload.Count == 0)
            {
                onDone.InvokeIfNotNull();
                return;
            }
            var downloadQueue = new TaskQueueV3<bool>(TaskQueueV3<bool>.newDefaultScheduler(5));
            downloadQueue.OnFinishedLastTask = () => onDone.InvokeIfNotNull();
            toDownload.ForEach(s => SlideSplittingHelper.addDownloadTaskForSlideNodes(downloadQueue, s));
        }

        /// <summary>
        /// Merges the project details into local (the version that is uploaded next)
        /// </summary>
        /// <returns>true if a merge was needed (the online version has changed since base)</returns>
        public static bool merge(this Project baseProject, Project local, Project online, MergeManager m)
        {
            if (baseProject == null || local == null || online == null)
            {
                return false;
            }
            bool mergeNeeded = baseProject.modifiedAt != online.modifiedAt || baseProject.name != online.name
                || baseProject.description != online.description || baseProject.clientName != online.clientName
                || baseProject.address != online.address || baseProject.accessLevel != online.accessLevel
                || baseProject.thumbnailUrl != online.thumbnailUrl || !baseProject.tags.SequenceEqualV2(online.tags)
                || !baseProject.categories.SequenceEqualV2(online.categories);
            m.visitObject("Project", local.name);
            mergeAttribute(local.name, baseProject.name, online.name, m, "Name", x => local.name = x);
            mergeAttribute(local.description, baseProject.description, online.description, m, "Description", x => local.description = x);
            mergeAttribute(local.clientName, baseProject.clientName, online.clientName, m, "Client", x => local.clientName = x);
            mergeAttribute(local.address, baseProject.address, online.address, m, "Address", x => local.address = x);
            mergeAttribute(local.accessLevel, baseProject.accessLevel, online.accessLevel, m, "Access level", x => local.accessLevel = x);
            mergeAttribute(local.thumbnailUrl, baseProject.thumbnailUrl, online.thumbnailUrl, m, "Thumbnail URL", x => local.thumbnailUrl = x, true, true);
            mergeValue(local.tags, baseProject.tags, online.tags, (a, b) => a.SequenceEqualV2(b), m, "Tags", x => local.tags = x, true, false);
            mergeValue(local.categories, baseProject.categories, online.categories, (a, b) => a.SequenceEqualV2(b), m, "Categories", x => local.categories = x, true, false);
            m.leaveObject();
            return mergeNeeded;
        }

        /// <summary>
        /// Merges local and online into baseContainer (the result, see finalizeSCMerge)
        /// </summary>
        /// <returns>true if a merge was needed (the online version has changed since base)</returns>
        public static bool merge(this SlideContainerMergeable baseContainer, SlideContainerMergeable local, SlideContainerMergeable online, MergeManager m)
        {
            baseContainer.initializeSlideOrders();
            local.initializeSlideOrders();
            online.initializeSlideOrders();
            Dictionary<long, int> order = createIndexMap<long, SlideMergeable, SlideContainerMergeable>(
                local.getOriginalNodeOrder(), baseContainer.getOriginalNodeOrder(), online.getOriginalNodeOrder());
            MergeManager.SlideContainerOrder = order;
            baseContainer.setNodeIndexMap(order);

            // base first, online before local (setLocal flags an element that is new on both sides as error)
            var dict = new Dictionary<long, MergeableTreeNode<long, SlideMergeable, SlideContainerMergeable>>();
            collectSlides(dict, baseContainer.getNodes(), Version.Base, m);
            collectSlides(dict, online.getNodes(), Version.Online, m);
            collectSlides(dict, local.getNodes(), Version.Local, m);

            bool mergeNeeded = !online.getOriginalNodeOrder().SequenceEqual(baseContainer.getOriginalNodeOrder())
                || !equal(online.settings, baseContainer.settings) || !equal(online.premium, baseContainer.premium)
                || findFirstDifferentVariable(online.labels, baseContainer.labels) != null
                || dict.Values.Any(n => (n.baseVersion == null) != (n.onlineVersion == null) || n.baseVersion != null
                    && n.onlineVersion != null && (n.onlineVersion.hasChanged() || n.onlineVersion.hasMoved(n.baseVersion)));

            baseContainer.mergeAttributes(local, online, m);
            merge(local.labels, baseContainer.labels, online.labels, m);
            mergeAttribute(local.integrations, baseContainer.integrations, online.integrations, m, "Integrations", x => baseContainer.integrations = x);

            List<MergeableTreeNode<long, SlideMergeable, SlideContainerMergeable>> treeNodes = dict.Values.ToList();
            foreach (var treeNode in treeNodes.Where(x => x.baseVersion == null))
            {
                // new slide (local or online): parents come first in the dictionary, so a new parent is already placed
                SlideMergeable newSlide = treeNode.localVersion != null ? treeNode.localVersion : treeNode.onlineVersion;
                SlideMergeable parentInBase = readBaseVersionOfNodeParentFromDict(newSlide, dict);
                FloorplanItem waypoint = newSlide.getFloorplanItem();
                newSlide.setChildren(new List<SlideMergeable>()); // the child slides are merged on their own
                if (parentInBase != null)
                {
                    addSlideOnParent(newSlide, waypoint, parentInBase, parentInBase.getChildrenIndexMap());
                }
                else
                {
                    baseContainer.addNode(newSlide, order);
                }
                treeNode.baseVersion = newSlide;
            }
            foreach (var treeNode in treeNodes)
            {
                treeNode.processChanges(m, dict);
            }
            baseContainer.setNodes(sortByIndexMap<long, SlideMergeable, SlideContainerMergeable>(baseContainer.getNodes(), order));
            return mergeNeeded;
        }

        private static void collectSlides(Dictionary<long, MergeableTreeNode<long, SlideMergeable, SlideContainerMergeable>> dict,
            List<SlideMergeable> slides, Version version, MergeManager m)
        {
            if (slides == null)
            {
                return;
            }
            foreach (SlideMergeable s in slides.Where(x => x != null))
            {
                MergeableTreeNode<long, SlideMergeable, SlideContainerMergeable> treeNode;
                if (!dict.TryGetValue(s.sId, out treeNode))
                {
                    treeNode = new MergeableTreeNode<long, SlideMergeable, SlideContainerMergeable>();
                    dict.Add(s.sId, treeNode);
                }
                setVersion(treeNode, s, version);
                s.collectElementsInRoots(treeNode, version, m);
                collectSlides(dict, s.getChildren(), version, m);
            }
        }

        private static void setVersion<X, T, R>(MergeableTreeNode<X, T, R> treeNode, T element, Version version)
            where T : IMergeableTreeChild<X, T, R> where R : IMergeableTreeRoot<X, R, T>
        {
            if (version == Version.Base)
            {
                treeNode.setBase(element);
            }
            else if (version == Version.Local)
            {
                treeNode.setLocal(element);
            }
            else
            {
                treeNode.setOnline(element);
            }
        }

        /// <summary>
        /// Files every node (and the nodes in its groups) into the tree node of its id
        /// </summary>
        public static DifferenceString collectAndProcessTreeChildren(this Dictionary<string, MergeableTreeNode<string, NodeMergeable, SlideMergeable>> dict,
            List<NodeMergeable> nodes, Version version, MergeManager m, SlideMergeable baseVersion)
        {
            if (nodes == null)
            {
                return null;
            }
            DifferenceString firstDifference = null;
            foreach (NodeMergeable node in nodes.Where(x => x != null))
            {
                MergeableTreeNode<string, NodeMergeable, SlideMergeable> treeNode;
                if (!dict.TryGetValue(node.getElementID(), out treeNode))
                {
                    treeNode = new MergeableTreeNode<string, NodeMergeable, SlideMergeable>();
                    dict.Add(node.getElementID(), treeNode);
                }
                setVersion(treeNode, node, version);
                if (firstDifference == null && version != Version.Base)
                {
                    firstDifference = treeNode.baseVersion == null ? findFirstDifferentVariable(null, node) : node.getDiffString();
                }
                DifferenceString inChildren = dict.collectAndProcessTreeChildren(node.getChildren(), version, m, baseVersion);
                firstDifference = firstDifference ?? inChildren;
            }
            return firstDifference;
        }

        /// <summary>
        /// Converts the merged tree back into a SlideContainer; ends the merge
        /// </summary>
        public static SlideContainer finalizeSCMerge(this SlideContainerMergeable self)
        {
            MergeManager.SlideContainerOrder = null;
            SlideContainer result = new SlideContainer();
            result.containerCreationDate = self.containerCreationDate;
            result.settings = self.settings;
            result.premium = self.premium;
            result.labels = self.labels;
            result.integrations = self.integrations;
            result.floorplan = self.floorplan;
            result.containerFileName = self.containerFileName;
            result.hasLocalChanges = self.hasLocalChanges;
            result.locationMarker = self.locationMarker;
            result.slides = self.getNodes().Where(x => x != null).Select(x => toSlide(x, result)).ToList();
            return result;
        }

        private static Slide toSlide(SlideMergeable s, SlideContainer container)
        {
            Slide slide = new Slide(container);
            slide.sId = s.sId;
            slide.slideName = s.slideName;
            slide.slideDescription = s.slideDescription;
            slide.slideType = s.slideType;
            slide.markerType = s.markerType;
            slide.createdBy = s.createdBy;
            if (s.metadata != null)
            {
                slide.metadata = s.metadata;
            }
            slide.thumbnailUrl = s.thumbnailUrl;
            slide.savedCamRot = s.savedCamRot;
            slide.camera = s.camera;
            slide.floorplanDetails = s.floorplanDetails;
            slide.markerV3 = s.markerV3;
            slide.markerV2 = s.markerV2;
            slide.labels = s.labels;
            slide.cinematicDuration = s.cinematicDuration;
            slide.marker = s.marker;
            slide.markerUrl = s.markerUrl;
            slide.markerHeight = s.markerHeight;
            slide.markerWidth = s.markerWidth;
            slide.pointcloudName = s.pointcloudName;
            slide.pointcloudUrl = s.pointcloudUrl;
            slide.pointcloudUuid = s.pointcloudUuid;
            slide.measurementTools = s.measurementTools;
            slide.gpsData = s.gpsData;
            slide.timeStamp = s.timeStamp;
            slide.htmlPath = s.htmlPath;
            slide.origFile = s.origFile;
            slide.livestream = s.livestream;
            slide.slideNodesUrl = s.slideNodesUrl;
            slide.slideNodesSummary = s.slideNodesSummary;
            slide.nodes = s.getNodes() == null ? new List<Node>() : s.getNodes().Where(x => x != null).Select(toNode).ToList();
            if (!s.getChildren().isNullOrEmpty())
            {
                slide.slideNodesV2 = s.getChildren().Where(x => x != null).Select(x => toSlide(x, container)).ToList();
            }
            return slide;
        }

        private static Node toNode(NodeMergeable n)
        {
            Node node = new Node();
            node.type = n.type;
            node.groupId = n.groupId;
            node.modelGUID = n.modelGUID;
            node.displayName = n.displayName;
            node.localSrc = n.localSrc;
            node.modelSource = n.modelSource;
            node.position = n.position;
            node.scale = n.scale;
            node.rotation = n.rotation;
            node.linkedGameObjectRef = n.linkedGameObjectRef;
            node.showOnDefault = n.showOnDefault;
            node.command = n.command;
            node.color = n.color;
            node.animationKeyFrames = n.animationKeyFrames;
            node.fileUrl = n.fileUrl;
            node.storedOnServer = n.storedOnServer;
            node.createdBy = n.createdBy;
            node.createdAt = n.createdAt;
            node.modifiedAt = n.modifiedAt;
            node.markupData = n.markupData;
            node.fileName = n.fileName;
            node.associatedBlobKey = n.associatedBlobKey;
            node.objFileName = n.objFileName;
            node.ressource = n.ressource;
            node.mtlFileName = n.mtlFileName;
            node.texSide = n.texSide;
            node.md5hash = n.md5hash;
            if (!n.nodes.isNullOrEmpty() || n.type == Node.TYPE_MODEL_GROUP)
            {
                node.nodes = n.nodes == null ? new List<Node>() : n.nodes.Where(x => x != null).Select(toNode).ToList();
            }
            return node;
        }

        #endregion

        #region tree helpers

        public static void removeElementAndWaypoint<X, T, R>(T element) where T : IMergeableTreeChild<X, T, R> where R : IMergeableTreeRoot<X, R, T>
        {
            if (element == null)
            {
                return;
            }
            SlideMergeable slide = element as SlideMergeable;
            if (slide != null)
            {
                slide.removeFloorplanItemOfSlide();
            }
            element.removeElement();
        }

        /// <summary>
        /// true if both have a parent with the same id or both have none
        /// </summary>
        public static bool sameParent<X, T, R>(this IMergeableTreeChild<X, T, R> a, IMergeableTreeChild<X, T, R> b)
            where T : IMergeableTreeChild<X, T, R> where R : IMergeableTreeRoot<X, R, T>
        {
            if (a == null || b == null)
            {
                return a == null && b == null;
            }
            T parentA = a.getParent();
            T parentB = b.getParent();
            if (parentA == null || parentB == null)
            {
                return parentA == null && parentB == null;
            }
            return Equals(parentA.getElementID(), parentB.getElementID());
        }

        public static T readBaseVersionOfNodeParentFromDict<X, T, R>(T node, Dictionary<X, MergeableTreeNode<X, T, R>> dict)
            where T : IMergeableTreeChild<X, T, R> where R : IMergeableTreeRoot<X, R, T>
        {
            if (node == null || !node.hasParent())
            {
                return default(T);
            }
            MergeableTreeNode<X, T, R> parentNode;
            return dict.TryGetValue(node.getParent().getElementID(), out parentNode) ? parentNode.baseVersion : default(T);
        }

        public static List<X> sIdArrayFromTreeChildArray<X, T, R>(this List<T> list)
            where T : IMergeableTreeChild<X, T, R> where R : IMergeableTreeRoot<X, R, T>
        {
            return list == null ? new List<X>() : list.Where(x => x != null).Select(x => x.getElementID()).ToList();
        }

        public static List<long> sIdArrayFromTreeChildArray(this List<SlideMergeable> list)
        {
            return sIdArrayFromTreeChildArray<long, SlideMergeable, SlideContainerMergeable>(list);
        }

        public static List<string> sIdArrayFromTreeChildArray(this List<NodeMergeable> list)
        {
            return sIdArrayFromTreeChildArray<string, NodeMergeable, SlideMergeable>(list);
        }

        /// <summary>
        /// Merged order of children: an order changed on one side only is taken, else the local order with the
        /// elements that only online has inserted after their online predecessor.
        /// </summary>
        /// <returns>id to index</returns>
        public static Dictionary<X, int> createIndexMap<X, T, R>(List<X> local, List<X> baseOrder, List<X> online)
            where T : IMergeableTreeChild<X, T, R> where R : IMergeableTreeRoot<X, R, T>
        {
            local = local ?? new List<X>();
            baseOrder = baseOrder ?? new List<X>();
            online = online ?? new List<X>();
            List<X> merged;
            if (local.SequenceEqual(baseOrder))
            {
                merged = online.ToList();
            }
            else if (online.SequenceEqual(baseOrder))
            {
                merged = local.ToList();
            }
            else
            {
                merged = local.ToList();
                for (int i = 0; i < online.Count; i++)
                {
                    if (!merged.Contains(online[i]))
                    {
                        merged.Insert(i == 0 ? 0 : merged.IndexOf(online[i - 1]) + 1, online[i]);
                    }
                }
            }
            // elements deleted on one side keep a place (they may come back through a conflict)
            foreach (X id in baseOrder.Concat(local).Concat(online))
            {
                if (!merged.Contains(id))
                {
                    merged.Add(id);
                }
            }
            var indexMap = new Dictionary<X, int>();
            foreach (X id in merged)
            {
                if (!indexMap.ContainsKey(id))
                {
                    indexMap.Add(id, indexMap.Count);
                }
            }
            return indexMap;
        }

        /// <summary>
        /// Stable sort by the index map, ids not in it go last
        /// </summary>
        public static List<T> sortByIndexMap<X, T, R>(this List<T> list, Dictionary<X, int> order)
            where T : IMergeableTreeChild<X, T, R> where R : IMergeableTreeRoot<X, R, T>
        {
            if (list == null || order == null)
            {
                return list;
            }
            return list.OrderBy(x => x == null ? int.MaxValue : order.getValue(x.getElementID(), int.MaxValue)).ToList();
        }

        public static List<SlideMergeable> sortByIndexMap(this List<SlideMergeable> list, Dictionary<long, int> order)
        {
            return sortByIndexMap<long, SlideMergeable, SlideContainerMergeable>(list, order);
        }

        /// <summary>
        /// Adds slide to the children of parent (at its place in order) and, if parent is a sheet, sets its waypoint
        /// </summary>
        public static void addSlideOnParent(SlideMergeable slide, FloorplanItem fpItem, SlideMergeable parent, Dictionary<long, int> order)
        {
            if (parent.slideNodes == null)
            {
                parent.slideNodes = new List<SlideMergeable>();
            }
            slide.parent = parent.parent;
            slide.parentSlide = parent;
            parent.addSlide(slide, order);
            if (fpItem != null && parent.isFloorplanSlide())
            {
                slide.setPositionOnFp(fpItem.GetPositionF4(), parent);
            }
        }

        public static bool sameWaypoint(this SlideMergeable a, SlideMergeable b)
        {
            FloorplanItem waypointA = a.getWaypoint();
            FloorplanItem waypointB = b == null ? null : b.getWaypoint();
            if (waypointA == null || waypointB == null)
            {
                return waypointA == null && waypointB == null;
            }
            return Float4.isWithinMargin(waypointA.x, waypointB.x) && Float4.isWithinMargin(waypointA.y, waypointB.y);
        }

        /// <summary>
        /// same ids in the same order
        /// </summary>
        public static bool sequenceCompare(this List<NodeMergeable> a, List<NodeMergeable> b)
        {
            return a.sIdArrayFromTreeChildArray().SequenceEqual(b.sIdArrayFromTreeChildArray());
        }

        #endregion

        #region names for captions

        public static string typeFromSlide(SlideMergeable s)
        {
            if (s == null || s.slideType == null)
            {
                return "Slide";
            }
            if (s.isFloorplanSlide())
            {
                return "Sheet";
            }
            if (s.slideType == Slide.SLIDE_TYPE_3D && s.markerType != null)
            {
                if (s.is360Slide())
                {
                    SlideMergeable p = s.parentSlide;
                    return p != null && p.slideType == Slide.SLIDE_TYPE_3D && p.markerType != null && p.is360Slide() ? "TimeTravel step" : "Scene";
                }
                return "AR scene";
            }
            if (s.slideType == Slide.SLIDE_TYPE_HTML)
            {
                return "Web page";
            }
            if (s.slideType == Slide.SLIDE_TYPE_CHECKLIST)
            {
                return "Checklist";
            }
            return "Slide";
        }

        public static string nameFromSlide(SlideMergeable s)
        {
            if (s == null)
            {
                return "";
            }
            if (!s.slideName.isNullOrEmpty())
            {
                return s.slideName;
            }
            return s.timeStamp != 0 ? s.getTimeStampUtc().ToString("yyyy-MM-dd HH:mm") : "#" + s.sId;
        }

        public static string stringFromSlide(SlideMergeable s)
        {
            return typeFromSlide(s) + " " + nameFromSlide(s);
        }

        public static string typeStringFromNode(this NodeMergeable n)
        {
            if (n == null)
            {
                return "Object";
            }
            if (n.markupData != null && n.markupData.isMarkup)
            {
                return "Markup";
            }
            switch (n.type)
            {
                case Node.TYPE_MODEL_GROUP:
                    return "Group";
                case Node.TYPE_2D_IMAGE:
                    return "Image";
                case Node.TYPE_3D_MODEL:
                    return "3D model";
                case Node.TYPE_DEFAULT_TOOL:
                    return "Tool";
                default:
                    return "Object";
            }
        }

        public static string stringFromNode(this NodeMergeable n)
        {
            return n.typeStringFromNode() + " " + (n == null ? "" : n.displayName);
        }

        #endregion

        #region differences

        public static DifferenceString findFirstDifferentVariable(SlideMergeable a, SlideMergeable b)
        {
            if (a == null)
            {
                return b == null ? null : new DifferenceString(stringFromSlide(b) + " added", null);
            }
            return a.diff(b);
        }

        public static DifferenceString findFirstDifferentVariable(NodeMergeable a, NodeMergeable b)
        {
            if (a == null)
            {
                return b == null ? null : new DifferenceString(b.typeStringFromNode() + " added", b.stringFromNode() + " added");
            }
            return a.diff(b);
        }

        public static DifferenceString findFirstDifferentVariable(Floorplan a, Floorplan b)
        {
            if (a == null || b == null)
            {
                return a == b ? null : new DifferenceString("Sheet changed", a == null ? "Sheet added" : "Sheet removed");
            }
            if (a.url != b.url || a.blobKey != b.blobKey || a.md5hash != b.md5hash)
            {
                return new DifferenceString("Sheet image changed", "New sheet image");
            }
            if (!equalSize(a.size, b.size))
            {
                return new DifferenceString("Sheet size changed", "New sheet size");
            }
            if (!equalGps(a.gpsCoords, b.gpsCoords))
            {
                return new DifferenceString("Sheet location changed", "New GPS coordinates of the sheet");
            }
            return null;
        }

        public static DifferenceString findFirstDifferentVariable(MarkerV3 a, MarkerV3 b)
        {
            if (a == null || b == null)
            {
                return a == b ? null : new DifferenceString("360 photo changed", a == null ? "360 photo added" : "360 photo removed");
            }
            if (a.name != b.name || a.type != b.type || a.originImageUrl != b.originImageUrl || !a.slices.SequenceEqualV2(b.slices)
                || !equal(a.originalImage, b.originalImage) || a.isDeltaImage != b.isDeltaImage)
            {
                return new DifferenceString("360 photo changed", "New 360 photo");
            }
            if (a.thumbnail != b.thumbnail)
            {
                return new DifferenceString("Thumbnail changed", "New thumbnail image");
            }
            if (!equal(a.rotation, b.rotation) || a.cmpsDeltaImage != b.cmpsDeltaImage || a.cmpsDeltaSheet != b.cmpsDeltaSheet)
            {
                return new DifferenceString("Orientation changed", "New orientation of the 360 photo");
            }
            return null;
        }

        public static DifferenceString findFirstDifferentVariable(Labels a, Labels b)
        {
            List<string> usedA = labelNames(a == null ? null : a.used);
            List<string> usedB = labelNames(b == null ? null : b.used);
            if (!sameSet(usedA, usedB))
            {
                return new DifferenceString("Labels changed", "New labels: " + string.Join(", ", usedB));
            }
            List<string> allowedB = labelNames(b == null ? null : b.allowedToUse);
            if (!sameSet(labelNames(a == null ? null : a.allowedToUse), allowedB))
            {
                return new DifferenceString("Categories changed", "New categories: " + string.Join(", ", allowedB));
            }
            return null;
        }

        public static DifferenceString differenceWithEquals(this HoloCommand a, HoloCommand b, string caption, string ownerName)
        {
            if (a == null || b == null)
            {
                return a == b ? null : new DifferenceString(caption + (a == null ? " added" : " deleted"),
                    caption + " of " + ownerName + (a == null ? " added" : " deleted"));
            }
            return a.Equals(b) ? null : new DifferenceString(caption + " changed", caption + " of " + ownerName + " changed");
        }

        #endregion

        #region merge of attributes

        /// <summary>
        /// Three-way merge of one value into base (via setBase).
        /// </summary>
        /// <param name="autoMerge">take a change made on one side only without asking</param>
        /// <param name="preferOnline">if both sides changed it differently, take online without asking</param>
        public static void mergeAttribute<T>(T local, T baseValue, T online, MergeManager m, string caption, Action<T> setBase,
            bool autoMerge = true, bool preferOnline = false)
        {
            mergeValue(local, baseValue, online, equal, m, caption, setBase, autoMerge, preferOnline);
        }

        /// <summary>
        /// Merges values that belong together (e.g. position and scale) as one attribute
        /// </summary>
        public static void mergeAttribute<T>(T[] local, T[] baseValue, T[] online, MergeManager m, string caption, Action<T>[] setBase)
        {
            mergeValue(local, baseValue, online, (a, b) => a.SequenceEqualV2(b), m, caption, values => {
                for (int i = 0; i < setBase.Length && i < values.Length; i++)
                {
                    setBase[i](values[i]);
                }
            }, true, false);
        }

        public static void mergeAttribute<T>(this NodeMergeable self, T local, T baseValue, T online, MergeManager m, string caption, Action<T> setBase)
        {
            mergeAttribute(local, baseValue, online, m, caption, setBase);
        }

        public static void mergeAttribute<T>(this NodeMergeable self, T[] local, T[] baseValue, T[] online, MergeManager m, string caption, Action<T>[] setBase)
        {
            mergeAttribute(local, baseValue, online, m, caption, setBase);
        }

        /// <returns>how the value has to be merged</returns>
        public static MergeRes checkAutomergeAttribute(this long local, long baseValue, long online)
        {
            if (local == online)
            {
                return local == baseValue ? MergeRes.noChange : MergeRes.localUsed;
            }
            if (local == baseValue)
            {
                return MergeRes.onlineUsed;
            }
            return online == baseValue ? MergeRes.localUsed : MergeRes.conflict;
        }

        /// <summary>
        /// Merge of an object one side may have deleted (null): conflict if one side deleted it and the other changed it.
        /// The caller registers the conflict.
        /// </summary>
        /// <returns>noChange if all three exist</returns>
        public static MergeRes mergeNullObjects(this HoloCommand local, HoloCommand baseValue, HoloCommand online, MergeManager m)
        {
            if (local != null && baseValue != null && online != null)
            {
                return MergeRes.noChange;
            }
            if (local == null && online == null)
            {
                return baseValue == null ? MergeRes.noChange : MergeRes.localUsed;
            }
            if (baseValue == null) // added on one or both sides
            {
                if (local == null)
                {
                    return MergeRes.onlineUsed;
                }
                return online == null || local.Equals(online) ? MergeRes.localUsed : MergeRes.conflict;
            }
            if (local == null) // deleted locally
            {
                return online.Equals(baseValue) ? MergeRes.localUsed : MergeRes.conflict;
            }
            return local.Equals(baseValue) ? MergeRes.onlineUsed : MergeRes.conflict; // deleted online
        }

        public static void merge(this NodeMergeable self, HoloCommand local, HoloCommand baseValue, HoloCommand online, MergeManager m)
        {
            switch (local.mergeNullObjects(baseValue, online, m))
            {
                case MergeRes.localUsed:
                case MergeRes.conflict: // registered by the caller, local stays until the user decides
                    self.command = local;
                    break;
                case MergeRes.onlineUsed:
                    self.command = online;
                    break;
                default:
                    if (baseValue != null)
                    {
                        mergeAttribute(local, baseValue, online, m, "Action", x => self.command = x);
                    }
                    break;
            }
        }

        public static void mergeMarkupData(this NodeMergeable local, NodeMergeable baseNode, NodeMergeable online, MergeManager m)
        {
            mergeAttribute(local.markupData, baseNode.markupData, online.markupData, m, "Markup", x => baseNode.markupData = x);
        }

        public static void mergeLivestream(this SlideMergeable local, SlideMergeable baseSlide, SlideMergeable online, MergeManager m)
        {
            mergeAttribute(isConfigured(local.livestream), isConfigured(baseSlide.livestream), isConfigured(online.livestream), m, "Live stream", x => {
                if (baseSlide.livestream == null)
                {
                    baseSlide.livestream = new LiveStream();
                }
                baseSlide.livestream.isConfigured = x;
            });
        }

        private static bool isConfigured(LiveStream livestream)
        {
            return livestream != null && livestream.isConfigured;
        }

        public static void merge(Settings local, Settings baseValue, Settings online, MergeManager m)
        {
            if (!canMergeInto(baseValue, local, online, "settings"))
            {
                return;
            }
            mergeAttribute(local.showStatistics, baseValue.showStatistics, online.showStatistics, m, "Show statistics", x => baseValue.showStatistics = x);
            mergeAttribute(new[] { local.opcuaServerUrl, "" + local.opcuaEnabled }, new[] { baseValue.opcuaServerUrl, "" + baseValue.opcuaEnabled },
                new[] { online.opcuaServerUrl, "" + online.opcuaEnabled }, m, "OPC UA server",
                new Action<string>[] { x => baseValue.opcuaServerUrl = x, x => baseValue.opcuaEnabled = bool.Parse(x) });
            // written by the app that saved the project last, nothing the user decides on
            mergeAttribute(local.projectFormatVersion, baseValue.projectFormatVersion, online.projectFormatVersion, m, "Project format", x => baseValue.projectFormatVersion = x, true, true);
            mergeAttribute(local.jwAppVersion, baseValue.jwAppVersion, online.jwAppVersion, m, "App version", x => baseValue.jwAppVersion = x, true, true);
            mergeAttribute(local.bundleAppId, baseValue.bundleAppId, online.bundleAppId, m, "App", x => baseValue.bundleAppId = x, true, true);
            mergeAttribute(local.showTimestampWatermark, baseValue.showTimestampWatermark, online.showTimestampWatermark, m, "Timestamp watermark", x => baseValue.showTimestampWatermark = x);
            mergeAttribute(local.unitSystem, baseValue.unitSystem, online.unitSystem, m, "Unit system", x => baseValue.unitSystem = x);
            mergeAttribute(local.waypointColor, baseValue.waypointColor, online.waypointColor, m, "Waypoint color", x => baseValue.waypointColor = x);
            mergeAttribute(local.hideTimetravelDropdown, baseValue.hideTimetravelDropdown, online.hideTimetravelDropdown, m, "Hide TimeTravel dropdown", x => baseValue.hideTimetravelDropdown = x);
        }

        public static void merge(Premium local, Premium baseValue, Premium online, MergeManager m)
        {
            if (!canMergeInto(baseValue, local, online, "premium"))
            {
                return;
            }
            mergeAttribute(local.removeEditButton, baseValue.removeEditButton, online.removeEditButton, m, "Remove edit button", x => baseValue.removeEditButton = x);
            mergeAttribute(local.branding, baseValue.branding, online.branding, m, "Branding", x => baseValue.branding = x);
        }

        public static void merge(MarkerV2 local, MarkerV2 baseValue, MarkerV2 online, MergeManager m)
        {
            if (!canMergeInto(baseValue, local, online, "markerV2"))
            {
                return;
            }
            mergeValue(local, baseValue, online, equal, m, "Sphere image", x => {
                baseValue.name = x.name;
                baseValue.type = x.type;
                baseValue.dimX = x.dimX;
                baseValue.dimY = x.dimY;
                baseValue.thumbnail = x.thumbnail;
                baseValue.onServer = x.onServer;
                baseValue.slices = x.slices;
            }, true, false);
        }

        public static void merge(MarkerV3 local, MarkerV3 baseValue, MarkerV3 online, MergeManager m)
        {
            if (!canMergeInto(baseValue, local, online, "markerV3"))
            {
                return;
            }
            MergeConflict conflict = mergeValue(local, baseValue, online, (a, b) => findFirstDifferentVariable(a, b) == null, m, "360 photo", x => {
                baseValue.name = x.name;
                baseValue.type = x.type;
                baseValue.thumbnail = x.thumbnail;
                baseValue.originImageUrl = x.originImageUrl;
                baseValue.originalImage = x.originalImage;
                baseValue.onServer = x.onServer;
                baseValue.rotation = x.rotation;
                baseValue.cmpsDeltaImage = x.cmpsDeltaImage;
                baseValue.cmpsDeltaSheet = x.cmpsDeltaSheet;
                baseValue.isDeltaImage = x.isDeltaImage;
                baseValue.slices = x.slices;
                baseValue.local360PhotosToUpload = x.local360PhotosToUpload;
                baseValue.exifdata = x.exifdata;
            }, true, false);
            if (conflict != null)
            {
                conflict.localImgUrl = local.thumbnail;
                conflict.onlineImgUrl = online.thumbnail;
            }
            // what only this device knows (downloaded slices, photos still to upload) stays if the photo is the local one
            if (findFirstDifferentVariable(baseValue, local) == null && baseValue != local)
            {
                baseValue.local360PhotosToUpload = local.local360PhotosToUpload;
                for (int i = 0; baseValue.slices != null && i < baseValue.slices.Count; i++)
                {
                    baseValue.slices[i].localSources = local.slices[i].localSources;
                }
            }
        }

        /// <summary>
        /// The labels of both sides are merged as sets: added ones are added and removed ones removed, no conflicts
        /// </summary>
        public static void merge(Labels local, Labels baseValue, Labels online, MergeManager m)
        {
            if (baseValue == null)
            {
                canMergeInto(baseValue, local, online, "labels");
                return;
            }
            baseValue.used = mergeLabelSets(local == null ? null : local.used, baseValue.used, online == null ? null : online.used);
            baseValue.allowedToUse = mergeLabelSets(local == null ? null : local.allowedToUse, baseValue.allowedToUse, online == null ? null : online.allowedToUse);
        }

        private static List<Label> mergeLabelSets(List<Label> local, List<Label> baseLabels, List<Label> online)
        {
            if (local == null && baseLabels == null && online == null)
            {
                return null;
            }
            List<string> baseNames = labelNames(baseLabels);
            List<string> localNames = labelNames(local);
            List<string> onlineNames = labelNames(online);
            var result = new List<Label>();
            foreach (Label label in (local ?? new List<Label>()).Concat(online ?? new List<Label>()).Concat(baseLabels ?? new List<Label>()))
            {
                if (label == null || result.Any(x => x.name == label.name))
                {
                    continue;
                }
                bool inBase = baseNames.Contains(label.name);
                bool removed = inBase && (!localNames.Contains(label.name) || !onlineNames.Contains(label.name));
                if (!removed)
                {
                    result.Add(label);
                }
            }
            return result;
        }

        public static void merge(MeasurementTools local, MeasurementTools baseValue, MeasurementTools online, MergeManager m, string slideName)
        {
            if (!canMergeInto(baseValue, local, online, "measurements of " + slideName))
            {
                return;
            }
            mergeValue(local.walls, baseValue.walls, online.walls, (a, b) => a.SequenceEqualV2(b), m, "Walls measured in " + slideName, x => baseValue.walls = x, true, false);
            mergeValue(local.lines, baseValue.lines, online.lines, (a, b) => a.SequenceEqualV2(b), m, "Lines measured in " + slideName, x => baseValue.lines = x, true, false);
            mergeAttribute(local.cameraHeight, baseValue.cameraHeight, online.cameraHeight, m, "Camera height in " + slideName, x => baseValue.cameraHeight = x);
        }

        /// <summary>
        /// Merges the sheet image, size and location; the waypoints are merged with the scenes they belong to
        /// </summary>
        public static void merge(Floorplan local, Floorplan baseValue, Floorplan online, MergeManager m, SlideMergeable localSlide, SlideMergeable onlineSlide)
        {
            if (!canMergeInto(baseValue, local, online, "sheet of " + nameFromSlide(localSlide ?? onlineSlide)))
            {
                return;
            }
            MergeConflict conflict = mergeValue(new[] { local.url, local.blobKey, local.md5hash }, new[] { baseValue.url, baseValue.blobKey, baseValue.md5hash },
                new[] { online.url, online.blobKey, online.md5hash }, (a, b) => a.SequenceEqualV2(b), m, "Sheet image", x => {
                    // the local image file belongs to the version whose url is taken
                    baseValue.localPathToFloorplanImg = x[0] == local.url ? local.localPathToFloorplanImg
                        : x[0] == baseValue.url ? baseValue.localPathToFloorplanImg : null;
                    baseValue.url = x[0];
                    baseValue.blobKey = x[1];
                    baseValue.md5hash = x[2];
                }, true, false);
            if (conflict != null)
            {
                conflict.localImgUrl = local.localPathToFloorplanImg != null ? local.localPathToFloorplanImg.getFullPath() : local.url;
                conflict.onlineImgUrl = online.url;
            }
            mergeValue(local.size, baseValue.size, online.size, equalSize, m, "Sheet size", x => baseValue.size = x, true, false);
            mergeValue(local.gpsCoords, baseValue.gpsCoords, online.gpsCoords, equalGps, m, "Sheet location", x => baseValue.gpsCoords = x, true, false);
        }

        /// <summary>
        /// Merges the waypoint of a scene on its sheet
        /// </summary>
        public static void merge(FloorplanItem local, FloorplanItem baseValue, FloorplanItem online, MergeManager m, string name, Action<FloorplanItem> setBase)
        {
            mergeValue(local, baseValue, online, equal, m, "Waypoint", setBase, true, false);
        }

        #endregion

        #region helpers

        /// <returns>the conflict if one was registered</returns>
        private static MergeConflict mergeValue<T>(T local, T baseValue, T online, Func<T, T, bool> eq, MergeManager m, string caption,
            Action<T> setBase, bool autoMerge, bool preferOnline)
        {
            bool localChanged = !eq(local, baseValue);
            bool onlineChanged = !eq(online, baseValue);
            if (eq(local, online))
            {
                if (localChanged)
                {
                    setBase(local);
                }
                return null;
            }
            if (autoMerge)
            {
                if (!onlineChanged)
                {
                    setBase(local);
                    return null;
                }
                if (!localChanged || preferOnline)
                {
                    setBase(online);
                    return null;
                }
            }
            MergeConflict conflict = m.registerNewMergeConflict();
            PathObject current = m.getCurrentPathObject();
            conflict.mergeCaption = (current.name.isNullOrEmpty() && current.type.isNullOrEmpty() ? "" : current.type + " " + current.name + ": ") + caption;
            conflict.localInfoText = caption + ": " + toText(local);
            conflict.onlineInfoText = caption + ": " + toText(online);
            conflict.useLocalVersion = () => setBase(local);
            conflict.useOnlineVersion = () => setBase(online);
            setBase(local); // local stays until the user decides
            return conflict;
        }

        private static string toText(object value)
        {
            if (value == null)
            {
                return "deleted";
            }
            if (value is System.Collections.IEnumerable && !(value is string))
            {
                return string.Join(", ", ((System.Collections.IEnumerable)value).Cast<object>().Select(toText));
            }
            string text = value.ToString();
            if (text == value.GetType().ToString()) // no ToString of its own
            {
                return "changed";
            }
            return text == "" ? "(empty)" : text;
        }

        private static bool equal<T>(T a, T b)
        {
            return EqualityComparer<T>.Default.Equals(a, b);
        }

        private static bool canMergeInto(object baseValue, object local, object online, string what)
        {
            if (baseValue != null && local != null && online != null)
            {
                return true;
            }
            if (local != null || online != null)
            {
                Debug.LogWarning("Can't merge " + what + ", it is missing in the base, local or online version");
            }
            return false;
        }

        private static bool equalSize(FloorplanSize a, FloorplanSize b)
        {
            return a == null || b == null ? a == b : a.x == b.x && a.y == b.y;
        }

        private static bool equalGps(FloorplanGPSCoords a, FloorplanGPSCoords b)
        {
            return a == null || b == null ? a == b : a.topLeftLat == b.topLeftLat && a.topLeftLon == b.topLeftLon
                && a.bottomRightLat == b.bottomRightLat && a.bottomRightLon == b.bottomRightLon;
        }

        private static List<string> labelNames(List<Label> labels)
        {
            return labels == null ? new List<string>() : labels.Where(x => x != null).Select(x => x.name).ToList();
        }

        private static bool sameSet(List<string> a, List<string> b)
        {
            return a.Count == b.Count && !a.Except(b).Any() && !b.Except(a).Any();
        }

        #endregion
    }
}
