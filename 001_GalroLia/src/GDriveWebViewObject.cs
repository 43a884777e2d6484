/*
 * Declares an empty Unity component with no fields or behavior of its own.
 */
#pragma warning disable 0169
#pragma warning disable 0618
using UnityEngine;

public class GDriveWebViewObject : MonoBehaviour
{
}
#pragma warning restore 0618
#pragma warning restore 0169
