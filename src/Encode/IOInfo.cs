/*
 * Adapts one file path to the FileSystemInfo shape: the constructor stores it in FullPath, and
 * Exists defers to File.Exists, so a directory at that path reads as missing.
 */
using System.IO;
using System.IO.Compression;
using System.Windows.Forms;

namespace CommonLib.Encode
{
    class IOInfo : FileSystemInfo
    {
        public IOInfo(string fileName)
        {
            this.FullPath = fileName;
        }
        public override void Delete()
        {
            //do nothing...
        }

        public override bool Exists
        {
            get { return File.Exists(FullPath); }
        }

        public override string Name
        {
            get { return null; }
        }
    }
}
