/*
 * Test behaviour for a 360 camera connection. On enable it adds the connection component chosen by
 * camToTest and then checks the camera connection every three seconds. Its public methods, meant
 * for UI buttons, connect to the camera and take a photo whose bytes are shown as a sprite in img.
 */
using Fly360Cam;
using GalroLia.Osc;
using UnityEngine;
using UnityEngine.UI;
using VIRBCam;

public class Camera360ConnectionTests : MonoBehaviour {
	public Text info;
	public Image img;
	Cam360Connection camera360;
	Sprite lastPhotoSprite;

	public enum TestableCameras {
		fly360,
		virb
	}

	public TestableCameras camToTest = TestableCameras.virb;

	void OnEnable() {
		MainThread.getInstance();
		initCameraToTest();

		StartCoroutine(waitForCamToBeConnected());
	}

	private void initCameraToTest() {
		switch (camToTest) {
			case TestableCameras.fly360:
				camera360 = gameObject.aEx_GetOrAddComponent<Fly360CamConnection>();
				break;
			case TestableCameras.virb:
				camera360 = gameObject.aEx_GetOrAddComponent<VIRBCamConnection>();
				break;
			default:
				// Reached only if an enum value is added without a matching case here.
				throw new System.Exception("TODO add camera type to switch");
		}
	}

	System.Collections.IEnumerator waitForCamToBeConnected() {
		while (true) {
			yield return new WaitForSeconds(3f);
			camera360.checkCameraConnection((connected) => {
				
			});
		}
	}

	public void connect() {
		camera360.connect(() => {}, 1, () => {}, null, -1);
	}

	public void takePhoto() {
		var cancel = new System.Action(() => {
			
		});
		camera360.takePicture((b) => {
			// LoadImage replaces the 1x1 placeholder size with the decoded image's size, so the
			// rect below covers the whole photo.
			Texture2D tex = new Texture2D(1, 1);
			tex.LoadImage(b);
			var newRect = new Rect(0, 0, tex.width, tex.height);
			var newSprite = Sprite.Create(tex, newRect, new Vector2(0.5f, 0.5f), 100);
			img.sprite = newSprite;
			// The previous sprite and its texture are destroyed only after the new sprite is
			// assigned, so img never points at a destroyed sprite.
			if (lastPhotoSprite != null) {
				Destroy(lastPhotoSprite.texture);
				Destroy(lastPhotoSprite);
			}
			lastPhotoSprite = newSprite;
		}, (progress) => {
			// no progress no calcs
		}, (error) => {
			Debug.Log("Error : " + error.message + " code: " + error.code);
		}, ref cancel);
	}

	public void updateInfo() {
		info.text = string.Empty;
	}
}
