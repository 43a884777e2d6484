using System;
using System.Collections.Generic;

namespace UcHoloplayer.DataModel
{
    // HoloCare data model
    // assumption:
    // - all floors have the same flooring hight, each unit's (origin) will refer to this same level

    public class Point : IEquatable<Point>
    {
        public Point ()
        {
        }

        public double x { get; set; } //in m
        public double y { get; set; } //in m
        public double z { get; set; } //in m

        public bool Equals (Point other)
        {
            return other != null && x == other.x && y == other.y && z == other.z;
        }

        public override string ToString ()
        {
            return "(" + x + "," + y + "," + z + ")";
        }

    }

    public class Wall : IEquatable<Wall>
    {
        public Wall ()
        {
        }

        // null if it is not peristed, Guid if it is persisted
        public string uniqueId { get; set; }

        // between 2 lines, only if it is a middlewall
        public bool trim { get; set; }

        //depends on line drawing tool,
        //if it is hole or wall,
        //if you click on hole or walls
        //its in the order how you mesured
        public List<Point> points { get; set; }

        // not supported yet, will contain the Guids of connected walls
        public List<string> incidentLines { get; set; }

        #region IEquatable implementation

        public bool Equals (Wall other)
        {
            return other != null &&
            other.trim == this.trim &&
            other.points.SequenceEqualV2 (this.points) &&
            other.incidentLines.SequenceEqualV2 (this.incidentLines);
        }

        #endregion
    }

    public class Line : IEquatable<Line>
    {
        public Line ()
        {
        }

        [Obsolete("will be gone in the future, dont use, calculated length yourself", true)]
        public double length { get; set; } //calculate it from points

        public List<Point> points { get; set; }

        // null if it is not peristed, Guid if it is persisted
        public string uniqueId { get; set; }

        #region IEquatable implementation

        public bool Equals (Line other)
        {
            return other != null &&
            other.uniqueId == this.uniqueId &&
            other.points.SequenceEqualV2 (this.points);
        }

        public override string ToString ()
        {
            var result = uniqueId + ": ";
            foreach (var p in points) {
                result += p.ToString () + " ";
            }
            return result;
        }

        #endregion
    }

    // split in measurement tools
    // container for all elements in walls and lines
    // images
    // container for all depth measurements that cannot assigned to an element
    public class MeasurementTools
    {
        public MeasurementTools ()
        {
        }

        public List<Wall> walls { get; set; }

        //two 2D points contain the start end end point of a line 
        public List<Line> lines { get; set; }

        public double cameraHeight { get; set; }

        [Obsolete("Use SlideContainer.Settings.unitSystem instead", true)]
        public string unitSystem { get; set; }
    }
}
