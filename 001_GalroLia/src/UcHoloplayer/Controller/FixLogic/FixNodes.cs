using RenraVo.SimpleUi.Util;
using UcHoloplayer.DataModel;

namespace UcHoloplayer.Controller.FixLogic
{
    /// <summary>
    /// Fix errors inside slides/markers/3dOverlays
    /// - "Type was falsly saved on server" bug
    /// - "Go to scene fileUrl was null" bug
    /// </summary>
    public static class FixNodes
    {
        /// <summary>
        /// Fix errors inside slides/markers/3dOverlays
        /// - "Type was falsly saved on server" bug
        /// - "Go to scene fileUrl was null" bug
        /// </summary>
        [System.Obsolete("Use slide.fixNodes() since not all slides are loaded at the beginning")]
        public static bool fixNodes(this SlideContainer self)
        {
            bool modelWasModified = false;

            self.visit(delegate (object elem)
            {
                Node node = elem as Node;
                modelWasModified |= fixNode(node);
                return true;
            }, true);

            return modelWasModified;
        }

        /// <summary>
        /// Fix errors inside slides/markers/3dOverlays
        /// - "Type was falsly saved on server" bug
        /// - "Go to scene fileUrl was null" bug
        /// </summary>
        public static bool fixNodes(this Slide self)
        {
            bool modelWasModified = false;

            self.visit(delegate (object elem)
            {
                Node node = elem as Node;
                modelWasModified |= fixNode(node);
                return true;
            }, true);

            return modelWasModified;
        }

        private static bool fixNode(Node node)
        {
            bool modelWasModified = false;

            //Before 3.5.1 there was a bug, for the Go-To-Scene Node the type got falsly stored as "2dModel" instad of the correct type "URL"
            if (node != null)
            {
                if (node.type == "2dModel")
                {
                    //FIX for Go to project node
                    if (node.displayName == "Go to Scene" && node.fileUrl.isNullOrEmpty())
                    {
                        Log.e("Fixing missing Node.fileUrl for GoTo scene node");
                        node.fileUrl = Constants.gotoSceneFileUrlFix;
                        modelWasModified = true;
                    }
                }
            }

            //Before 3.5.1 markup nodes got saved with texSide = -1 which is not supported
            if (node.isMarkupObj())
            {
                if (node.texSide == -1)
                {
                    Log.e("node.texSide=-1 was switched to 2 (render both sides)");
                    node.texSide = 2;
                    modelWasModified = true;
                }
            }

            return modelWasModified;
        }

    }
}
