/*
 * Builds a test project on start, loads slides from a JSON file beside the placeholder photo, then
 * refreshes their status and validates local files.
 */
using ZentaFen;
using UcHoloplayer.Controller;
using UcHoloplayer.DataModel;
using GalroLia.TestScripts.Util;
using RenraVo.SimpleUi.Util;
using UnityEngine;

namespace Assets.Scripts.GalroLia.TestScripts.UploadTestRunnerScripts
{
	public class ARMOB_1882 : MonoBehaviour
	{
		void Start()
		{
			var f = new FileX(ReplaceHelper.getPlaceholderPhotoFile().parentDir, "/ARMOB-1881/slides.json");
		
			Project p;
			var container = new SlideContainer();

			TourManager.newTestProject(out p, container);
			// Detaches the container that newTestProject attached before the JSON-loaded one is
			// used.
			p.setSlideContainer(null);
			
			var c = TourManager.loadSlideContainerFromJson(p, f);
			c.updateStatus(p);

            c.validateLocalFiles();
		}
	}
}
