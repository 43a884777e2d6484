using Newtonsoft.Json;
using System;
using UnityEngine;

namespace UcHoloplayer.DataModel
{
    /// <summary>
    /// used for node labeling used in to labeling in diff trees
    /// </summary>
    public enum NodeLabel
    {
        /// <summary>
        /// element has not been changed
        /// </summary>
        None,
        /// <summary>
        /// element has been changed
        /// </summary>
        Changed,
        /// <summary>
        /// element has been deleted
        /// </summary>
        Deleted,
        /// <summary>
        /// element has been moved to a different location
        /// </summary>
        Moved,
        /// <summary>
        /// there exists a conflict between nodes
        /// </summary>
        Conflict,
        /// <summary>
        /// a new element has been created during the merge process, used in the online version
        /// </summary>
        New,
        /// <summary>
        /// something unexpected happened, such as wrong type matching during merge process
        /// </summary>
        Error
    }

    /// <summary>
    /// used to determine whether the algorithm seeks to mark the input
    /// in relation to the local (feature label) version or online (global) label
    /// also used for accessing different merge attributes (are they stored in local, base, online or merge)
    /// </summary>
    public enum Version
    {
        /// <summary>
        /// looking at the local version of the element
        /// </summary>
        Local,
        /// <summary>
        /// looking at the base version of the element
        /// </summary>
        Base,
        /// <summary>
        /// looking at the online version of the element
        /// </summary>
        Online
    }
    /// <summary>
    /// methods available to use when merging
    /// </summary>
    public enum MergeRes
    {
        noChange = 0, localUsed = 1, onlineUsed = 2, conflict = 3, error = 4,
    }
}
