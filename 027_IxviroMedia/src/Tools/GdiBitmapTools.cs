/*
 * Resizes, crops and JPEG-encodes GDI+ bitmaps through static helpers. The resize and crop methods
 * check their sizes, may shrink the target to keep the source's aspect ratio, then draw the whole
 * source into a new bitmap with the given interpolation. Any drawing failure comes back as a
 * WrappedErrorException that carries the arguments. The JPEG save finds the encoder by MIME type
 * and passes the compression value as the quality parameter.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;

using Ixviro;
using Ixviro.Core;
using Ixviro.Core.Exceptions;

namespace Ixviro.Media.Tools
{
	public class GdiBitmapTools
	{
		public GdiBitmapTools()
		{
		}

		[NotUnitTested]
		public static Bitmap GetResizedBitmap(Bitmap original, Size size, System.Drawing.Drawing2D.InterpolationMode interpolationMode, bool isRatioPreserved)
		{
			if (original == null || original.Width * original.Height == 0)
				throw new InvalidArgumentException("Argument bitmap is null or of size zero.", "original");
			if (size.Width * size.Height == 0)
				throw new InvalidArgumentException("Argument size is of null.", "size");

			Bitmap retval = null;

			int w = size.Width;
			int h = size.Height;

			// Fits inside size by whichever side limits it. For example, an 800x600 source at 200x200 gives
			// 200x150, and a 600x800 source gives 150x200.
			if (isRatioPreserved)
			{
				double ratio = (double)original.Width / (double)original.Height;
				if (ratio > (double)w / (double)h)
				{
					h = (int)((double)w / ratio);
				}
				else
				{
					w = (int)((double)h * ratio);
				}
			}

			try
			{
				retval = new Bitmap(w, h);

				using (Graphics gfx = Graphics.FromImage(retval))
				{
					gfx.InterpolationMode = interpolationMode;
					// The whole source rectangle is scaled into w by h, so the ratio step above
					// decides whether the image is distorted.
					gfx.DrawImage(original, new Rectangle(0, 0, w, h), new Rectangle(0, 0, original.Width, original.Height), GraphicsUnit.Pixel);
				}

				return retval;
			}
			catch (Exception ex)
			{
				// The original exception becomes the inner exception, and the size and mode
				// settings go into Data for diagnosis.
				WrappedErrorException we = new WrappedErrorException("Unable to resize Bitmap", "BitmapResizingError", ex);
				we.Data.Add("size", size);
				we.Data.Add("interpolationMode", interpolationMode);
				we.Data.Add("isRatioPreserved", isRatioPreserved);
				throw we;
			}
		}

		[NotUnitTested]
		public static Bitmap GetCroppedBitmap(Bitmap original, Size size, Size cropSize, System.Drawing.Drawing2D.InterpolationMode interpolationMode, bool isRatioPreserved)
		{
			if (original == null || original.Width * original.Height == 0)
				throw new InvalidArgumentException("Argument bitmap is null or of size zero.", "original");
			if (size.Width * size.Height == 0)
				throw new InvalidArgumentException("Argument size is of null.", "size");
			if (cropSize.Width * cropSize.Height == 0)
				throw new InvalidArgumentException("Argument size is of null.", "cropSize");

			Bitmap retval = null;

			int w = size.Width;
			int h = size.Height;

			if (isRatioPreserved)
			{
				double ratio = (double)original.Width / (double)original.Height;
				// This compares against a ratio of 1, not against size's own ratio, so a landscape
				// source keeps the full width. For example, an 800x600 source at 200x200 gives
				// 200x150.
				if (ratio > 1)
				{
					h = (int)((double)w / ratio);
				}
				else
				{
					w = (int)((double)h * ratio);
				}
			}

			try
			{
				// The canvas is cropSize, not the scaled size. The scaled image is drawn from the
				// top-left corner, so anything beyond cropSize is cut off and uncovered area stays
				// blank.
				retval = new Bitmap(cropSize.Width, cropSize.Height);

				using (Graphics gfx = Graphics.FromImage(retval))
				{
					gfx.InterpolationMode = interpolationMode;
					gfx.DrawImage(original, new Rectangle(0, 0, w, h), new Rectangle(0, 0, original.Width, original.Height), GraphicsUnit.Pixel);
				}

				return retval;
			}
			catch (Exception ex)
			{
				WrappedErrorException we = new WrappedErrorException("Unable to resize Bitmap", "BitmapResizingError", ex);
				we.Data.Add("size", size);
				we.Data.Add("interpolationMode", interpolationMode);
				we.Data.Add("isRatioPreserved", isRatioPreserved);
				throw we;
			}
		}

		private static ImageCodecInfo GetJpegStreamEncoder(string mimeType)
		{
			int j;
			ImageCodecInfo[] encoders = ImageCodecInfo.GetImageEncoders();
			// Returns the first encoder whose MIME type matches exactly, or null when none does.
			for (j = 0; j < encoders.Length; ++j)
			{
				if (encoders[j].MimeType == mimeType)
					return encoders[j];
			}
			return null;
		}

		public static void SaveToJpegStream(Bitmap image, Stream output, long compression)
		{
			// Encoder parameter for image quality.
			EncoderParameters ep = new EncoderParameters(1);
			// GDI+ reads this as JPEG quality, usually 0 to 100, where higher values mean less
			// compression.
			ep.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, compression);

			// Save the bitmap as a JPEG file.
			ImageCodecInfo jgpEncoder = Ixviro.Media.Tools.GdiBitmapTools.GetJpegStreamEncoder("image/jpeg");
			image.Save(output, jgpEncoder, ep);
		}
	}
}
