/*
 * A serializable, parameterless UnityEvent, so its listeners can be set in the inspector.
 */
using UnityEngine;
using UnityEngine.Events;
using RenraVo.SimpleUi.Commands;
using RenraVo.SimpleUi.Util;

[System.Serializable]
public class UnityActionV2 : UnityEvent { 

}
