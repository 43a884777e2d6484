/*
 * Extension helpers for Online Maps. One registers a proximity callback on a marker through the
 * singleton MapController, creating the controller if needed. The other lists geohash cells
 * covering the map's visible rectangle by encoding its corners and walking cell by cell across and
 * down from the top-left one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SimpleUi;

public static class MapExtensions
{
    public static void setOnUserInRangeListener(this OnlineMapsMarkerBase self, float distance, Func<bool> onUserInRange)
    {
        // instance(true) makes sure a controller exists to hold the listener.
        UcMaps.MapController.instance(true).addRangeListenerFor(self, distance, onUserInRange);
    }

    public static List<string> getGeohashList(this OnlineMaps maps, int precision = 6)
    {
        var list = new List<string>();

        // Get coordinates for "topLeftPosition" property
        maps.GetTopLeftPosition(out double tlLng, out double tlLat);
        // Arguments are passed latitude first, the reverse of the order GetTopLeftPosition yields
        // them in.
        var tl = sharonjl.utils.Geohash.Encode(tlLat, tlLng, precision);
        list.Add(tl);
        // Get coordinates for "bottomRightPosition" property
        maps.GetBottomRightPosition(out double brLng, out double brLat);
        var br = sharonjl.utils.Geohash.Encode(brLat, brLng, precision);
        // get the further 2 edges for width and height calculation
        var tr = sharonjl.utils.Geohash.Encode(tlLat, brLng, precision);
        var bl = sharonjl.utils.Geohash.Encode(brLat, tlLng, precision);

        // get horizontal expansion count
        int horizontalExp = 0;
        var hGeoHash = tl;
        // Counts the Right steps from tl to tr and lists each cell; the loop ends only when a step
        // lands exactly on tr. Example: if tr is three cells right of tl, horizontalExp becomes 3
        // and four top-row cells are listed.
        while (!hGeoHash.Equals(tr))
        {
            hGeoHash = sharonjl.utils.Geohash.CalculateAdjacent(hGeoHash, sharonjl.utils.Geohash.Direction.Right);
            list.Add(hGeoHash);
            horizontalExp += 1;
        }

        // start with topLeft and go down left to right
        var goDown = tl;
        // Each step down lists the row's first cell plus horizontalExp cells to its right, so
        // every row is as wide as the top row.
        while (!goDown.Equals(bl))
        {
            goDown = sharonjl.utils.Geohash.CalculateAdjacent(goDown, sharonjl.utils.Geohash.Direction.Bottom);
            list.Add(goDown);
            var moveRight = goDown;
            for (int i = 0; i < horizontalExp; i++)
            {
                moveRight = sharonjl.utils.Geohash.CalculateAdjacent(moveRight, sharonjl.utils.Geohash.Direction.Right);
                list.Add(moveRight);
            }
        }

        // finally, the completion of the bottom row (last "go down"
        var lastRowExtension = goDown;
        for (int i = 0; i < horizontalExp; i++)
        {
            lastRowExtension = sharonjl.utils.Geohash.CalculateAdjacent(lastRowExtension, sharonjl.utils.Geohash.Direction.Right);
            if (!list.Contains(lastRowExtension))
                list.Add(lastRowExtension);
        }

        return list;
    }
}
