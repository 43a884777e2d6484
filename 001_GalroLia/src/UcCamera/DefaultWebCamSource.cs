using System;
using RenraVo.SimpleUi.Util;
using UnityEngine;

namespace UcCamera
{
	public class DefaultWebCamSource : MonoBehaviour, IWebCamSource
	{
		public int requestedFrameWidth = 640;
		public int requestedFrameHeight = 480;
		public int requestedCameraFps = 30;

		public int fixedCamIdDesktop = -1;

		private const bool FLIP_IMAGE = true;
		private const bool NATIVE_RENDERING_SUPPORTED = true;

		private WebCamTexture webcamTexture;

		private bool webCamIsInitializing = false;

		private Func<IWebCamSource, WebCamSettings, bool> onNextFrameProcessed;

		private void OnEnable()
		{
            MonoCommandFactory.execOnNextUpdate(this, () => initWebCam(), 1); 
		}

		private void OnDisable()
		{
			stopWebcam();
		}

		private void stopWebcam()
		{
			if (webcamTexture != null && webcamTexture.isPlaying)
			{
				webcamTexture.Stop();
			}
			webCamIsInitializing = false;
			webcamTexture = null;
		}

		private void initWebCam()
        {
			if(webcamTexture == null)
			{
				int fixedCamIdForDesktop = SystemHelper.isDesktop() ? fixedCamIdDesktop : -1;
				webcamTexture = WebCamSelectionHelper.getBestCamera(requestedFrameWidth, requestedFrameHeight, requestedCameraFps, fixedCamIdForDesktop);
			}
			if (!webcamTexture.isPlaying)
			{
				webcamTexture.Play();
				webCamIsInitializing = true;
			}
		}

        private byte[] frameBufferByteArray;
        private Color32[] frameBuffer;

		public void Update()
		{
			if (onPause)
			{
				return;
			}
			if (webcamTexture == null || webCamIsInitializing)
			{
				//wait for initializing webcam
				if (webcamTexture != null && webcamTexture.width > 16 && webcamTexture.height > 16)
				{
					webCamIsInitializing = false;
					ARBackground bg = ARBackground.instance(true);
					bg.setBackgroundTexture(webcamTexture);
					bg.flipVertical = webcamTexture.videoVerticallyMirrored;
				}
			}
			else
			{
				//now the actual frame
				if (onNextFrameProcessed != null && webcamTexture.didUpdateThisFrame)
				{
					if (frameSettings == null)
					{
						frameSettings = new WebCamSettings();
						frameSettings.frameWidth = (int)ARBackground.frameWidth;
						frameSettings.frameHeight = (int)ARBackground.frameHeight;
						frameSettings.colorImg = useColorImg;
                        frameSettings.flipImage = FLIP_IMAGE;
						frameSettings.nativeRenderingSupported = NATIVE_RENDERING_SUPPORTED;
					}

                    onNextFrameProcessed(this, frameSettings);
                }
			}
		}

		private WebCamSettings frameSettings;
		private bool onPause = false;

		internal void pause(bool pauseUpdate)
		{
			this.onPause = pauseUpdate;
		}


		public void removeFrameListener()
		{
			onNextFrameProcessed = null;
		}

        public void setFrameListener(Func<IWebCamSource, WebCamSettings, bool> frameListener)
		{
			this.onNextFrameProcessed = frameListener;
		}


        /// <summary>
        /// Returns the camera pixels
        /// </summary>
        /// <returns>The byte array.</returns>
        public byte[] getByteArray()
        {
            int resHeight = (int)ARBackground.frameHeight;
            int resWidth = (int)ARBackground.frameWidth;

            if(frameBuffer == null)
            {
                 frameBuffer = new Color32[resWidth * resHeight];
            }
            if (frameBufferByteArray == null)
            {
                if (useColorImg)
					frameBufferByteArray = new byte[frameBuffer.Length * 3];
                else
					frameBufferByteArray = new byte[frameBuffer.Length];
			}

            if (useColorImg)
            {
                if (frameBufferByteArray == null)
                {
					frameBufferByteArray = new byte[frameBuffer.Length * 3];
                }
                TextureToByteArray.getByteArrayRGB(webcamTexture, frameBuffer, frameBufferByteArray);
                return frameBufferByteArray;
            }

            else
            {
                if (frameBufferByteArray == null)
                {
                    frameBufferByteArray = new byte[frameBuffer.Length];
				}
				TextureToByteArray.getByteArrayGrayscale(webcamTexture, frameBuffer, frameBufferByteArray);
                return frameBufferByteArray;
            }
        }

	    private bool useColorImg;

		public bool useColor()
		{
			useColorImg = true;
			return true;
		}

		public bool useGray()
		{
			useColorImg = false;
			return true;
		}

		public Color32[] getColorPixels()
		{
			return webcamTexture.GetPixels32();
		}

		public void reset()
		{
		}

		public void setRequestedFrameSize(int width, int height)
		{
			requestedFrameHeight = height;
			requestedFrameWidth = width;
		}
	}
}
