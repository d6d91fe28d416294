// Stand-in for the maker's Ixviro.Web.Social library (not served by any registry): what the
// stand-in service clients share. There is no network: an account exists only once a token is
// set (Facebook's sign-in result, or a test's own call), and its albums and uploads are kept in
// memory for that token.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using Ixviro.Core.Exceptions;
using Ixviro.Core.Utils;
using Ixviro.Web.Social.Exceptions;

[assembly: InternalsVisibleTo("Ixviro.Web.Social.Facebook")]
[assembly: InternalsVisibleTo("Ixviro.Web.Social.Flickr")]
[assembly: InternalsVisibleTo("Ixviro.Web.Social.Google")]
[assembly: InternalsVisibleTo("Ixviro.Web.Social.Tumblr")]
[assembly: InternalsVisibleTo("Ixviro.Web.Social.Twitter")]
[assembly: InternalsVisibleTo("Ixviro.Web.Social.Web500px")]

namespace Ixviro.Web.Social
{
    public abstract class SocialApiBase
    {
        private const int BufferSize = 64 * 1024;
        private static readonly Dictionary<string, SocialAccount> Accounts = new Dictionary<string, SocialAccount>();
        private readonly HashSet<string> abortedFiles = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private readonly string serviceName;

        internal SocialApiBase(string serviceName)
        {
            this.serviceName = serviceName;
        }

        /// <summary>Raised while a file is sent, with its progress from 0 to 100.</summary>
        public event EventHandler<EventArgs<FileProgressInfo>> FileProgressChange;

        internal string AccessToken { get; set; }

        /// <summary>The account of the current token; throws while no token is set.</summary>
        internal SocialAccount Account
        {
            get
            {
                if (string.IsNullOrEmpty(this.AccessToken)) throw new NotSignedInException(this.serviceName);
                lock (Accounts)
                {
                    string key = this.serviceName + "\n" + this.AccessToken;
                    SocialAccount account;
                    if (!Accounts.TryGetValue(key, out account))
                        Accounts[key] = account = new SocialAccount(this.AccessToken);
                    return account;
                }
            }
        }

        /// <summary>Asks the upload of the file named by <paramref name="progress"/>'s FileId to stop.</summary>
        public void AbortFileProcess(FileProgressInfo progress)
        {
            if (progress == null) return;
            lock (this.abortedFiles) this.abortedFiles.Add(progress.FileId);
        }

        /// <summary>
        /// Reads the file into the account's store, raising progress as it goes. Sets the state
        /// to <paramref name="doneState"/>, Aborted (after AbortFileProcess) or Error.
        /// </summary>
        internal T Upload<T>(T result, string filePath, string serviceId, string action, string albumId,
            FileUploadInfo.States doneState) where T : FileUploadInfo
        {
            SocialAccount account = this.Account;
            lock (this.abortedFiles) this.abortedFiles.Remove(filePath);
            var progress = new FileProgressInfo(filePath, serviceId, action, 0);
            try
            {
                long sent = 0;
                using (FileStream input = File.OpenRead(filePath))
                {
                    var buffer = new byte[BufferSize];
                    int read;
                    while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        lock (this.abortedFiles)
                            if (this.abortedFiles.Remove(filePath))
                                throw new ProcessAbortException("UploadAborted", "The upload of " + filePath + " was aborted.");
                        sent += read;
                        progress.Progress = input.Length == 0 ? 100 : (int)(sent * 100 / input.Length);
                        progress.IsLastCompleteBuffer = sent == input.Length;
                        this.OnFileProgressChange(progress);
                    }
                }
                result.OnlineFileId = account.AddFile(albumId).Id;
                result.State = doneState;
            }
            catch (ProcessAbortException ex)
            {
                result.State = FileUploadInfo.States.Aborted;
                result.Error = ex;
            }
            catch (Exception ex)
            {
                result.State = FileUploadInfo.States.Error;
                result.Error = ex;
            }
            return result;
        }

        private void OnFileProgressChange(FileProgressInfo progress)
        {
            EventHandler<EventArgs<FileProgressInfo>> handler = this.FileProgressChange;
            if (handler != null) handler(this, new EventArgs<FileProgressInfo>(progress));
        }
    }

    /// <summary>The albums and files of one signed-in account, kept in memory.</summary>
    internal sealed class SocialAccount
    {
        private readonly List<SocialAlbum> albums = new List<SocialAlbum>();
        private readonly List<SocialFile> files = new List<SocialFile>();

        internal SocialAccount(string token)
        {
            this.UserId = "user-" + Math.Abs(token.GetHashCode()).ToString();
        }

        internal string UserId { get; private set; }

        internal IList<SocialAlbum> GetAlbums()
        {
            lock (this.albums) return this.albums.ToArray();
        }

        internal SocialAlbum CreateAlbum(string name, string description, string privacy)
        {
            var album = new SocialAlbum { Id = Guid.NewGuid().ToString("N"), Name = name, Description = description, Privacy = privacy };
            lock (this.albums) this.albums.Add(album);
            return album;
        }

        internal SocialAlbum FindAlbum(string albumId)
        {
            lock (this.albums)
            {
                SocialAlbum album = this.albums.Find(a => a.Id == albumId);
                if (album == null) throw new ArgumentException("No album " + albumId + ".", "albumId");
                return album;
            }
        }

        internal SocialFile FindFile(string fileId)
        {
            lock (this.files)
            {
                SocialFile file = this.files.Find(f => f.Id == fileId);
                if (file == null) throw new ArgumentException("No file " + fileId + ".", "fileId");
                return file;
            }
        }

        /// <summary>Stores a file, in the album when one is named (the user's own space otherwise).</summary>
        internal SocialFile AddFile(string albumId)
        {
            SocialAlbum album = string.IsNullOrEmpty(albumId) || albumId == this.UserId ? null : this.FindAlbum(albumId);
            var file = new SocialFile { Id = Guid.NewGuid().ToString("N") };
            lock (this.files) this.files.Add(file);
            if (album != null) album.AddFile(file.Id);
            return file;
        }
    }

    internal sealed class SocialAlbum
    {
        private readonly List<string> fileIds = new List<string>();

        internal string Id { get; set; }
        internal string Name { get; set; }
        internal string Description { get; set; }
        internal string Privacy { get; set; }

        internal int Count
        {
            get { lock (this.fileIds) return this.fileIds.Count; }
        }

        internal void AddFile(string fileId)
        {
            lock (this.fileIds)
                if (!this.fileIds.Contains(fileId)) this.fileIds.Add(fileId);
        }
    }

    internal sealed class SocialFile
    {
        internal string Id { get; set; }
    }
}
