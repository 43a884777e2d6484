using UnityEngine;

namespace UcHoloplayer.UI
{
    /// <summary>
    /// Shows a sheet (floor plan) with its waypoints in the old 3D player. Lives on the "Floorplan" child of
    /// Zenterio.instance; enabling it without a sheet shows the active sheet.
    /// </summary>
    public class ALFloorplanViewer : MonoBehaviour
    {
        private Slide shownFloorplanSlide;

        void OnEnable()
        {
            gameObject.execOnNextFrame(() => {
                if (shownFloorplanSlide == null && Zenterio.instance != null)
                {
                    showFloorplan(Zenterio.instance.getActiveFloorplanSlide());
                }
            });
        }

        public void showFloorplan(Slide floorplanSlide)
        {
            if (floorplanSlide == null || !floorplanSlide.isFloorplanSlide() || Zenterio.instance == null)
            {
                Log.e("showFloorplan: no sheet to show: " + floorplanSlide);
                return;
            }
            shownFloorplanSlide = floorplanSlide;
#pragma warning disable 618
            Zenterio.instance.setActiveFloorplanSlide(floorplanSlide);
            Zenterio.instance.showActiveFloorplan(gameObject, floorplanSlide);
#pragma warning restore 618
        }
    }
}
