/*
 * Serializable markup metadata that a Node can carry: a flag, type, JSON text, author, title,
 * description and modification time.
 */
using System;

[System.Serializable]
public class MarkupData : IEquatable<MarkupData>
{
    public bool isMarkup;
    public string markupType;
    public string markupJSON;
    public string authorName;
    public string authorId;
    public string title;
    public string description;
    public long modifiedAt;

    public bool Equals(MarkupData other)
    {
        // modifiedAt is left out, so two markups that differ only in modification time are equal.
        if (other != null)
        {
            return this.isMarkup == other.isMarkup
                   && this.markupType == other.markupType
                   && this.markupJSON == other.markupJSON
                   && this.authorName == other.authorName
                   && this.authorId == other.authorId
                   && this.title == other.title
                   && this.description == other.description;
        }

        return false;
    }

    /// <summary>
    /// Lower-case name, so this does not override object.ToString and must be called by name; each
    /// of the three lines ends with a comma.
    /// </summary>
    public string toString()
    {
        string result = "title: " + title + ",\n";
        result += "authorName: " + authorName + ",\n";
        result += "description: " + description + ",\n";
        
        return result;
    }
}
