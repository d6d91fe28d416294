/*
 * Downloads an image on a background task and decodes it into a BitmapImage on the caller's
 * synchronization context, and extracts a small palette of dominant colors from a bitmap frame.
 * LoadImageAsync runs LoadRawImageData on the default scheduler, then OnRawImageDataLoaded on the
 * captured context; ImageDataAsyncLoadInfo carries the url, bytes and callback between them.
 * GetColorPaletteFromFrame counts quantized pixel colors and passes each candidate through a
 * filter such as ColorPaletteDefaultFilter, which uses GetEuclidianDistance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Threading.Tasks;
using Ixviro.Core;

namespace Ixviro.Wpf.Tools
{
	public static class ImageTools
	{
		
		public static void LoadImageAsync( string url, Func<BitmapImage, Boolean> onImageLoaded )
		{
			// Must be called on a thread with a SynchronizationContext (the UI thread), otherwise
			// FromCurrentSynchronizationContext throws; the continuation then creates the bitmap
			// and calls the callback on that thread.
			var uiScheduler = TaskScheduler.FromCurrentSynchronizationContext();

			Task.Factory.StartNew( () => LoadRawImageData( url, onImageLoaded ),
								CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default )
				.ContinueWith( OnRawImageDataLoaded, uiScheduler );

		}

		private static ImageDataAsyncLoadInfo LoadRawImageData( String url, Func<BitmapImage, Boolean> onImageLoaded )
		{
			var info = new ImageDataAsyncLoadInfo( url, onImageLoaded );
			WebResponse response = null;
			try
			{
				WebRequest request = WebRequest.Create( info.Url );
				request.Timeout = 10000;
				response = request.GetResponse();
				using ( Stream responseStream = response.GetResponseStream() )
				using ( BinaryReader reader = new BinaryReader( responseStream ) )
				{
					long expectedLength = response.ContentLength;
					using ( MemoryStream data = new MemoryStream() )
					{
						Byte[] buffer = new Byte[1024];
						long offset = 0;
						// ContentLength is -1 when the server sends no length: then reading
						// continues until the stream ends, otherwise exactly that many bytes are
						// read and an early end throws.
						while ( expectedLength < 0 || offset < expectedLength )
						{
							// Example: expected 2500 bytes with 2048 already read gives toRead =
							// min(1024, 452) = 452.
							int toRead = expectedLength < 0 ? buffer.Length : (int)Math.Min( buffer.Length, expectedLength - offset );
							int read = reader.Read( buffer, 0, toRead );
							if ( read <= 0 )
							{
								if ( expectedLength < 0 )
									break;
								throw new EndOfStreamException();
							}
							data.Write( buffer, 0, read );
							offset += read;
						}
						info.Data = data.ToArray();
					}
				}
			}
			catch ( Exception ex )
			{
				// Any failure is logged and leaves Data null, so the continuation skips the
				// callback.
				LogManager.LogError( "ImageTools", ex, "Image could not be loaded: " + url );
				info.Data = null;
			}
			finally
			{
				if ( response != null )
				{
					response.Close();
					response = null;
				}
			}

			return info;
		}

		private static ImageDataAsyncLoadInfo OnRawImageDataLoaded( Task<ImageDataAsyncLoadInfo> task )
		{
			if(task != null)
			{
				if ( task.Result != null )
				{

					// The callback runs only for non-empty data, and its Boolean result is
					// ignored.
					if ( task.Result.Data != null && task.Result.Data.Length > 0 && task.Result.Callback != null )
					{
						MemoryStream stream = new MemoryStream( task.Result.Data );
						stream.Seek( 0, SeekOrigin.Begin );
						BitmapImage finalBitmap = new BitmapImage();
						finalBitmap.BeginInit();
						finalBitmap.StreamSource = stream;
						finalBitmap.EndInit();
						task.Result.Callback(finalBitmap);
					}

					return task.Result;
				}
			}

			return null;
			
		}

		public static IList<Color> GetColorPaletteFromFrame( BitmapFrame frame, Func<Color, IList<Color>, int,int, Boolean> filter, int stepRange = 25, int maxColorCount = 5 )
		{
			int frameSize = frame.PixelWidth * frame.PixelHeight;
			var converted = new FormatConvertedBitmap( frame, PixelFormats.Bgra32, null, 0 );
			var sourceFormat = converted.Format;
			// Bgra32 gives 4 bytes per pixel, so the stride is width * 4 and each pixel is read as
			// blue, green, red with alpha skipped.
			int bytesPerPixel = sourceFormat.BitsPerPixel / 8;
			var pixels = Array.CreateInstance( typeof( Byte ), frameSize * bytesPerPixel );
			converted.CopyPixels( pixels, frame.PixelWidth * bytesPerPixel, 0 );
			var colorCounts = new Dictionary<String, long>();
			int i = 0;
			while ( i < pixels.Length )
			{
				byte blue = (byte)pixels.GetValue( i );
				byte green = (byte)pixels.GetValue( i + 1 );
				byte red = (byte)pixels.GetValue( i + 2 );
				// Channels are bucketed by stepRange. Example with 25: red 212 gives 8.48, rounded
				// to 8, rebuilt later as 200. Math.Round rounds halves to even.
				int rr = (int)Math.Round( red / (float)stepRange );
				int gg = (int)Math.Round( green / (float)stepRange );
				int bb = (int)Math.Round( blue / (float)stepRange );
				String key = rr + "-" + gg + "-" + bb;
				if ( colorCounts.ContainsKey( key ) )
				{
					colorCounts[key]++;
				}
				else
				{
					colorCounts.Add( key, 1);
				}
				i += bytesPerPixel;
			}

			var returnList = new List<Color>();
			foreach ( var colorCount in colorCounts.ToList().OrderByDescending( p => p.Value ) )
			{
				
				String[] strParts = colorCount.Key.Split( new Char[] { '-' } );
				// The cap matters when rounding goes past 255, e.g. step 20 with 255 gives 13 * 20
				// = 260, stored as 255.
				var c = Color.FromRgb( (Byte)Math.Min( 255, int.Parse( strParts[0] ) * stepRange ), (Byte)Math.Min( 255, int.Parse( strParts[1] ) * stepRange ), (Byte)Math.Min( 255, int.Parse( strParts[2] ) * stepRange ) );
				if ( filter != null )
					if ( !filter( c, returnList, stepRange * 3, 30) )
						continue;
				returnList.Add( c );
				// Buckets go in descending count order; fewer than maxColorCount colors come back
				// when buckets run out.
				if ( returnList.Count == maxColorCount )
					break;
			}

			return returnList;
		}

		public static double GetEuclidianDistance( Color color1, Color color2 )
		{

			return Math.Sqrt( Math.Pow( color1.R - color2.R, 2 ) + Math.Pow( color1.G - color2.G, 2 ) + Math.Pow( color1.B - color2.B, 2 ) );
		}

		public static Boolean ColorPaletteDefaultFilter( Color color, IList<Color> otherColors, int minDistance = 150, int minSaturationValue = 20)
		{
			// Rejects near-white colors, e.g. (210, 210, 210) sums to 630.
			if ( color.R + color.G + color.B >= 630)
				return false;

			// Rejects grayish colors: (100, 110, 120) gives 10 + 10 = 20, which is at most 20.
			if ( Math.Abs( color.R - color.G ) + Math.Abs( color.G - color.B ) <= minSaturationValue )
				return false;

			if ( otherColors == null || otherColors.Count == 0 )
				return true;


			// Rejects a color within minDistance of any already accepted color.
			if(otherColors.Any(c=> ImageTools.GetEuclidianDistance(c, color) <= minDistance))
				return false;

			return true;
		}

		private class ImageDataAsyncLoadInfo
		{
			public String Url
			{
				get; private set;
			}

			public Byte[] Data
			{
				get;
				set;
			}

			public Func<BitmapImage, Boolean> Callback
			{
				get; private set;
			}

			public ImageDataAsyncLoadInfo( String url, Func<BitmapImage, Boolean> callback )
			{
				Url = url;
				Callback = callback;
			}
		}
	}
}
