/*
 * A serializable tree node for scene content: each node has a type string, transform values,
 * optional children, a HoloCommand and MarkupData, plus a runtime-only link to its GameObject.
 * Identity comes from modelGUID, displayName and type, and getID picks modelGUID or groupId by
 * type. Group visibility is stored in showOnDefault and, when a GameObject is linked, pushed onto
 * it and broadcast over EventBus.
 */
using System;
using System.Collections.Generic;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public class Node : IEquatable<Node>
{

    public const string TYPE_2D_IMAGE = "2dModel";
    public const string TYPE_3D_MODEL = "3dModel";
    public const string TYPE_MODEL_GROUP = "ModelGroup";
    public const string TYPE_DEFAULT_TOOL = "ToolDefault";
    public const string SOURCE_DROPPED_2D_TOOL = "dropped_2d_tool";
    public const string nodeGotoSceneDisplayName = "Go to Scene";
    public const string nodeShowImageDisplayName = "Show Image";

    public FileX localSrc;

    public List<Node> nodes;
    /// <summary>
    /// Not serialized, so it is null after loading until relinked, and until then visibility
    /// changes never reach the scene.
    /// </summary>
    [NonSerialized] public GameObject linkedGameObjectRef;

    public string groupId;
    public HoloCommand command;
    public string color;
    public string type;
    public string modelSource;
    public string fileName;
    public string fileUrl;
    public bool storedOnServer;
    public string associatedBlobKey;
    public string modelGUID;
    public string objFileName;
    public string ressource;
    public string mtlFileName;
    public string displayName;
    public string md5hash;

    public AnimationKeyFrames animationKeyFrames;
    /// <summary>
    /// Starts as a zero Float4, so nodes built by the constructor never have a null transform part.
    /// </summary>
    public Float4 position = new Float4();
    public Float4 scale = new Float4();
    public Float4 rotation = new Float4();

    public string createdBy;
    public long createdAt;
    public long modifiedAt;
    public MarkupData markupData;
    [System.Obsolete("Don't use this field directly, only via get and set GroupVisibility!")]
    public bool showOnDefault = true;
    public int texSide = -1;

    public Node()
    {
    }

    /// <summary>
    /// Children, transform, command and markup play no part in equality.
    /// </summary>
    public bool Equals(Node other)
    {
        //We assume that the modelGUID and displayName and type is a unique identifier. But not the title! Because that can be changed independenty.
        return other != null
               && this.modelGUID == other.modelGUID
               && this.displayName == other.displayName
               && this.type == other.type;
    }

    public String getID()
    {
        // type must not be null here, as Equals is called on it; tool, 2D and 3D nodes use
        // modelGUID and group nodes use groupId.
        if (this.type.Equals(Node.TYPE_DEFAULT_TOOL)
            || this.type.Equals(Node.TYPE_2D_IMAGE)
            || this.type.Equals(Node.TYPE_3D_MODEL))
        {
            return this.modelGUID;
        }
        else if (this.type.Equals(Node.TYPE_MODEL_GROUP))
        {
            return this.groupId;
        }
        else if (this.type.Equals(Node.SOURCE_DROPPED_2D_TOOL))
        {
            throw new NotImplementedException();
        }

        //this should actually never happen
        return "-1";
    }

    public override string ToString()
    {
        return this.displayName + " (" + this.type + ")";
    }

    public Color getColor()
    {
        return ColorUtil.HexToColor(color);
    }

    public bool is2dImage()
    {
        return TYPE_2D_IMAGE.Equals(type);
    }

    public bool is3dObject()
    {
        return TYPE_3D_MODEL.Equals(type);
    }
    public bool isDefaultTool()
    {
        return TYPE_DEFAULT_TOOL.Equals(type);
    }

    public bool isIntegratedModel()
    {
        // True for any type other than the 3D and 2D ones, including groups, default tools and a
        // null type.
        return !(is3dObject() || is2dImage() );
    }

    public bool isModelGroupNode()
    {
        bool isModelGroupByType = TYPE_MODEL_GROUP.Equals(this.type);
        if (isModelGroupByType)
        {
            return true;
        }else
        {
            // A node with children but another type is logged and retyped as a group, so this
            // check changes state.
            if (!nodes.isNullOrEmpty())
            {
                Debug.LogError("Node " + this + " was a group node but didn't have set type to ModelGroup but instead type='" + type + "'");
                type = TYPE_MODEL_GROUP;
                return true;
            }
            return false;
        }
    }
    internal void setGroupVisibility(bool groupVisible)
    {
        this.showOnDefault = groupVisible;
        // Without a linked GameObject only the flag changes and no showLayer event is sent.
        if (linkedGameObjectRef != null)
        {
            linkedGameObjectRef.aEx_SetActive(this.showOnDefault);
            EventBus.Broadcast("showLayer", this.displayName,groupVisible);
        }
    }
    internal bool getGroupVisibility()
    {
        if(linkedGameObjectRef != null)
            linkedGameObjectRef.aEx_SetActive(this.showOnDefault);
        return this.showOnDefault;
    }


    public static string generateNewNodeId()
    {
        // Example result: a 36-character lowercase GUID with hyphens, new on each call.
        return Guid.NewGuid().ToString();
    }
}
