/*
 * Static helpers for locating the add-in's files and for simple logging. The directory properties
 * read the company and product names from the running assembly's version info and join them under
 * a common application data folder or a program files folder. InstallDate is the last write time
 * of the assembly file, in UTC.
 */
using System;
using System.IO;
using System.Reflection;
using Microsoft.MediaCenter;
using Microsoft.MediaCenter.Hosting;
using Microsoft.MediaCenter.UI;

namespace webmc
{
    internal class Webmc
    {
        public static DateTime InstallDate
        {
            get {
                return File.GetLastWriteTimeUtc(Assembly.GetExecutingAssembly().Location);
            }
        }

        public static string ProgramFilesx86
        {
            get {
                // A 64-bit process, or a 32-bit one on 64-bit Windows where PROCESSOR_ARCHITEW6432
                // is set, reads ProgramFiles(x86); any other process reads plain ProgramFiles.
                if ((8 == IntPtr.Size)
                    || (!String.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432"))))
                {
                    return Environment.GetEnvironmentVariable("ProgramFiles(x86)");
                }

                return Environment.GetEnvironmentVariable("ProgramFiles");
            }
        }

        public static string HtDocsDir
        {
            get {
                System.Diagnostics.FileVersionInfo fvi = System.Diagnostics.FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
                // Builds the path as common application data, then company, then product, then
                // htdocs; the background add-in serves static files from this folder.
                return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + Path.DirectorySeparatorChar + fvi.CompanyName + Path.DirectorySeparatorChar + fvi.ProductName + Path.DirectorySeparatorChar + "htdocs";
            }
        }

        public static string BinDir
        {
            get {
                System.Diagnostics.FileVersionInfo fvi = System.Diagnostics.FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);

                // Tries the program files folder first, then the same path with " (x86)" appended.
                // An empty result means neither directory exists, and the foreground add-ins then
                // combine the helper's file name with an empty directory.
                string binDirPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + Path.DirectorySeparatorChar + fvi.CompanyName + Path.DirectorySeparatorChar + fvi.ProductName + Path.DirectorySeparatorChar + "bin";
                if (Directory.Exists(binDirPath))
                {
                    return binDirPath;
                }

                binDirPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + " (x86)" + Path.DirectorySeparatorChar + fvi.CompanyName + Path.DirectorySeparatorChar + fvi.ProductName + Path.DirectorySeparatorChar + "bin";
                if (Directory.Exists(binDirPath))
                {
                    return binDirPath;
                }

                return String.Empty;
            }
        }

        public static void Log(string msg)
        {
            // Each call opens the file, appends one line and closes it, so no handle stays open
            // between calls.
            StreamWriter sw = File.AppendText("c:\\webmclog.txt");
            sw.WriteLine(msg);
            sw.Close();
        }
    }
}
