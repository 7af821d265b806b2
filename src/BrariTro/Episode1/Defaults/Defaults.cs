/*
 * Copies bundled default files from the title container into the user's isolated storage. Deploy
 * goes through a fixed list, creates each file's directory when missing and copies a file only
 * when nothing exists at that path yet, so copies already in storage are left alone. Streams are
 * copied in 4096-byte chunks.
 */
using System.IO;
using System.IO.IsolatedStorage;
using Microsoft.Xna.Framework;

namespace BrariTro.Episode1.Defaults
{
    class Defaults
    {
        public static void CopyFile(Stream fsIn, Stream fsOut)
        {
            byte[] buffer = new byte[4096];
            // The loop ends when Read returns 0 at end of stream, and a short read writes only the
            // bytes actually read.
            int read = fsIn.Read(buffer, 0, buffer.Length);
            while (read > 0)
            {
                fsOut.Write(buffer, 0, read);
                read = fsIn.Read(buffer, 0, buffer.Length);
            }
        }

        public static void CopyFile(string local, string isolated, IsolatedStorageFile storage)
        {
            using (Stream input = TitleContainer.OpenStream(local))
            {
                // FileMode.Create would replace an existing file, but CopyIfNotExists calls this
                // only when the file is absent.
                using (IsolatedStorageFileStream output = storage.OpenFile(isolated, FileMode.Create, FileAccess.Write))
                {
                    CopyFile(input, output);
                }
            }
        }

        public static void CopyIfNotExists(string local, string isolated, IsolatedStorageFile storage)
        {
            string isoDir = Path.GetDirectoryName(isolated);
            if(!storage.DirectoryExists(isoDir))
            {
                storage.CreateDirectory(isoDir);
            }

            if(!storage.FileExists(isolated))
            {
                CopyFile(local, isolated, storage);
            }
        }

        public static void Deploy()
        {
            using (IsolatedStorageFile userStore = IsolatedStorageFile.GetUserStoreForDomain())
            {
                string[] toDeploy = new string[] 
                {
                    "Menu\\OptionsMenu.xml",
                    "Defaults\\Player 1.controls",
                    "Defaults\\Player 2.controls",
                    "Defaults\\Player 3.controls"
                };

                foreach (string file in toDeploy)
                {
                    // The same relative path serves as both the title container source and the
                    // storage destination.
                    CopyIfNotExists(file, file, userStore);
                }
            }
        }
    }
}
