using System;
using System.Runtime.InteropServices;
using UnityEngine;

namespace UcCamera
{
	public class NativeWebCamSource : MonoBehaviour, IWebCamSource
	{
		private const string cvAssetsFolder = "../../cvAssets";
		private const string s3VideosFolder = "/s3TestVideos";
		private const string logitechVideosFolder = "/logitechHdC920";

		private const string annaBaseballVid = cvAssetsFolder + s3VideosFolder + "/20160315_112515.mp4";
		private const string officeVid = cvAssetsFolder + s3VideosFolder + "/20160315_112515.mp4";
		private const string tableVideo = cvAssetsFolder + logitechVideosFolder + "/Videoclip5.avi";

		public string vidPath = tableVideo;

		private const bool ARBACKGROUND_FLIPVERTICAL = true;
		private const bool FLIP_IMAGE = false;
		private const bool NATIVE_RENDERING_SUPPORTED = true;
		public bool useVid = false;

		public int requestedFrameWidth = 640;
		public int requestedFrameHeight = 480;
		public int requestedCameraFps = 30;

		public int cameraId = -1; // default to webcam

		private byte[] frameData; 
		private Func<IWebCamSource, WebCamSettings, bool> onNextFrameProcessed;
		private WebCamSettings settings;
		private ARBackground bg;

		private bool init;

		private const string nativeLibName = "libVideoSourceNativePlugin";

		[DllImport(nativeLibName)]
		internal static extern bool native_startWebCam(int cameraIdx, int width, int height);

		[DllImport(nativeLibName)]
		internal static extern bool native_startVideo(string vidpath, int width, int height);

		[DllImport(nativeLibName)]
		internal static extern void native_stopVideo();

		[DllImport(nativeLibName)]
		internal static extern void native_stopWebCam();

		[DllImport(nativeLibName)]
		internal static extern bool native_getFrameByteArray(byte[] frameData, int width, int height);

		private void OnEnable()
		{
            MonoCommandFactory.execOnNextUpdate(this, () => initWebCam(), 1);
		}

		private void OnDisable()
		{
			stopWebcam();
		}

		public void stopWebcam()
		{
			if (useVid)
			{
				native_stopVideo();
			}
			else
			{ 
				native_stopWebCam();
			}
		}

		private void initWebCam()
		{
			if (vidPath == null || vidPath.Equals(string.Empty))
				return;
			 
			WebCamTexture bestCam = WebCamSelectionHelper.getBestCamera(requestedFrameWidth, requestedFrameHeight, requestedCameraFps, cameraId);
			cameraId = WebCamSelectionHelper.getCamIdForCam(bestCam);

			// dummy texture, it will be replaced in onWebCamFrameProcessed
			Texture2D texture = new Texture2D(requestedFrameWidth, requestedFrameHeight, TextureFormat.RGB24, false);

			bg = ARBackground.instance(true);
			bg.flipVertical = ARBACKGROUND_FLIPVERTICAL;
			bg.setBackgroundTexture(texture, "nativeWebCamTexture");

			init = true;
			startNativeCamera();

			frameData = new byte[requestedFrameWidth * requestedFrameHeight * 3];

			if (onNextFrameProcessed == null)
			{
				Debug.LogWarning("onNextFrameProcessed listener was null");
			}
		}

		public void startNativeCamera()
		{
			if (!init)
			{
				initWebCam();
				return;
			}

			if (useVid)
			{
				native_startVideo(vidPath, requestedFrameWidth, requestedFrameHeight);
			}else
			{
				native_startWebCam(cameraId, requestedFrameWidth, requestedFrameHeight);
			}
		}

		public void removeFrameListener()
		{
			onNextFrameProcessed = null;
		}

		public void setFrameListener(Func<IWebCamSource, WebCamSettings, bool> frameListener)
		{
			onNextFrameProcessed = frameListener;
		}

		private bool onPause = false;
		
		// Update is called once per frame
		public void Update()
		{
			if (!init || onPause)
				return;

			// native rendering means opencv has to render the image info into the texture
			// hence we go via opencv => native => update texture

			int resWidth = (int)ARBackground.frameWidth;
			int resHeight = (int)ARBackground.frameHeight;
			bool success = native_getFrameByteArray (frameData, resHeight, resWidth);

			if (success)
			{
				// listener considers frame to be successfully updated
				if (onNextFrameProcessed != null)
				{
					if (settings == null)
					{
						settings = new WebCamSettings();
						settings.frameWidth = (int)ARBackground.frameWidth;
						settings.frameHeight = (int)ARBackground.frameHeight;
						settings.colorImg = true;	// force for native camera
						settings.flipImage = FLIP_IMAGE;
						settings.nativeRenderingSupported = NATIVE_RENDERING_SUPPORTED;
					}

					onNextFrameProcessed(this, settings);
				}
				
				bg.setBackgroundTexture(frameData);
			}
		}

		public byte[] getByteArray()
		{
			return frameData;
		}


		public bool useColor()
		{
			return true;
		}

		public bool useGray()
		{
			return false;
		}

		public void reset()
		{
			stopWebcam();
			initWebCam();
		}

		public void pause(bool pauseVid)
		{
			onPause = pauseVid;
		}

		public Color32[] getColorPixels()
		{
			Debug.LogError("Native webcam source has empty Color32[], will return null");
			return null;
		}

		public void setRequestedFrameSize(int width, int height)
		{
			requestedFrameHeight = height;
			requestedFrameWidth = width;
			reset();
		}
	}
}
