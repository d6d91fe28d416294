/*
 * Reads an IIS log file line by line as LogIISLine objects, acting as both the sequence and its
 * own enumerator. Lines starting with # are skipped as headers. A fields header replaces the field
 * layout that is passed to every later data line.
 */
namespace Ixviro.Core.IIS {
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;

    internal sealed class LogIISReader : IEnumerable<LogIISLine>, IEnumerator<LogIISLine> {
        private readonly string _FileName;
        private readonly FileStream _Stream;
        private StreamReader _Reader;
        private LogIISLine _Current;
        private LogIISFields _Fields;

        public LogIISReader(string path) {
            _FileName = Path.GetFileName(path);
            // ReadWrite sharing lets the file be opened while another process is still writing to
            // it.
            _Stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            _Reader = new StreamReader(_Stream);
        }

        /// <summary>
        /// Returns the reader itself, so a second foreach goes on from the current position instead
        /// of starting over, unless Reset is called.
        /// </summary>
        public IEnumerator<LogIISLine> GetEnumerator() {
            return this;
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }

        public void Dispose() {
            _Stream.Close();
        }

        public bool MoveNext() {
            string line = _Reader.ReadLine();
            if(line == null)
                return false;
            if(line[0] == '#') {
                if(LogIISFields.IsFieldsLine(line))
                    _Fields = new LogIISFields(line);
                // Recursion skips consecutive header lines; data lines read before any fields
                // header get a null layout.
                return MoveNext();
            }
            _Current = new LogIISLine(_Fields, line);
            return true;
        }

        public void Reset() {
            _Current = null;
            _Stream.Seek(0, SeekOrigin.Begin);
            // A new StreamReader drops text buffered by the old one, which would otherwise be
            // returned after the seek.
            _Reader = new StreamReader(_Stream);
        }

        public LogIISLine Current {
            get { return _Current; }
        }

        object IEnumerator.Current {
            get { return Current; }
        }
    }
}
