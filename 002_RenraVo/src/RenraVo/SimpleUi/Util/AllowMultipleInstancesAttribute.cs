/*
 * Marks a component that may exist more than once in a scene, even though it is also used as a
 * singleton template (e.g. the SimpleUiFactory: one per SimpleUiScreen).
 */
using System;

namespace RenraVo.SimpleUi.Util {
    [AttributeUsage(AttributeTargets.Class)]
    public class AllowMultipleInstancesAttribute : Attribute {
    }
}
