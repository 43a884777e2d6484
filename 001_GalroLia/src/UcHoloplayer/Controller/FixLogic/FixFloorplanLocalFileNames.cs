using UcHoloplayer.DataModel;
using RenraVo.SimpleUi.Util;

namespace UcHoloplayer.Controller.FixLogic
{
    /// <summary>
    /// Version 3.6.0 had a bug which resulted in floor plan images being stored in the HOLO_PROJECT_DATA folder, a fix for this is included here
    /// </summary>
    public static class FixFloorplanLocalFileNames
    {
        /// <summary>
        /// Version 3.6.0 had a bug which resulted in floor plan images being stored in the HOLO_PROJECT_DATA folder, a fix for this is included here
        /// </summary>
        public static bool fixFloorplanLocalFileNames(this SlideContainer self)
        {

            bool modelWasModified = false;

            self.visit(delegate (object elem)
            {
                try
                {
                    Floorplan floorplan = elem as Floorplan;
                    if (floorplan != null)
                    {
                        if (floorplan.size != null)
                        {
                            //bigger floor plans => BAD FPS!
                            if (floorplan.size.x > 8192 ||
                                floorplan.size.y > 8192)
                            {
                                Log.e("found a large floor plan with size: " + floorplan.size.x + "x" + floorplan.size.y);
                            }
                        }
                        modelWasModified |= fixFloorplanLocalFileName(floorplan);
                    }
                    return true;
                }
                catch (System.Exception e)
                {
                    Log.e(e);
                    return false;
                }
            }, true);

            return modelWasModified;
        }

        private static bool fixFloorplanLocalFileName(Floorplan f)
        {
            //Issue 3.6.0 has a display issue with floor plan names/images
            //Solution: If we find a bad file name -> create a new one
            if (f.localPathToFloorplanImg.isNotNullAndExists() && Floorplan.fpHasCorrectPrefix(f.localPathToFloorplanImg.getFileName()) == false)
            {
                string newLocalFloorplanName = Floorplan.generateNewUniqueName();
                Log.e("f.localPathToFloorplanImg=" + f.localPathToFloorplanImg.getFileName() + " will be renamed to " + newLocalFloorplanName);
                f.localPathToFloorplanImg.renameFile(newLocalFloorplanName, false);
                return true;
            }
            return false;
        }
    }
}
