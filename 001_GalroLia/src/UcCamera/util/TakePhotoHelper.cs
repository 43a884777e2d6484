/*
 * Turns the AR background's texture into a Texture2D and rotates captured photos to undo the
 * webcam's reported video rotation. fixPhotoRotation reads the rotation angle of the current
 * background WebCamTexture. For 90, 180 or 270 degrees it rebuilds the pixels through
 * getRotatedPixels, which only reorders the pixel array.
 */
using System.Linq;
using UnityEngine;

namespace UcCamera.util
{

    public class TakePhotoHelper
    {
		private enum Rotation { Deg90, Deg180, Deg270 }

        public TakePhotoHelper ()
        {
        }

        public static Texture2D fixPhotoRotation(Texture2D photo, bool applyDeviceRotationToPhoto)
        {
            Texture bgTexture = ARBackground.instance(true).getBackgroundTexture();

            // Nothing changes unless rotation is requested and the background is a WebCamTexture.
            // Angle 0 and unexpected angles return photo unchanged; unexpected angles also log an
            // error.
            if (applyDeviceRotationToPhoto && bgTexture  is WebCamTexture) {
                switch (((WebCamTexture)bgTexture).videoRotationAngle)
                {
                    case 0:
                        break;
                    case 90:
                        Color32[] pixels90 = TakePhotoHelper.getRotatedPixels(photo, TakePhotoHelper.Rotation.Deg90);
                        // For 90 and 270, a new texture receives the pixels, with width and height
                        // swapped against ARBackground's frame size. For 180 the size stays and
                        // the pixels are written back into the same texture.
                        photo = new Texture2D((int)ARBackground.frameHeight, (int)ARBackground.frameWidth);
                        photo.SetPixels32(pixels90);
                        photo.Apply();
                        break;
                    case 180:
                        photo.SetPixels32(TakePhotoHelper.getRotatedPixels(photo, TakePhotoHelper.Rotation.Deg180));
                        photo.Apply();
                        break;
                    case 270:
                        Color32[] pixels270 = TakePhotoHelper.getRotatedPixels(photo, TakePhotoHelper.Rotation.Deg270);
                        photo = new Texture2D((int)ARBackground.frameHeight, (int)ARBackground.frameWidth);
                        photo.SetPixels32(pixels270);
                        photo.Apply();
                        break;
                    default:
                        Debug.LogError("Unexpected video rotation angle! Can't rotate texture");
                        break;
                }
            }
            return photo;
        }


        public static Texture2D toTexture2d(Texture p)
        {
            if (p == null)
            {
                return null;
            }
            else if (p is Texture2D)
            {
                // A Texture2D input is returned as the same instance, not copied.
                return (Texture2D)p;
            }
            else if ((p as WebCamTexture) != null)
            {
                return (p as WebCamTexture).toTexture2D();
            }
            else
            {
                Debug.LogError("toTexture2d failed to convert "+ p.GetType());
                return null;
            }
        }


        /// <summary>
        /// Pixels come row by row from GetPixels32. For 90 and 270, each output row is one input
        /// column, read from the last row to the first. Width 2 and height 3 give frpi [4, 2, 0],
        /// so 270 yields p4 p2 p0 p5 p3 p1, and 90 reverses that to p1 p3 p5 p0 p2 p4.
        /// </summary>
        private static Color32[] getRotatedPixels(Texture2D texture, Rotation rotation)
		{
			var originalPixels = texture.GetPixels32();

            System.Collections.Generic.IEnumerable<Color32> rotatedPixels;

			if (rotation == Rotation.Deg180)
			{
				// 180 is a full reversal of the pixel order, so width and height stay as they are.
				rotatedPixels = originalPixels.Reverse();
			}
			else
			{
				var frpi = Enumerable.Range(0, texture.height).Select(i => i * texture.width).Reverse().ToArray();

				// rowIndex counts the repeats, 0 to width−1, so it acts as the column offset added
				// to each row start.
				rotatedPixels = Enumerable.Repeat(frpi, texture.width).SelectMany((r, rowIndex) => r.Select(i => originalPixels[i + rowIndex]));

				if (rotation == Rotation.Deg90)
				{
					rotatedPixels = rotatedPixels.Reverse();
				}
			}

			return rotatedPixels.ToArray();
		}


    }

}
