/*
 * Repairs a slide container in place. fixMissingFieldsInSlideContainer fills a null premium or
 * settings with the defaults from HoloModelExtensions and reports whether it set either.
 * fixBaseJsons writes base-version JSON files for the container and its project, but only for a
 * synced project and only where those files do not already exist.
 */
using UnityEngine;
using UcHoloplayer.DataModel;
using RenraVo.SimpleUi.Util;

namespace UcHoloplayer.Controller.FixLogic
{
    public static class FixSlideContainerExtensions
    {
        public static bool fixMissingFieldsInSlideContainer(this SlideContainer self)
        {
            bool fixedAtLeastOneThing = false;
            try
            {
                if (self.premium == null) { self.premium = HoloModelExtensions.getDefaultPremium(); fixedAtLeastOneThing = true; }
                if (self.settings == null) { self.settings = HoloModelExtensions.getDefaultSettings(); fixedAtLeastOneThing = true; }
            }
            catch(System.Exception e)
            {
                // An exception is logged, and the result still reflects whatever was set before it
                // was thrown.
                Log.e(e);
            }
            return fixedAtLeastOneThing;
        }

        public static void fixBaseJsons(this SlideContainer self, Project proj)
        {
            if (!proj.isStatusSynced()) { return; }

            if (!proj.getBaseVersionOfSlideContainerJsonFile().isNotNullAndExists())
            {
                // Existing base files are never overwritten; only missing ones are written.
                IO.saveToJsonFile(self, proj.getBaseVersionOfSlideContainerJsonFile());
            }

            if (!proj.getBaseVersionOfProjectJsonFile().isNotNullAndExists())
            {
                IO.saveToJsonFile(proj, proj.getBaseVersionOfProjectJsonFile());
            }
        }
    }
}
