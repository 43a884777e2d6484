/*
 * Marks an inspector field as shown but not editable (display only).
 */
using UnityEngine;

public class ReadOnlyAttribute : PropertyAttribute {
}
