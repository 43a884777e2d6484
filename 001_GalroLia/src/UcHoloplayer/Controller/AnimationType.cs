/*
 * Internal enum naming three kinds of transform animation: move, rotate and scale.
 */
using UcHoloplayer.Controller;
using UcHoloplayer.DataModel;
using UnityEngine;

namespace UcHoloplayer.Controller
{
    internal enum AnimationType
    {
        Move, Rotate, Scale
    }
}
