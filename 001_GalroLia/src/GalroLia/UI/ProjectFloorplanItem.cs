/*
 * Ties one project to one floorplan slide and opens that slide either in the floorplan editor or
 * in time-travel mode. openFloorplanView first tries to register a slide-node loader when the
 * slide's nodes are not loaded, then removes it again if slideNodesV2 is still null. It opens the
 * editor when the slide has no nodes and time-travel mode otherwise. Time-travel mode is refused
 * for projects whose status is not editable.
 */
using GalroLia.UI;
using RenraVo.SimpleUi;
using ZentaFen.Controller;
using ZentaFen.BusinessLogic;
using ZentaFen;
using UcHoloplayer.DataModel;

namespace GalroLia.UI
{
	public class ProjectFloorplanItem
	{
		private UcHoloplayer.DataModel.Project project;

		private Slide floorplan;

		public ProjectFloorplanItem(UcHoloplayer.DataModel.Project holo, Slide floorplan)
		{
			this.project = holo;
			this.floorplan = floorplan;
		}

		public Slide getFloorplan()
		{
			return this.floorplan;
		}

		public UcHoloplayer.DataModel.Project getProject()
		{
			return this.project;
		}

		public void openInEditMode(SimpleUiScreen mainUi)
		{
			// Opens the floorplan with time travel off and a maximum time-travel span of 0 hours.
			IoC.inject<HoloDetailsScreenController>(this).showFloorplan(mainUi, this.getProject(), TourManager.getSlideContainer(this.getProject()), this.floorplan, false, 0d);
		}

		public void openFloorplanView(SimpleUiScreen ui)
		{
			if (!this.floorplan.hasLoadedSlideNodes())
			{
				try
				{
					// Any exception here is swallowed, so the method still goes on to the checks
					// below.
					this.project.registerSlideNodesLoaderProvider(TourManager.getSlideContainer(this.project));
				}
				catch
				{}
			}

			if (this.floorplan.slideNodesV2 == null)
			{
				this.project.unregisterSlideNodesLoaderProvider();
			}
			if (!this.floorplan.hasSlideNodes())
			{
				this.openInEditMode(ui);
			}
			else
			{
				ProjectFloorplanItem.openInTimeTravelMode(this, ui);
			}
		}

		private static void openInTimeTravelMode(ProjectFloorplanItem self, SimpleUiScreen ui)
		{
			UcHoloplayer.DataModel.Project holo = self.getProject();			
			// A non-editable project is only logged and reported with a toast, and no screen is
			// opened.
			if (!holo.isStatusEditable())
			{
				Log.e("OnTimeTravelButtonClicked for project: " + holo + ", status: " + holo.status);
				RenraVo.SimpleUi.UI.Toast.show(ProjectDetails.NOT_ALLOWED_TO_EDIT, 16, 4f);
			}
			else
			{
				IoC.inject<HoloDetailsScreenController>(holo).enableLogoutSettingsIfNeeded();
				ProjectDetails.showFloorplanInTimetravelMode(ui, holo, TourManager.getSlideContainer(holo), self.getFloorplan());
			}
		}
	}
}
