/*
 * Test scene setup. It builds two identical marker layers on the singleton map and places spheres
 * at the world positions of the map's top-left and bottom-right coordinates, as a visual check of
 * GPS-to-world conversion. Each mouse click shows a toast with the coordinate under the cursor.
 * createUi adds two eye icons that toggle the layers.
 */
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.Events;
using SimpleUi.UI;
using SimpleUi;

namespace UcMaps
{
    public class UcMapsTestSetup : MonoBehaviour
    {
        private MapLayer layer1;
        private MapLayer layer2;

        private void Start()
        {
            var mapController = MapController.instance(true);
            layer2 = addLayerWithTestMarkers(mapController);
            layer1 = addLayerWithTestMarkers(mapController);

            var sphere = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            sphere.name = "GO spawned at worldpos of top left GPS coord";
            sphere.transform.position = getTopLeftWorldPos(mapController);

            var sphere2 = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            sphere2.name = "GO spawned at worldpos of bottom right GPS coord";
            sphere2.transform.position = getBottomRightWorldPos(mapController);
        }

        private void Update()
        {
            if (Input.GetMouseButtonDown(0))
            {
                var pixelPos = Input.mousePosition;
                // GetCoords returns (longitude, latitude), hence y is shown as latitude and x as
                // longitude.
                var coord = OnlineMapsTileSetControl.instance.GetCoords(pixelPos);
                Toast.show($"Clicked GPS coordinate: latitude={coord.y}, longitude={coord.x}", 16, 1.5f);
            }
        }

        private static Vector3 getBottomRightWorldPos(MapController map)
        {
            // GPS to world test
            Vector2 bottomRightGPS = map.map.bottomRightPosition;
            return OnlineMapsTileSetControl.instance.GetWorldPosition(bottomRightGPS);
        }

        private static Vector3 getTopLeftWorldPos(MapController map)
        {
            // GPS to world test
            Vector2 topLeftGPS = map.map.topLeftPosition;
            return OnlineMapsTileSetControl.instance.GetWorldPosition(topLeftGPS);
        }

        private static MapLayer addLayerWithTestMarkers(MapController map)
        {
            // Each call creates a separate layer with the same name and the same marker positions.
            var ml = map.addLayer(new MapLayer("Markers"));

            var m = ml.add2dMarker(50.765758, 6.076423, IO.loadAsset<Texture2D>("UcHoloplayer/Icons/white/ic_gdrive"), onClick: a =>
            {
            }, referenceIconSize: 32); // 32x32 px in res

            // The callback returns false, so the listener is never removed and is called on every
            // location update while the user is within 20 m.
            m.setOnUserInRangeListener(20, () =>
            {
                return false;
            });

            // just another textured onlinemaps marker
            ml.add2dMarker(50.9, 6.08, IO.loadAsset<Texture2D>("UcHoloplayer/Icons/white/ic_gdrive"), onClick: a =>
            {
            }, referenceIconSize: 32);

            return ml;
        }
        
        public void createUi(RenraVo.SimpleUi.SimpleUiScreen ui, RenraVo.SimpleUi.SimpleUiFactory f, GameObject target)
        {
            GameObject actionbar = target.aEx_addChild(f.newActionbar(ui, "Map", TextAnchor.MiddleLeft));
            // Each icon flips one layer through its visible setter, which adds that layer's
            // markers to the map or removes them.
            actionbar.aEx_addChild(f.newIcon("UcSimpleUi/SimpleUi/Icons/white/toolbar/eye50", (a) => layer1.visible = !layer1.visible, true));
            actionbar.aEx_addChild(f.newIcon("UcSimpleUi/SimpleUi/Icons/white/toolbar/eye50", (a) => layer2.visible = !layer2.visible, true));
        }
    }
}
