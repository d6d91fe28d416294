namespace Ixviro.Cooltweak.Common.Resources
{
	/// <summary>
	/// Static class for static constants
	/// </summary>
	public static class Constants
	{
		/// <summary>
		/// The path where to find libpng executables
		/// </summary>
		public static readonly string PngQuantPath = @"Resources\Tools\pngquant\";

		/// <summary>
		/// The PngQuant executable file name
		/// </summary>
		public static readonly string PngQuantExeFile = @"pngquant.exe";
		/// <summary>
		/// The PngQuant pnglib dll namer
		/// </summary>
		public static readonly string PngQuantPngLibFile = @"libpng12-0.dll";
		/// <summary>
		/// The PngQuant pnglib zlib dll name
		/// </summary>
		public static readonly string PngQuantZLibFile = @"zlib1.dll";
		/// <summary>
		/// The folder, under the system's temporary folder, where tools are unpacked to run
		/// </summary>
		public static readonly string DownloaderTempPath = @"Cooltweak.Tools\";
	}
}
