using System;
using System.Linq;
using System.Collections.Generic;
using Newtonsoft.Json;
using RenraVo.SimpleUi.Util;

namespace UcHoloplayer.DataModel
{
    public static class SlideNodesLoaderExtensions
    {
        /// <summary>
        /// Registers provider which will provide an instance of SlideNodesLoader, we need one created per slide container
        /// </summary>
        /// <param name="holo">We store a unique object that we register as an key for the provider, this will be stored in holo.slideNodesLoaderProvider</param>
        /// <param name="slideContainer">The slide container that we should register the provider for</param>
        public static void registerSlideNodesLoaderProvider(this Project holo, SlideContainer slideContainer)
        {
            if (holo.slideNodesLoaderProvider != null)
            {
				throw Log.e("slideNodesLoaderProvider was already set");
            }

            holo.slideNodesLoaderProvider = new object();//we create a new unique key for the provider

            SlideNodesLoader sLD = new SlideNodesLoader(holo.getProjectFolder());
            IoC.registerProvider<SlideNodesLoader>(holo.slideNodesLoaderProvider, (requester, createIfNull, provideSlideNodesLoader) =>
            {
                Slide slide = requester as Slide;

                if (slide == null)
                {
                    Log.e("A requester asked for the slideNodesLoader that was not a slide. requester=" + requester);
                    return;
                }

                if (!holo.isSlideContainerLoaded())
                {
                    Log.e("A requester asked for the slideNodesLoader while the slide container was unloaded. Holo: " + holo);
                    return;
                }

                if (slide.parent == null)
                {
                    return;
                }
                else if (slide.parent == slideContainer)//parent of the requester must be the same as the slidecontainer of the holo which this provider was registered
                {
                    provideSlideNodesLoader(sLD);//provide it
                }
            });
        }
        /// <summary>
        /// Removes any slide node loader provided by this holo
        /// </summary>
        /// <param name="holo"></param>
        public static void unregisterSlideNodesLoaderProvider(this Project holo)
        {
            try
            {
                IoC.unregisterProvider<SlideNodesLoader>(holo.slideNodesLoaderProvider); 
            } catch (Exception e)
            {
                Log.e(e);
            }
            holo.slideNodesLoaderProvider = null;
        }

		public static FileX getExtractedSlideNodesFile (this Slide self, FileX projectFolder) {
			return projectFolder
				.getChild ("" + self.sId)
				.getChild ("slideNodesOf" + self.sId + ".json");
		}

		public static void clearSlideNodesSummary (this Slide self) {
			if (self.slideNodesSummary.isNullOrEmpty ()) {
				return;
			}
			foreach (var slideSummary in self.slideNodesSummary) {
				clearSlideSummary (slideSummary);
			}
			self.slideNodesSummary.Clear ();
			self.slideNodesSummary = null;
		}

        public static int slideNodesCount(this Slide self)
        {
            if (self.hasSlideNodes())
            {
                if (self.hasLoadedSlideNodes())
                {
                    return self.slideNodesV2.Count;
                }
                else if (self.floorplanDetails != null && self.floorplanDetails.hotspotsV2 != null)
                {
                    return self.floorplanDetails.hotspotsV2.Count;
                }
                else
                {
					Log.e("Will return flattened summary list count, will not be correct nr of direct child count of floorplan!");
                    return self.slideNodesSummary.Count;
                }
                
            }
            return 0;
        }

		static void clearSlideSummary (SlideSummary self) {
			self.sId = -1;
			self.slideName = null;
			self.timeStamp = -1;
			self.usedLabels = null;
		}

		public static SlideNodesSummary FillWith (this SlideNodesSummary self, List<Slide> slideNodes) {
			foreach (var slide in slideNodes) {
				self.Add (new SlideSummary ().FillWith (slide));//fill
				addSlideNodesSummaryOfChildren (self, slide);
			}
			return self;
		}

		static void addSlideNodesSummaryOfChildren (SlideNodesSummary self, Slide s) {
			if (s.slideNodesV2.isNullOrEmpty ()) {
				return;
			}
			foreach (var slide in s.slideNodesV2) {
				self.Add (new SlideSummary ().FillWith (slide));//fill
				addSlideNodesSummaryOfChildren (self, slide);
			}
		}

		public static SlideSummary FillWith (this SlideSummary self, Slide s) {
			self.sId = s.sId;
			self.timeStamp = s.timeStamp;
			if (s.isTimetravelParent () ||// a parent to a collection of timetravel slides
				s.hasLocationMarkerLabel ()//a node which marks the location of its subslides, but here we leave out "s.isTimetravelParent ()" since that could create a loop of deep nesting
				) {
				self.slideName = s.slideName;
				if (s.slideNodesV2 != null) {// label spots has no subslides
					self.slideNodeSIds = s.slideNodesV2.Map (x => x.sId).ToArray ();
				}
			}
			if (s.labels != null && !s.labels.used.isNullOrEmpty ()) {
				self.usedLabels = toArray (s.labels.used);
			}
			return self;
		}
		static string[] toArray (List<Label> used) {
			return used.Map (x => x.name).ToArray ();
		}
	}
}
