/*
 * Models a directory path in one of three shapes: drive-letter absolute, network share or
 * relative. GetFromPath picks the shape by trying each subclass's ValidationRegex. The base
 * constructor stores the raw path and a normalized form in which separators become '/', '.'
 * segments are dropped and '..' cancels the previous segment; the subclass's
 * GetNormalizedPathInternal then adjusts it. GetResolvedPath applies a relative instance on top of
 * an absolute or network base, while absolute and network instances return their own path.
 * Resolved paths always end with '/'.
 */
namespace Ixviro.Core
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    public abstract class DirectoryPathInfo
    {
        private string _path;
        
        private string _normalizedPath;
        
        private PathTypes _pathType;
        
        private bool _isValid;

        /// <summary>
        /// Receives the normalized path of an absolute or network base and returns this path
        /// resolved against it.
        /// </summary>
        protected abstract string GetResolvedPathInternal(string filepath);
        
        /// <summary>
        /// Hook applied to the '/'-joined normalized segments. It runs from the base constructor,
        /// before the subclass constructor body, so an override must not rely on fields that body
        /// sets.
        /// </summary>
        protected abstract string GetNormalizedPathInternal(string path);

        protected DirectoryPathInfo(string path) {
            this.Path = path;
            SetNormalizedPath(Normalize(path));
        }
        
        public string Path {
            get {
                return this._path;
            }
            protected set {
                this._path = value;
            }
        }
        
        protected string NormalizedPath {
            get {
                return this._normalizedPath;
            }
        }
        
        private void SetNormalizedPath(string value) {
            this._normalizedPath = value;
        }
        
        public PathTypes PathType {
            get {
                return this._pathType;
            }
            protected set {
                this._pathType = value;
            }
        }
        
         
        public bool IsValid {
            get {
                return this._isValid;
            }
            protected set {
                this._isValid = value;
            }
        }
        
        /// <summary>
        /// The regexes are tried in the order absolute, network, relative, and the first match
        /// wins. Null or empty input becomes a relative path, and text matching none of them
        /// returns null.
        /// </summary>
        public static DirectoryPathInfo GetFromPath(string path) {
            if (string.IsNullOrEmpty(path)) {
                return new DirectoryPathInfoRelative(path);
            } else {
                if (DirectoryPathInfoAbsolute.ValidationRegex.IsMatch(path)) {
                    return new DirectoryPathInfoAbsolute(path);
                }else { if (DirectoryPathInfoNetwork.ValidationRegex.IsMatch(path)) {
                    return new DirectoryPathInfoNetwork(path);
                }else { if (DirectoryPathInfoRelative.ValidationRegex.IsMatch(path)) {
                    return new DirectoryPathInfoRelative(path);
                }else { return null;
                        }}}
            }
        }

        private string Normalize(string path) {
            if (string.IsNullOrEmpty(path)) {
                return path;
            }
            
            IList<string> validItems = new List<string>();

            // Both '/' and '\' split segments, and empty segments from doubled or leading
            // separators are dropped. A leading network "\\" therefore vanishes here and is
            // restored by the network override.
            string[] items = (path ?? String.Empty).Split(new char[2] {
                    '/'
                ,'\\'
            }, StringSplitOptions.RemoveEmptyEntries) ?? new string[0];

            // Example: "a/./b/../c" keeps a, skips '.', adds b, removes b on '..', adds c, giving
            // "a/c". A '..' with nothing before it is discarded, so "../x" normalizes to "x";
            // relative instances record that climb in UpperLevels instead.
            foreach (string item in items) {
                if (((item == "..") 
                            && (validItems.Count > 0))) {
                    validItems.RemoveAt(validItems.Count - 1);
                }
                if (((item != ".") 
                            && (item != ".."))) {
                    validItems.Add(item);
                }
            }

            string normalizedPath = String.Join("/", validItems);
            return GetNormalizedPathInternal(normalizedPath);
        }
        
        public string GetResolvedPath(string filepath) {
            string resolvedPath = null;
            // With no filepath, the result is this path's own normalized form.
            if (string.IsNullOrEmpty(filepath)) {
                resolvedPath = NormalizedPath;
            } else { 
                try {
                    // An existing file is replaced by its directory. Any exception from FileInfo,
                    // for example on illegal characters, is swallowed and the text is used as
                    // given.
                    FileInfo fileInfo = new FileInfo(filepath);
                    if (fileInfo.Exists) {
                        filepath = fileInfo.Directory.FullName;
                    } 
                } 
                catch {
                }
                DirectoryPathInfo filePathInfo = GetFromPath(filepath);
                // A base that cannot be classified, or that is itself relative, gives nothing to
                // resolve against, so this path's own normalized form is used.
                if (((filePathInfo == null) 
                            || (filePathInfo.PathType == PathTypes.Relative))) {
                    resolvedPath = NormalizedPath;
                } else {
                    resolvedPath = GetResolvedPathInternal(filePathInfo.NormalizedPath) ?? String.Empty;
                }
            }
            // A null result becomes "/" because string concatenation treats null as empty.
            if (resolvedPath == null || !resolvedPath.EndsWith("/")) {
                resolvedPath += "/";
            }
            
            return resolvedPath;
        }

        public string GetFullPath(string filepath) {
            // Gives the same result as GetResolvedPath.
            return GetResolvedPath(filepath);
        }
    }
}
