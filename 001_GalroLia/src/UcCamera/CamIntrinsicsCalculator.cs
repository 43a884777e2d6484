using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.Events;

namespace UcCamera
{
	public class CamIntrinsicsCalculator
	{
		public interface IntrinsicsListener
		{
			void setIntrinsicCameraParameters(int frameWidth, int frameHeight, float focalLengthXinPixel, float focalLengthYinPixel, float fovXInDegrees, float fovYInDegrees);
		}

		/// <summary>
		/// Calculate the camera intrinsics from parameters such as sensor size, focal length, FOV angle, aspect ratio ..
		/// 
		/// The two focal lengths are needed to >accurately< describe a camera. 
		/// Focal lengths (normally) have the same meaning. 
		/// A focal length f of 50 mm should generate the same FOV on all cameras: that is, both the vertical and horizontal angles of view should be identical on all cameras.
		/// 
		/// In the cvCreateCamersShow scene it uses a default unity camera which has a fov of 120 degrees (vertical), and by defualt the viewport has a ratio of 16:10.
		/// Therefore the horizontal fov is 2 * atan(1.778 * 0.5/0.285 * tan(120 * 0.5 * PI / 180)) * 180 / PI = ~93ish degrees
		/// 
		/// Target values: from a GalaxyS5 camera ~68.5
		/// </summary>
		/// <param name="front">use front or back camera?</param>
		/// <param name="frameWidth">the desired video resolution width</param>
		/// <param name="frameHeight">the desired video resolution height</param>
		/// <param name="listener">callback, basically we have no way in UNITY to check the parameters</param>
		public static void camCamIntrinsics(bool front, int frameWidth, int frameHeight, IntrinsicsListener listener)
		{
            
			float[] sensorSize = new float[4];
			float sensorRatio = sensorSize[0] / sensorSize[1];
			float frameRatio = (float)frameWidth / (float)frameHeight;
            
			float fov_x = sensorSize[2];
			float fov_y = sensorSize[3];
			fov_y = fov_y * sensorRatio/frameRatio;

			float fx = (float)((frameWidth * 0.5f) / Mathf.Tan(fov_x * 0.5f * Mathf.PI / 180f));
			float fy = (float)((frameHeight * 0.5f) / Mathf.Tan(fov_y * 0.5f * Mathf.PI / 180f));
            listener.setIntrinsicCameraParameters(frameWidth, frameHeight, fx, fy, fov_x, fov_y); 
        }

		public static float calculateFOVy(int FOVdiagonal, float aspectRatio)
		{
			double FOVy = 2 * Mathf.Atan(Mathf.Tan(FOVdiagonal * Mathf.Deg2Rad / 2) / Mathf.Sqrt(1 + aspectRatio * aspectRatio)) * 57.29578f;
			return (float)FOVy;
		}

		public static float calculateFOVx(int FOVdiagonal, float aspectRatio)
		{
			double FOVx = 2 * Mathf.Atan(Mathf.Tan((FOVdiagonal * Mathf.Deg2Rad) / 2) / Mathf.Sqrt(1 + Mathf.Pow(1/aspectRatio, 2))) * 57.29578f;
			return (float) FOVx;
		}

		public static float calcVerticalFieldOfViewForVirtualCam(float FOV_ANGLE_X, float screenHeight, float screenWidth)
		{
			return 2 * Mathf.Atan(Mathf.Tan(FOV_ANGLE_X * Mathf.Deg2Rad / 2) * screenHeight / screenWidth) * 57.29578f;
		}

		public static float calcVerticalFieldOfViewForVirtualCam2(int FOV_ANGLE_X, float screenHeight, float screenWidth)
		{
			return 2 * Mathf.Atan(Mathf.Tan(FOV_ANGLE_X * Mathf.Deg2Rad / 2) * screenHeight / screenWidth) * 57.29578f;
		}

		public static float calcFocalLengthInPixel(float fovAngle, float lengthInPixel)
		{
			return lengthInPixel / 2.0f / Mathf.Tan(Mathf.Deg2Rad * fovAngle / 2);
		}

		public static float calculateFOVInDegree(float fInPixels, float lengthInPixel)
		{
			return 2 * Mathf.Atan(lengthInPixel / (2.0f * fInPixels)) * Mathf.Rad2Deg;
		}
	}
}
