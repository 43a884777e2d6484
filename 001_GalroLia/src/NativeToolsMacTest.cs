/*
 * MonoBehaviour with two UI Text references and a Start method that does nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class NativeToolsMacTest : MonoBehaviour {

    public Text URLText;
    public Text filesText;

    void Start() {

    }
}
