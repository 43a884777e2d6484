/*
 * Runs Check on Start and offers debug, which appends a line to the assigned Text.
 */
using UnityEngine;
using RenraVo.Platform;
using RenraVo.SimpleUi.Util;
using UnityEngine.UI;

public class TestDiskSize : MonoBehaviour {

	public Text txt;

	// Use this for initialization
	void Start () {		
		Check();
	}

	public void Check() {
	}



	public void debug(string str) {
		txt.text = txt.text + str + '\n';
	}
	
	
}
