/*
 * Adds child objects for a slide's measurement lines and walls under the slide's game object, one
 * per entry, using the object each private create method returns. Both public methods do nothing
 * when the slide has no measurement tools or when the list is null or empty.
 */
using Ionic.Zip;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;

using JalmeRia;
using JalmeRia.PlSphere;
using JalmeRia.PlSphere.Model;
using JalmeRia.PlSphere.Model.Local;

using UcHoloplayer.DataModel;

public static class MeasurementExtensions
{
    public static void showAllMeasurementLines(this Slide slide, GameObject slideObj)
    {
        MeasurementTools measurements = slide.measurementTools;
        // Slides without measurement tools are skipped without logging.
        if (measurements == null) { return; }
        if (!measurements.lines.isNullOrEmpty())
        {
            foreach (var line in measurements.lines)
            {
                // Each result is attached as a child of slideObj in list order.
                slideObj.aEx_addChild(line.createGameObjectForLine());
            }
        }
    }

    private static GameObject createGameObjectForLine(this Line slide)
    {
        Debug.LogWarning("TODO");
        return null;
    }

    public static void showAllMeasurementWalls(this Slide slide, GameObject slideObj)
    {
        MeasurementTools measurements = slide.measurementTools;
        if (measurements == null) { return; }
        if (!measurements.walls.isNullOrEmpty())
        {
            foreach (var wall in measurements.walls)
            {
                slideObj.aEx_addChild(wall.createGameObjectForWall());
            }
        }
    }

    private static GameObject createGameObjectForWall(this Wall slide)
    {
        Debug.LogWarning("TODO");
        return null;
    }
}
