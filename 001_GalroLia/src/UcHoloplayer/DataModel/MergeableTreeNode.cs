using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace UcHoloplayer.DataModel
{
    public class MergeableTreeNode<X, T, R> where R : IMergeableTreeRoot<X, R, T> where T : IMergeableTreeChild<X, T, R>
    {
        public T baseVersion = default(T);
        public T localVersion = default(T);
        public T onlineVersion = default(T);

        private NodeLabel label;
        private static Action<T> bfx;
        private static Action<T> bfy;

        private Dictionary<X, int> indexMap = new Dictionary<X, int>();

        public MergeableTreeNode()
        {
        }

        public T getNode(Version version)
        {
            switch (version)
            {
                case Version.Local:
                    return localVersion;
                case Version.Base:
                    return baseVersion;
                case Version.Online:
                    return onlineVersion;
                default:
                    return default(T);
            }
        }

        public void setBase(T baseElement)
        {
            //Set the base of this node as the models version for this element 
            //Models version is the latest known server version of this element
            this.baseVersion = baseElement;
        }

        public void setOnline(T onlineElement)
        {
            //Set the online version of the node
            this.onlineVersion = onlineElement;
            if (onlineElement != null)
            {
                //If online element is not null
                if (this.baseVersion == null)
                {
                    //And base version is null: This elemnt is new on server and should be treated as such
                    this.baseVersion = default(T);
                    this.label = NodeLabel.New;
                    onlineElement.setLabel(NodeLabel.New);
                }
                else
                {
                    //If the base is not null: Make a differece string for online version and baseversion
                    //And save it to the diffstring of the online element
                    this.onlineVersion.setDiffString(this.baseVersion.diff(this.onlineVersion));
                }
            }
        }

        public void setLocal(T localElement)
        {
            //Set the localelement of this node as the corresponding version inside the container
            this.localVersion = localElement;
            if (localElement != null)
            {
                if (this.baseVersion == null)
                {
                    //If base is null: The local version of this node does not exist on the server and should be added
                    this.baseVersion = default(T);
                    //If the node has been label as new before and does not exist on server: Flag as error
                    if (this.label == NodeLabel.New)
                    {
                        this.label = NodeLabel.Error;
                        localElement.setLabel(NodeLabel.Error);
                    }
                    else
                    {
                        this.label = NodeLabel.New;
                        localElement.setLabel(NodeLabel.New);
                    }
                }
                else
                {
                    //If base is not null: Make a Differencestring for localVersion and base version
                    this.localVersion.setDiffString(this.baseVersion.diff(this.localVersion));
                }
            }
        }
        public NodeLabel checkNodeState()
        {
            if (this.label == NodeLabel.New)
            {
                return NodeLabel.New;
            }
            return NodeLabel.None;
        }

        public void moveBaseTo(T newNode)
        {
            if (newNode != null)
            {
                MergeExtensions.removeElementAndWaypoint<X, T, R>(this.baseVersion);
                newNode.addChild(this.baseVersion, this.baseVersion.getChildrenIndexMap());
            }
            else
            {
                R root = this.baseVersion.getRoot();
                MergeExtensions.removeElementAndWaypoint<X, T, R>(this.baseVersion);
                root.addNode(this.baseVersion, root.getNodeIndexMap());
            }
        }

        public bool handleMoveConflict(MergeManager m, Dictionary<X, MergeableTreeNode<X, T, R>> nodeDict)
        {
            if (this.baseVersion != null && this.localVersion != null && this.onlineVersion != null)
            {
                if (!this.movedToSameParent() || !MergeExtensions.sameParent(this.baseVersion, this.localVersion))
                {
                    if (this.onlineVersion.hasMoved(this.baseVersion))
                    {
                        if (this.localVersion.hasMoved(this.baseVersion))
                        {
                            MergeExtensions.removeElementAndWaypoint<X, T, R>(this.baseVersion);
                            MergeConflict mergeConflict = m.registerNewMergeConflict();
                            this.setConflictCaption(mergeConflict, this.localVersion);
                            this.setConflictLocalMove(mergeConflict, nodeDict);
                            this.setConflictOnlineMove(mergeConflict, nodeDict);
                            return false;
                        }
                        else
                        {
                            this.moveBaseTo(MergeExtensions.readBaseVersionOfNodeParentFromDict(this.onlineVersion, nodeDict));
                            if (this.baseVersion is SlideMergeable && this.onlineVersion is SlideMergeable)
                            {
                                (this.baseVersion as SlideMergeable).setWaypoint((this.onlineVersion as SlideMergeable).getWaypoint());
                            }
                        }
                    }
                    else if (this.localVersion.hasMoved(this.baseVersion))
                    {
                        this.moveBaseTo(MergeExtensions.readBaseVersionOfNodeParentFromDict(this.localVersion, nodeDict));
                        if (this.baseVersion is SlideMergeable && this.localVersion is SlideMergeable)
                        {
                            (this.baseVersion as SlideMergeable).setWaypoint((this.localVersion as SlideMergeable).getWaypoint());
                        }
                    }
                }
            }
            return false;
        }

        public void setConflictCaption(MergeConflict conflict, T obj)
        {
            conflict.mergeCaption = obj.getType() + " " + obj.getName() + ": ";
        }

        public void setConflictLocalMove(MergeConflict conflict, Dictionary<X, MergeableTreeNode<X, T, R>> nodeDict)
        {
            if (this.localVersion.hasParent())
            {
                T node = this.localVersion.getParent();
                T newBaseParent = nodeDict[this.localVersion.getParent().getElementID()].baseVersion;
                if (MergeExtensions.sameParent(this.localVersion, this.baseVersion))
                {
                    conflict.mergeCaption = conflict.mergeCaption + "Moved on " + node.getType() + " / ";
                    conflict.localInfoText = "Moved on " + node.getName();
                }
                else
                {
                    conflict.mergeCaption = conflict.mergeCaption + "Moved to " + node.getType() + " / ";
                    conflict.localInfoText = "Moved to " + node.getName();
                }
                conflict.useLocalVersion += delegate ()
                {
                    newBaseParent.addChild(this.localVersion, newBaseParent.getChildrenIndexMap());
                };
            }
            else
            {
                conflict.mergeCaption = conflict.mergeCaption + "Removed from " + this.baseVersion.getParent().getType() + " / ";
                conflict.localInfoText = "Removed from " + this.baseVersion.getParent().getName();
                conflict.useLocalVersion += delegate ()
                {
                    R root = this.baseVersion.getRoot();
                    root.addNode(this.localVersion, this.baseVersion.getRoot().getNodeIndexMap());
                };
            }
        }

        public void setConflictLocalDelete(MergeConflict conflict, Dictionary<X, MergeableTreeNode<X, T, R>> nodeDict)
        {
            conflict.mergeCaption = conflict.mergeCaption + this.baseVersion.getType() + " deleted";
            conflict.localInfoText = this.baseVersion.getType() + " " + this.baseVersion.getName() + " deleted";
            List<T> list = this.baseVersion.getChildren().Copy<T>();
            List<T> newLocalChildren = new List<T>();
            List<X> onlineChildIds = MergeExtensions.sIdArrayFromTreeChildArray<X, T, R>(this.onlineVersion.getChildren());
            List<X> movedOnlineChildren = new List<X>();
            list.ForEach(delegate (T x)
            {
                if (nodeDict[x.getElementID()].localVersion != null)
                {
                    newLocalChildren.Add(x);
                }
                if (!onlineChildIds.Contains(x.getElementID()) && nodeDict[x.getElementID()].onlineVersion != null)
                {
                    movedOnlineChildren.Add(x.getElementID());
                }
            });
            List<T> list2 = list.Copy<T>();
            list2.ForEach(delegate (T x)
            {
                x.removeElement();
            });
            R root = this.baseVersion.getRoot();
            conflict.useLocalVersion += delegate ()
            {
                newLocalChildren.ForEach(delegate (T x)
                {
                    root.addNode(x, root.getNodeIndexMap());
                });
            };
            conflict.useOnlineVersion += delegate ()
            {
                movedOnlineChildren.ForEach(delegate (X x)
                {
                    T onlineVersion = nodeDict[x].onlineVersion;
                    if (onlineVersion.hasParent() && nodeDict[onlineVersion.getParent().getElementID()].baseVersion != null)
                    {
                        T nodeLocalParent = nodeDict[onlineVersion.getParent().getElementID()].baseVersion;
                        nodeLocalParent.addChild(onlineVersion, nodeLocalParent.getChildrenIndexMap());
                    }
                    else
                    {
                        R fallbackRoot = this.baseVersion.getRoot();
                        fallbackRoot.addNode(onlineVersion, this.baseVersion.getRoot().getNodeIndexMap());
                    }
                });
            };
        }

        public void setConflictLocalChange(MergeConflict conflict)
        {
            conflict.mergeCaption = conflict.mergeCaption + this.localVersion.getDiffString().value + " / ";
            conflict.localInfoText = this.localVersion.getDiffString().description;
            if (this.baseVersion.hasParent())
            {
                T baseParent = this.baseVersion.getParent();
                conflict.useLocalVersion += delegate ()
                {
                    baseParent.addChild(this.localVersion, baseParent.getChildrenIndexMap());
                };
            }
            else
            {
                R baseRoot = this.baseVersion.getRoot();
                conflict.useLocalVersion += delegate ()
                {
                    baseRoot.addNode(this.localVersion, baseRoot.getNodeIndexMap());
                };
            }
        }

        public void setConflictOnlineMove(MergeConflict conflict, Dictionary<X, MergeableTreeNode<X, T, R>> nodeDict)
        {
            if (this.onlineVersion.hasParent())
            {
                T node = this.onlineVersion.getParent();
                T newBaseParent = nodeDict[this.onlineVersion.getParent().getElementID()].baseVersion;
                if (MergeExtensions.sameParent(this.baseVersion, this.onlineVersion))
                {
                    conflict.mergeCaption = conflict.mergeCaption + "Moved on " + node.getType();
                    conflict.onlineInfoText = "Moved on " + node.getName();
                }
                else
                {
                    conflict.mergeCaption = conflict.mergeCaption + "Moved to " + node.getType();
                    conflict.onlineInfoText = "Moved to " + node.getName();
                }
                conflict.useOnlineVersion += delegate ()
                {
                    newBaseParent.addChild(this.onlineVersion, newBaseParent.getChildrenIndexMap());
                };
            }
            else
            {
                conflict.mergeCaption = conflict.mergeCaption + "Removed from " + this.baseVersion.getParent().getType();
                conflict.onlineInfoText = "Removed from " + this.baseVersion.getParent().getName();
                conflict.useOnlineVersion += delegate ()
                {
                    R root = this.baseVersion.getRoot();
                    root.addNode(this.onlineVersion, this.baseVersion.getRoot().getNodeIndexMap());
                };
            }
        }
        public void setConflictOnlineDelete(MergeConflict conflict, Dictionary<X, MergeableTreeNode<X, T, R>> nodeDict)
        {
            conflict.mergeCaption = conflict.mergeCaption + this.baseVersion.getType() + " deleted";
            conflict.onlineInfoText = this.baseVersion.getType() + " " + this.baseVersion.getName() + " deleted";
            List<T> list = this.baseVersion.getChildren().Copy<T>();
            List<T> newOnlineChildren = new List<T>();
            List<X> localChildIds = MergeExtensions.sIdArrayFromTreeChildArray<X, T, R>(this.localVersion.getChildren());
            List<X> movedLocalChildren = new List<X>();
            list.ForEach(delegate (T x)
            {
                if (nodeDict[x.getElementID()].onlineVersion != null)
                {
                    newOnlineChildren.Add(x);
                }
                if (!localChildIds.Contains(x.getElementID()) && nodeDict[x.getElementID()].localVersion != null)
                {
                    movedLocalChildren.Add(x.getElementID());
                }
            });
            List<T> list2 = list.Copy<T>();
            list2.ForEach(delegate (T x)
            {
                x.removeElement();
            });
            R root = this.baseVersion.getRoot();
            conflict.useOnlineVersion += delegate ()
            {
                newOnlineChildren.ForEach(delegate (T x)
                {
                    root.addNode(x, root.getNodeIndexMap());
                });
            };
            conflict.useLocalVersion += delegate ()
            {
                movedLocalChildren.ForEach(delegate (X x)
                {
                    T localVersion = nodeDict[x].localVersion;
                    if (localVersion.hasParent() && nodeDict[localVersion.getParent().getElementID()].baseVersion != null)
                    {
                        T nodeLocalParent = nodeDict[localVersion.getParent().getElementID()].baseVersion;
                        nodeLocalParent.addChild(localVersion, nodeLocalParent.getChildrenIndexMap());
                    }
                    else
                    {
                        R fallbackRoot = this.baseVersion.getRoot();
                        fallbackRoot.addNode(localVersion, this.baseVersion.getRoot().getNodeIndexMap());
                    }
                });
            };
        }
        public void setConflictOnlineChange(MergeConflict conflict)
        {
            conflict.mergeCaption = conflict.mergeCaption + this.onlineVersion.getDiffString().value + " / ";
            conflict.onlineInfoText = this.onlineVersion.getDiffString().description;
            if (this.baseVersion.hasParent())
            {
                T baseParent = this.baseVersion.getParent();
                conflict.useOnlineVersion += delegate ()
                {
                    baseParent.addChild(this.onlineVersion, baseParent.getChildrenIndexMap());
                };
            }
            else
            {
                R baseRoot = this.baseVersion.getRoot();
                conflict.useOnlineVersion += delegate ()
                {
                    baseRoot.addNode(this.onlineVersion, baseRoot.getNodeIndexMap());
                };
            }
        }

        public bool hasDeleteConflict()
        {
            //If baseVersion is null: There is no coflict to speak of:
            //Either we add an element or we delete it in both versions.
            //If baseversion is not null:
            //Check the individual versions for changes and movement
            if (this.baseVersion != null)
            {
                //If local and online version exist: we have a base and we know changes are done locally and online
                if (this.localVersion != null && this.onlineVersion != null)
                {
                    //If both versions are the same:
                    //Check to see if there was a delete conflict
                    //There are now 4 states
                    if (this.localVersion.Equals(this.onlineVersion))
                    {
                        //1. Neither version has changed and there is no conflict to speak of
                        return false;
                    }
                    else if (this.localVersion.hasChanged() && this.onlineVersion.hasChanged())
                    {
                        //2. Both versions have been changed and there is no conflict to speak of
                        //This is handled inside the element merge function during processChanges
                        return false;
                    }
                    else if (this.localVersion.hasMoved(this.baseVersion) && this.onlineVersion.hasMoved(this.baseVersion))
                    {
                        //3. Both versions have been moved and there is no conflict to speak of
                        //This is handled inside the process Changes function
                        return false;
                    }
                }
                //4. One or both versions have been changed and this is not equal to  the other:
                // ---> There is a delete conflict
                if (this.localVersion != null)
                {
                    if (this.onlineVersion == null)
                    {
                        return this.localVersion.hasMoved(this.baseVersion) || this.localVersion.hasChanged();
                    }
                }
                //If the online version is null but the local is not:
                //There is a delete conflict if the local version has changed the base version or moved it
                else if (this.onlineVersion != null)
                {
                    //If the online version exists but the local does not:
                    return this.onlineVersion.hasMoved(this.baseVersion) || this.onlineVersion.hasChanged();
                }
            }
            return false;
        }

        public void handleInternalConflicts(MergeManager m)
        {
            if (this.baseVersion != null && this.onlineVersion != null && this.localVersion != null)
            {
                baseVersion.mergeAttributes(localVersion, onlineVersion, m);
            }
        }

        public void processChanges(MergeManager m, Dictionary<X, MergeableTreeNode<X, T, R>> nodeDict)
        {
            List<X> localChildOrder = this.localVersion != null ? localVersion.getOriginalChildOrder() : new List<X>();
            List<X> baseChildOrder = this.baseVersion != null ? baseVersion.getOriginalChildOrder() : new List<X>();
            List<X> onlineChildOrder = this.onlineVersion != null ? onlineVersion.getOriginalChildOrder() : new List<X>();
            Dictionary<X, int> newIndexMap = MergeExtensions.createIndexMap<X, T, R>(localChildOrder, baseChildOrder, onlineChildOrder);
            if (this.baseVersion != null)
            {
                baseVersion.setChildrenIndexMap(newIndexMap);
                baseVersion.setChildren(MergeExtensions.sortByIndexMap<X, T, R>(baseVersion.getChildren(), newIndexMap));
            }
            //Confirm if any changes were made by checking test equality
            //Indicate local change and online change
            if (this.baseVersion != null)
            {
                //If a base version exists
                if (this.onlineVersion != null)
                {
                    //And if there is an online version to this node (not a local delete)
                    if (this.localVersion != null)
                    {
                        //If this element is supposed to be saved (it has a baseversion and an onlineversion)
                        if (this.label != NodeLabel.Error)
                        {
                            this.baseVersion.mergeAttributes(localVersion, onlineVersion, m);
                            //Only in this case: There has been a change online and locally but these changes did not result in a conflict
                            //If there is a conflict: We handle this inside the conflicting object
                            if (!this.baseVersion.hasParent() || !this.baseVersion.getParent().hasConflict())
                            {
                                handleMoveConflict(m, nodeDict);
                            }
                        }
                    }
                    else if (this.label != NodeLabel.New)
                    {
                        //This node should be deleted
                        //If this node does not have a parent OR if this node does not have a parent with a conflict: Handle any deleted confnlict
                        if (!this.baseVersion.hasParent() || !this.baseVersion.getParent().hasConflict())
                        {
                            //If the online version has been moved or changed: Delete conflict
                            //If the online version has not been moved or changed: Delete this node as it is supposed to be deleted
                            if (this.onlineVersion.hasMoved(this.baseVersion))
                            {
                                //Register delete conflict
                                MergeExtensions.removeElementAndWaypoint<X, T, R>(this.baseVersion);
                                MergeConflict mergeConflict = m.registerNewMergeConflict();
                                this.baseVersion.addConflict(mergeConflict);
                                this.setConflictCaption(mergeConflict, this.baseVersion);
                                this.setConflictLocalDelete(mergeConflict, nodeDict);
                                T baseParent = MergeExtensions.readBaseVersionOfNodeParentFromDict<X, T, R>(this.onlineVersion, nodeDict);
                                this.setConflictOnlineMove(mergeConflict, nodeDict);
                                return;
                            }
                            else if (this.onlineVersion.hasChanged())
                            {
                                //Register delete conflict
                                MergeExtensions.removeElementAndWaypoint<X, T, R>(this.baseVersion);
                                MergeConflict mergeConflict = m.registerNewMergeConflict();
                                this.baseVersion.addConflict(mergeConflict);
                                this.setConflictCaption(mergeConflict, this.baseVersion);
                                this.setConflictLocalDelete(mergeConflict, nodeDict);
                                this.setConflictOnlineChange(mergeConflict);
                                return;
                                }
                            else
                            {
                                MergeExtensions.removeElementAndWaypoint<X, T, R>(this.baseVersion);
                                return;
                            }
                        }
                    }
                }
                else if (this.localVersion != null)
                {
                    //If this element is a local deleted element
                    if (this.label != NodeLabel.New)
                    {
                        //If this node does not have a parent OR if this node does not have a parent with a conflict: Handle any deleted confnlict
                        if (!this.baseVersion.hasParent() || !this.baseVersion.getParent().hasConflict())
                        {
                            //If the local version has been moved or changed: Delete conflict
                            //If the local version has not been moved or changed: Delete this node as it is supposed to be deleted
                            if (this.localVersion.hasMoved(this.baseVersion))
                            {
                                //Create delete conflict
                                MergeExtensions.removeElementAndWaypoint<X, T, R>(this.baseVersion);
                                MergeConflict mergeConflict = m.registerNewMergeConflict();
                                this.baseVersion.addConflict(mergeConflict);
                                this.setConflictCaption(mergeConflict, this.baseVersion);
                                T localBaseParent = MergeExtensions.readBaseVersionOfNodeParentFromDict<X, T, R>(this.localVersion, nodeDict);
                                this.setConflictLocalMove(mergeConflict, nodeDict);
                                this.setConflictOnlineDelete(mergeConflict, nodeDict);
                                return;
                            }
                            else if (this.localVersion.hasChanged())
                            {
                                //Register delete conflict
                                MergeExtensions.removeElementAndWaypoint<X, T, R>(this.baseVersion);
                                MergeConflict mergeConflict = m.registerNewMergeConflict();
                                this.baseVersion.addConflict(mergeConflict);
                                this.setConflictCaption(mergeConflict, this.baseVersion);
                                this.setConflictLocalChange(mergeConflict);
                                this.setConflictOnlineDelete(mergeConflict, nodeDict);
                                return;
                            }
                            else
                            {
                                MergeExtensions.removeElementAndWaypoint<X, T, R>(this.baseVersion);
                                return;
                            }
                        }
                    }
                }
                else
                {
                    MergeExtensions.removeElementAndWaypoint<X, T, R>(this.baseVersion);
                }
            }
        }
        public bool movedToSameParent()
        {
            //If this node has been moved to the same parent on local and online version:
            if (this.localVersion.hasParent())
            {
                return this.onlineVersion.hasParent() && this.localVersion.getParent().getElementID().Equals(this.onlineVersion.getParent().getElementID());
            }
            return !this.onlineVersion.hasParent();
        }

    }
}
