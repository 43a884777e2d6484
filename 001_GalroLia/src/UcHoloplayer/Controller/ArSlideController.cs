/*
 * Declares an empty internal class with no fields or methods.
 */
using UnityEngine;
using UcHoloplayer.DataModel;

namespace UcHoloplayer.Controller
{
    class ArSlideController
    {
    }
}
