/*
 * Writes text to a file, appending by default or overwriting, after making sure the file's folder
 * exists; each instance serializes its own calls through a private lock.
 */
using System.IO;
using System.Text;
using System.Runtime.CompilerServices;

namespace LogWriters
{
    internal class LogFileWriter
    {
        private readonly object syncRoot = new object();

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void EnsureDirectory(string path)
        {
            // GetFullPath first gives a bare relative name a real folder; CreateDirectory leaves
            // an existing folder alone.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WriteText(string path, string text, Encoding encoding, bool append = true)
        {
            lock (syncRoot)
            {
                EnsureDirectory(path);
                if (append)
                    File.AppendAllText(path, text, encoding);
                else
                    File.WriteAllText(path, text, encoding);
            }
        }
    }
}
