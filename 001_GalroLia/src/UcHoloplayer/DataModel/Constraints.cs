/*
 * Empty data-model class: only a parameterless constructor, no fields or properties.
 */
using UnityEngine;

namespace UcHoloplayer.DataModel{
    public class Constraints
    {

        public Constraints () {
        }
    }
}
