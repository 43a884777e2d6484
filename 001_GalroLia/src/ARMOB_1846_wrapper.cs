/*
 * Unity entry point for the 4x2 case: on Start it gets or adds an ARMOB_1846 on the same
 * GameObject, enables it, sets the 4x2 marker list and runs the test with "4x2".
 */
using SimpleUi.Util;
using UcHoloplayer.DataModel;
using SimpleUi;
using UnityEngine;


public class ARMOB_1846_wrapper : MonoBehaviour
{
  public ARMOB_1846_wrapper() { }

  public void OnEnable()
  {
    MainThread.getInstance ();
  }

  void Start()
  {
    var armob_1846 = gameObject.aEx_GetOrAddComponent<ARMOB_1846>();
    armob_1846.aEx_setEnabled(true);
    
    armob_1846.testMarkerV3Examples = "ARMOB-1846/processingTestMarkerV3Examples_4x2.txt";
    armob_1846.startTest("4x2");
  }
}
