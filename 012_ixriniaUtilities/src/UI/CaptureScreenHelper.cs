using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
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
			// GetSystemMetrics gives the primary screen size in pixels (SM_CXSCREEN = 0, SM_CYSCREEN = 1).
			int    imageWidth   = GetSystemMetrics(0);
			int    imageHeight  = GetSystemMetrics(1);
			using (Bitmap screenBitmap = new Bitmap(imageWidth, imageHeight, System.Drawing.Imaging.PixelFormat.Format32bppArgb))
			{
				// Capture the screen
				using (var graphics = Graphics.FromImage(screenBitmap))
				{
					// Copies from the primary screen's top-left corner into the bitmap's origin.
					graphics.CopyFromScreen(sourceX, sourceY, 0, 0, screenBitmap.Size);

					// Create the CaptureImage used to encode the screen capture
					IntPtr hBitmap = screenBitmap.GetHbitmap();
					try
					{
						BitmapSource captureImage = Imaging.CreateBitmapSourceFromHBitmap(hBitmap,
							IntPtr.Zero,
							Int32Rect.Empty,
							BitmapSizeOptions.FromEmptyOptions());
						return captureImage;
					}
					finally
					{
						DeleteObject(hBitmap);
					}
				}
			}
		}
		#endregion   // Public Methods

		[DllImport("gdi32.dll")]
		[return: MarshalAs(UnmanagedType.Bool)]
		private static extern bool DeleteObject(IntPtr hObject);

		[DllImport("user32.dll")]
		private static extern int GetSystemMetrics(int nIndex);
	}
}
