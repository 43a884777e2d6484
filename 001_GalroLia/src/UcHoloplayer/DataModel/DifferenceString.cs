/*
 * Holds a labelled value; the constructor fills whichever of description or value is null from the
 * other, so one argument is enough.
 */
using UnityEngine;
using UC.UcDebug;
using UC;
using UcHoloplayer.DataModel;
using UnityEngine.UI;


namespace UcHoloplayer.DataModel
{
    public class DifferenceString
    {
        public string description;
        public string value;

        public DifferenceString(string description, string value)
        {
            this.description = description != null ? description : value;
            this.value = value != null ? value : description;
        }
    }
}
