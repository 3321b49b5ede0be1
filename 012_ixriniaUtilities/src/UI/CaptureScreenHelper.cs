using System;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace ixrinia.Utilities.UI
{
	/// <summary>
	/// Helper class related to screen capture and serialization.
	/// </summary>
	public class CaptureScreenHelper
	{
		#region Public Methods

		/// <summary>
		/// Serialize image (source) to a byte sequence.
		/// </summary>
		/// <param name="image">Bitmap source of the screen capture.</param>
		/// <returns>Byte sequence of the screen capture.</returns>
		public static byte[] CaptureAsPng(BitmapSource image)
		{
			// The bitmap must be one that BitmapFrame.Create accepts.
			using (MemoryStream stream = new MemoryStream())
			{
				PngBitmapEncoder encoder  = new PngBitmapEncoder();
				encoder.Frames.Add(BitmapFrame.Create(image));
				encoder.Save(stream);
				// A MemoryStream still returns its bytes from ToArray after Close.
				stream.Close();
				return stream.ToArray();
			}
		}

		/// <summary>
		/// Perform screen capture.
		/// </summary>
		/// <returns>Bitmap source of the screen capture performed.</returns>
		public static BitmapSource CreateScreenCapture()
		{
			int    sourceX      = 0;
			int    sourceY      = 0;
			// SystemParameters gives the primary screen size in device-independent units, and the
			// cast drops fractions, e.g. 1365.33 becomes 1365.
			int    imageWidth   = (int)SystemParameters.PrimaryScreenWidth;
			int    imageHeight  = (int)SystemParameters.PrimaryScreenHeight;
			using (Bitmap screenBitmap = new Bitmap(imageWidth, imageHeight, System.Drawing.Imaging.PixelFormat.Format32bppArgb))
			{
				// Capture the screen
				using (var graphics = Graphics.FromImage(screenBitmap))
				{
					// Copies from the primary screen's top-left corner into the bitmap's origin.
					graphics.CopyFromScreen(sourceX, sourceY, 0, 0, screenBitmap.Size);

					// Create the CaptureImage used to encode the screen capture
					BitmapSource captureImage = Imaging.CreateBitmapSourceFromHBitmap(screenBitmap.GetHbitmap(),
						IntPtr.Zero,
						Int32Rect.Empty,
						BitmapSizeOptions.FromEmptyOptions());
					return captureImage;
				}
			}
		}
		#endregion   // Public Methods
	}
}
