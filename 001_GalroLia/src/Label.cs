/*
 * Holds a marker label's name, creation time and creator; equality compares names alone, and
 * deepCopyFrom overwrites all three fields from another label.
 */
using System;

[Serializable]
public class Label : IEquatable<Label>
{
    public const string LOCATION_MARKER_LABEL = "Location Marker";

    public const string UNCATEGORIZED_MARKER_LABEL = "Uncategorized";

    public string name;

    public long createdAt;

    public string createdBy;

    public Label(string labelName)
    {
        name = labelName;
    }

    public bool Equals(Label other)
    {
        return other != null && other.name == name;
    }

    /// <summary>
    /// A null label throws NullReferenceException before any field changes.
    /// </summary>
    public void deepCopyFrom(Label label)
    {
        name = label.name;
        createdAt = label.createdAt;
        createdBy = label.createdBy;
    }

    public override string ToString()
    {
        return "Label name: " + name;
    }
}
