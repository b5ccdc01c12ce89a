/*
 * Copies files bundled in the application package into isolated storage under the same relative
 * name, skipping any file that already exists unless replace is true. The text variant decodes the
 * resource and re-encodes it as UTF-8. The binary variant copies raw bytes in 512-byte blocks.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows;

namespace Fensalix.Core.Extensions
{
    public static class IsfExtensions
    {
        public static void CopyTextFile(this IsolatedStorageFile isf, string filename, bool replace = false)
        {
            if (!isf.FileExists(filename) || replace)
            {
                var resourceInfo = Application.GetResourceStream(new Uri(filename, UriKind.Relative));

                // read the file from the installation location
                using (var streamReader = new StreamReader(resourceInfo.Stream))
                using (var storageStream = isf.CreateFile(filename))
                {
                    // The StreamReader decodes the resource and honours any byte-order mark, while
                    // UTF8.GetBytes emits no byte-order mark, so the stored file is plain UTF-8
                    // text.
                    var content = streamReader.ReadToEnd();

                    // write it to storage
                    var bytes = System.Text.Encoding.UTF8.GetBytes(content);
                    storageStream.Write(bytes, 0, bytes.Length);

                    streamReader.Close();
                    storageStream.Close();
                }
            }
        }

        public static void CopyBinaryFile(this IsolatedStorageFile isf, string filename, bool replace = false)
        {
            if (!isf.FileExists(filename) || replace)
            {
                var resourceInfo = Application.GetResourceStream(new Uri(filename, UriKind.Relative));

                using (var binaryReader = new BinaryReader(resourceInfo.Stream))
                using (var storageStream = isf.CreateFile(filename))
                {
                    var transferFinished = false;
                    // Counts down the bytes left, writing 512 while at least 512 remain and then
                    // the remainder once. For a 1300-byte resource it writes 512 (788 left), 512
                    // (276 left), then 276, leaving -236, which ends the loop.
                    var transferSize = binaryReader.BaseStream.Length;
                    var blockSize = 512;
                    while (!transferFinished)
                    {
                        if (transferSize < 512)
                        {
                            blockSize = Convert.ToInt32(transferSize);
                            storageStream.Write(binaryReader.ReadBytes(blockSize), 0, blockSize);
                        }
                        else
                        {
                            storageStream.Write(binaryReader.ReadBytes(blockSize), 0, blockSize);
                        }

                        transferSize -= 512;
                        if (transferSize <= 0)
                        {
                            transferFinished = true;
                        }
                    }

                    binaryReader.Close();
                    storageStream.Close();
                }
            }
        }
    }
}
