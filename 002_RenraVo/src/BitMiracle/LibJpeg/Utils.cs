/*
 * Helpers for the JPEG code: CopyStream copies a whole stream into a new MemoryStream, and
 * CMYK2RGB converts one CMYK pixel to RGB bytes.
 */
using System;
using System.IO;

namespace BitMiracle.LibJpeg
{
	/// <summary>
	/// Various static methods which are used in different places all over the library.
	/// </summary>
	internal class Utils
	{
		/// <summary>
		/// Copies the whole content of a stream into a new memory stream.
		/// </summary>
		public static MemoryStream CopyStream(Stream stream)
		{
			if (stream == null)
				throw new ArgumentNullException("stream");

			// The caller's position is saved here and restored before returning, so the source
			// stream ends up where it started.
			long originalPosition = stream.Position;
			stream.Seek(0, SeekOrigin.Begin);

			MemoryStream memStream = new MemoryStream((int)stream.Length);
			byte[] buffer = new byte[2048];

			while (true)
			{
				int bytesRead = stream.Read(buffer, 0, 2048);
				memStream.Write(buffer, 0, bytesRead);
				// Reading stops at the first read that returns fewer than 2048 bytes, including
				// zero at the end of the stream.
				if (bytesRead < 2048)
					break;
			}

			stream.Seek(originalPosition, SeekOrigin.Begin);
			return memStream;
		}

		#region CMYK2RGB

		/// <summary>
		/// Convert a CMYK value to an RGB value.
		/// </summary>
		public static void CMYK2RGB(byte c, byte m, byte y, byte k, out byte red, out byte green, out byte blue)
		{
			float nC = c / 255f;
			float nM = m / 255f;
			float nY = y / 255f;
			float nK = k / 255f;

			// Ink plus black coverage: for example c=0 and k=255 gives 0*0+1 = 1, which is full
			// coverage.
			float floatRed = nC * (1f - nK) + nK;
			float floatGreen = nM * (1f - nK) + nK;
			float floatBlue = nY * (1f - nK) + nK;

			// Inverts the coverage and rounds with +0.5 before truncating: coverage 0 gives 255.5,
			// which becomes 255, and coverage 1 gives 0.5, which becomes 0.
			floatRed = (1f - floatRed) * 255 + 0.5f;
			floatGreen = (1f - floatGreen) * 255 + 0.5f;
			floatBlue = (1f - floatBlue) * 255 + 0.5f;

			red = (byte)floatRed;
			green = (byte)floatGreen;
			blue = (byte)floatBlue;
		}
		#endregion
	}
}
