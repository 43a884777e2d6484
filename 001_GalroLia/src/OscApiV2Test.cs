/*
 * Unity test component that adds an OscApiV2 connection on Start. Its public methods connect, log
 * camera errors, take a picture, abort it and toggle HDR, and results are only logged.
 * cancelAction starts as a no-op and is passed by ref to takePicture so it can be replaced.
 * abortCapture then invokes whatever it holds.
 */
using UnityEngine;
using System.Collections.Generic;
using GalroLia.Osc;
using GalroLia.Osc.OscV2;
using System;

public class OscApiV2Test : MonoBehaviour {
	Cam360Connection osc;
	public bool HDR = false;
	private Action cancelAction = delegate() {
		return;
	};

	// Use this for initialization
	void Start () {
		// osc exists only after Start, so the public methods need Start to have run first.
		osc = gameObject.AddComponent<OscApiV2>();
	}

	public void connect(){
		osc.connect(delegate() {
			Debug.Log("Camera connected");
		},120,delegate() {
			Debug.Log("Camera connection erro");
		},null);
	}//connect

	public void getInfo(){
		if(osc.isConnectedToCamera()){
            osc.getAllCamErrors(delegate(List<string> errors) {
                Debug.Log(errors);
            });
			
		}else{
			Debug.Log("Camera not connected");
		}
	}

	public void abortCapture(){
		cancelAction.InvokeIfNotNull();
	}

	public void capture(){
		if(osc.isConnectedToCamera()){
			osc.takePicture(delegate(byte[] img) {

			},delegate(float progress) {
				Debug.Log("Image progress:" + progress);

			},delegate(Cam360StatusError error) {
				Debug.Log("Image error:" + error);
			},ref cancelAction);


		}

	}



	public void setHDR(){
		if(osc.isConnectedToCamera()){
			osc.setHdrMode(HDR, null);
			// Sends the current value and only then flips it. For example, HDR false sends false
			// and leaves HDR true for the next call.
			HDR=!HDR;
		}
	}

	void Update () {
	
	}


}
