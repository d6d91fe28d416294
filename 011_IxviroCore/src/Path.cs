/*
 * Classifies a directory path string as absolute, network or relative and keeps a normalized form
 * of it. GetFromPath tries the ValidationRegex of each subclass in that order, so the first match
 * wins, and returns null for empty or unmatched input. Subclasses supply the last normalization
 * step and how a path resolves.
 */
namespace Ixviro.Core {
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Windows.Forms;
	using System.Xml.Serialization;
	using System.IO;
	using System.Text.RegularExpressions;
	using Ixviro.Core.Utils;

	public abstract class DirectoryPathInfo {

		public string Path {
			get; protected set;
		}

		protected string NormalizedPath {
			get; private set;
		}

		public PathTypes PathType {
			get; protected set;
		}

		public bool IsValid {
			get; protected set;
		}

		public static DirectoryPathInfo GetFromPath(string path) {
			return (!string.IsNullOrEmpty(path)) ? (DirectoryPathInfoAbsolute.ValidationRegex.IsMatch(path) ? new DirectoryPathInfoAbsolute(path)
				: (DirectoryPathInfoNetwork.ValidationRegex.IsMatch(path) ? new DirectoryPathInfoNetwork(path) 
				: (DirectoryPathInfoRelative.ValidationRegex.IsMatch(path) ? new DirectoryPathInfoRelative(path) : null))):null;
		}

		protected DirectoryPathInfo(string path) {
			Path = path;
			NormalizedPath = NormalizePath(path);
		}

		/// <summary>
		/// Splits on both slash kinds, drops empty and "." segments, and lets ".." remove the
		/// previous segment, or vanish when none precedes it; "a/./b/../c" keeps a and c. Called
		/// from the base constructor, so GetNormalizedPathInternal overrides must not rely on state
		/// set by the derived constructor.
		/// </summary>
		private string NormalizePath(string path) {
			if (string.IsNullOrEmpty(path))
				return path;

			IList<string> folders = new List<string>();
			string[] items = (path ?? "").Split(new char[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries) ?? new string[] { };
			for (int itemIndex = 0; itemIndex < items.Length; itemIndex++) {
				string current = items[itemIndex];
				if (current == ".") {
					continue;
				}
				if (current == "..") {
					if (folders.Count > 0)
						folders.RemoveAt(folders.Count - 1);
					continue;
				}

				char[] invalids = System.IO.Path.GetInvalidPathChars();
				for (int invalidIndex = 0; invalidIndex < invalids.Length; invalidIndex++) {
					char invalid = invalids[invalidIndex];
					if (current.Contains(invalid)) {
						continue;
					}
				}

				folders.Add(current);
			}
			string normalizedPath = string.Join(Message.g(2438), folders);
			return GetNormalizedPathInternal(normalizedPath);
		}

		/// <summary>
		/// An empty argument or one naming no recognized path yields this instance's normalized
		/// path. An existing file is replaced by its directory, and a non-relative path is resolved
		/// through this instance's override. The suffix Message.h(2516) is appended when missing.
		/// </summary>
		public string GetResolvedPath(string filepath) {
			string path = null;
			if (string.IsNullOrEmpty(filepath))
				path = NormalizedPath;

			FileInfo fi = null;
			try {
				fi = new FileInfo(filepath);
				if (fi.Exists) {
					filepath = fi.Directory.FullName;
				}
			} catch {
			}

			DirectoryPathInfo info = GetFromPath(filepath);
			if (info != null && info.PathType != PathTypes.Relative) {
				path = GetResolvedPathInternal(info.NormalizedPath) ?? "";
			} else {
				path = NormalizedPath;
			}

			if (!path.EndsWith(Message.h(2516)))
				path += Message.h(2516);

			return path;
		}

		protected abstract string GetResolvedPathInternal(string filepath);
		protected abstract string GetNormalizedPathInternal(string path);
	}

	public class DirectoryPathInfoAbsolute : DirectoryPathInfo {
		public string DriveLetter {
			get; protected set;
		}

		public static readonly Regex ValidationRegex = new Regex(Message.j(473), RegexOptions.Singleline | RegexOptions.Compiled | RegexOptions.IgnoreCase);

		internal DirectoryPathInfoAbsolute(string path) : base(path) {
			var match = ValidationRegex.Matches(path);
			// DriveLetter comes from a named group of the first match, and IsValid holds only when
			// that group captured text.
			DriveLetter = (match != null && match.Count > 0) ? match[0].Groups[Message.i(2207)].Value : null;

			IsValid = !string.IsNullOrEmpty(DriveLetter);
			PathType = PathTypes.Absolute;
		}

		protected override string GetResolvedPathInternal(string normalizedPath) {
			// Ignores its argument and returns this instance's own normalized path.
			return NormalizedPath;
		}

		protected override string GetNormalizedPathInternal(string path) {
			return path;
		}
	}
}
