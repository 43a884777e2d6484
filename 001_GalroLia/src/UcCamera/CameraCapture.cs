using UnityEngine;

namespace UcCamera
{ 
	public class CameraCapture : MonoBehaviour
	{
		public Texture2D RenderResult;
		private RenderTexture target;

		void Start()
		{
            MonoCommandFactory.execOnNextUpdate(gameObject, prepareCamAndTex, 1);
		} 
		 

		void OnPostRender()
		{
			if (target == null)
			{
				return;
			}
			RenderResult = new Texture2D(target.width, target.height, TextureFormat.ARGB32, true);
			Rect rectReadPicture = new Rect(0, 0, target.width, target.height);

			RenderResult.ReadPixels(rectReadPicture, 0, 0, true);
		}

		private void prepareCamAndTex()
		{
			this.GetComponent<Camera>().CopyFrom(Camera.main);

			int width;
			int height;

			ARBackground bg = ARBackground.instance(true);
			width = bg.GetComponent<Renderer>().material.mainTexture.width;
			height = bg.GetComponent<Renderer>().material.mainTexture.height;

			target = new RenderTexture(width, height, 24);
			this.GetComponent<Camera>().targetTexture = target;
			this.GetComponent<Camera>().Render();

			RenderTexture.active = target;
		}

		public Texture2D getBackgroundTexture()
		{
            return RenderResult;
		}

		public Color32[] getBackgroundTexturePixels32()
		{
			return RenderResult.GetPixels32();
		}

		public byte[] getBackgroundTextureBytes()
		{
			return RenderResult.GetRawTextureData();
		}
	}
}
