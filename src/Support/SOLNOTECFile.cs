using System;
using System.IO;
namespace SOLNOTEC.Support
{
    public class SOLNOTECFile
    {
        #region Constants
        public const string getSOLNOTECDirectory = "/user/Data/ThirdParty/SOLNOTEC/";
        public const string getSOLNOTECLogger = "/user/Data/ThirdParty/SOLNOTEC/logs/";
        public const string tempExtension = ".tmp";
        #endregion
        #region Statics
        public static Action<string> onConsole;
        #endregion
        #region Methods
        /// <summary>
        /// Ensure the third party directory exists.
        /// </summary>
        public static void checkDirectory()
        {
            onConsole?.Invoke("sdkl");
            DirectoryInfo di = new DirectoryInfo(getSOLNOTECDirectory);
            if (di.Exists)
            {
                return;
            }

            DirectoryInfo dix = new DirectoryInfo("/user/Data/ThirdParty/");
            if (!dix.Exists)
            {
                dix.Create();
            }

            if (!di.Exists)
            {
                di.Create();
            }
        }
        /// <summary>
        /// Ensure the directory exists.
        /// </summary>
        /// <param name="directory"></param>
        public static void EnsureDirectory(string directory)
        {
            onConsole?.Invoke("EnsureDirectory " + directory);
            // The fixed third-party root is always created, even when directory lies outside it.
            checkDirectory();
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
        }
        /// <summary>
        /// This macro fully qualifies the parameters. It throws an exception if either the directory name or file name is invalid.
        /// </summary>
        /// <param name="directory"></param>
        /// <param name="fileName"></param>
        /// <param name="contents"></param>
        public static void WriteAtomic(string directory, string fileName, string contents)
        {
            onConsole?.Invoke("WriteAtomic " + directory + fileName);
            EnsureDirectory(directory);
            // The temp file sits in the same directory, so the move or replace stays on one
            // volume.
            string tmp = Path.Combine(directory, fileName + tempExtension);
            string tgt = Path.Combine(directory, fileName);

            // Write the contents to a temporary file.
            File.WriteAllText(tmp, contents);
            if (File.Exists(tgt))
            {
                try
                {
                    // Try to replace the file with the temp file.
                    File.Replace(tmp, tgt, null);
                }
                catch (FileNotFoundException)
                {
                    // If the target vanished between the check and the replace, the temp file is
                    // moved into place instead.
                    File.Move(tmp, tgt);
                }
            }
            else
            {
                File.Move(tmp, tgt);
            }
        }
        /// <summary>
        /// Delete the file.
        /// </summary>
        /// <param name="directory"></param>
        /// <param name="fileName"></param>
        public static void Delete(string directory, string fileName)
        {
            onConsole?.Invoke("Delete " + directory + fileName);
            string file = Path.Combine(directory, fileName);
            if (File.Exists(file))
            {
                File.Delete(file);
            }
        }
        /// <summary>
        /// Return true if the file exists.
        /// </summary>
        /// <param name="directory"></param>
        /// <param name="fileName"></param>
        public static bool Exists(string directory, string fileName)
        {
            onConsole?.Invoke("Exists " + directory + fileName);
            return File.Exists(Path.Combine(directory, fileName));
        }
        /// <summary>
        /// Control a flag to see if a function is enabled or disabled.
        /// </summary>
        /// <param name="directory"></param>
        /// <param name="fileName"></param>
        /// <param name="on"></param>
        public static void SetFlag(string directory, string fileName, bool on)
        {
            onConsole?.Invoke($"SetFlag {directory} {fileName} {on}");
            if (on)
            {
                // An existing flag is left alone, so its creation stamp is kept.
                if (Exists(directory, fileName))
                {
                    return;
                }

                WriteAtomic(directory, fileName, $"# Created {DateTime.Now}");
            }
            else
            {
                Delete(directory, fileName);
            }
        }
        /// <summary>
        /// Return the files in the given directory. Useful for testing.
        /// </summary>
        /// <param name="directory"></param>
        /// <param name="filter"></param>
        /// <returns></returns>
        public static string[] List(string directory, string filter = "*")
        {
            onConsole?.Invoke("List " + directory + filter);
            if (!Directory.Exists(directory))
            {
                return new string[0];
            }

            string[] temp = Directory.GetFiles(directory, filter);
            int subLength = 0;
            string[] file = new string[temp.Length];
            foreach (string name in temp)
            {
                // Leftover temp files from interrupted atomic writes are hidden from the listing.
                if (name.EndsWith(tempExtension, StringComparison.OrdinalIgnoreCase))
                {
                    // Skip the .tmp file because it shouldn't really be there.
                    continue;
                }

                file[subLength++] = Path.GetFileName(name);
            }

            // Trim the array.
            Array.Resize(ref file, subLength);
            // Ordinal sort gives a stable order across cultures.
            Array.Sort(file, StringComparer.Ordinal);
            return file;
        }
        #endregion
    }
}
