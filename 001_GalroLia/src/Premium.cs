/*
 * Serializable premium options of a project: an edit-button switch and branding details, each
 * class with value equality that compares field by field.
 */
using System;
using System.Collections.Generic;

[Serializable] public class Premium : IEquatable<Premium> {

    public bool removeEditButton;

    public Branding branding;

    public bool Equals(Premium other) {
        if (other == null) {
            return false;
        }
        // EqualityComparer.Default treats two null brandings as equal, gives false when only one
        // is null, and otherwise calls Branding.Equals.
        return EqualityComparer<Branding>.Default.Equals(branding, other.branding) && removeEditButton == other.removeEditButton;
    }
}

[Serializable] public class Branding : IEquatable<Branding> {

    public bool isBranded;

    [Obsolete("use getter/setter")]
    public bool useWhiteLabel;

    public string brandingWebsiteUrl;

    public string brandingLogoUrl;

    public string watermark;

    public bool Equals(Branding other) {
        if (other == null) {
            return false;
        }
        // The obsolete useWhiteLabel field isn't compared directly; the value returned by the
        // extension method on each side takes part instead.
        return isBranded == other.isBranded && this.isZenterioAllowedToBeShown() == other.isZenterioAllowedToBeShown()
            && brandingWebsiteUrl == other.brandingWebsiteUrl && brandingLogoUrl == other.brandingLogoUrl
            && watermark == other.watermark;
    }
}
