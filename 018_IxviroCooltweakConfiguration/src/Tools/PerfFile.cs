/*
 * Records a file's path and size, and the public key and thumbprint of the certificate it was
 * signed with.
 */
using System.IO;
using System.Security.Cryptography.X509Certificates;

namespace Ixviro.Cooltweak.Configuration.Tools {
    public class PerfFile {
        public string Path { get; set; }
        public string Key { get; set; }
        public string Thumb { get; set; }
        public long Length { get; set; }

        public PerfFile(string path) {
            Path = path;

            // Every failure is swallowed. Because Length is set before the certificate is read, an
            // unsigned file keeps its size while Key and Thumb stay null; a missing file also
            // leaves Length at 0.
            try {
                FileInfo fileInfo = new FileInfo(path);
                Length = fileInfo.Length;

                X509Certificate cert = X509Certificate.CreateFromSignedFile(path);
                X509Certificate2 cert2 = new X509Certificate2(cert);
                Key = cert.GetPublicKeyString();
                Thumb = cert2.Thumbprint;
            }
            catch { }
        }
    }
}
