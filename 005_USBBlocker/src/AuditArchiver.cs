/*
 * Bundles audit files from a folder into one zip archive and then deletes them. It lists the
 * folder, calls DriverManager.ChangeAuditFile, and reads the system time through native calls. It
 * then keeps the files whose names DriverManager.ParseFileName turns into a time earlier than now,
 * zips them and deletes them. Failures are returned as text instead of thrown, and an empty string
 * means success.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;

public static class AuditArchiver
{
    public static string ArchiveAuditFiles(string sFolder, string zipArchive)
    {
        string[] files;
        List<string> listFiles;
        int nTime = 0;
        try
        {
            // The folder is listed before ChangeAuditFile runs, so any file that call creates is
            // not in this list and is neither archived nor deleted in this call.
            files = System.IO.Directory.GetFiles(sFolder);
            Trace.WriteLine("Success GetFiles");
            bool bChanged = DriverFilter.DriverManager.ChangeAuditFile();
            Trace.WriteLine("Success DriverManager.ChangeAuditFile()");
            listFiles = new List<string>();

            // Unmanaged buffers hold the 64-bit system time and the 32-bit seconds value. Each
            // exit path below frees both.
            IntPtr ptr1 = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(long)));
            IntPtr ptr2 = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(int)));
            try
            {
                int resp = NativeTime.NtQuerySystemTime(ptr1);
                // A nonzero status ends the method, returning text that names the call and the
                // status.
                if (resp != 0)
                {
                    Marshal.FreeHGlobal(ptr1);
                    Marshal.FreeHGlobal(ptr2);
                    return "NtQuerySystemTime " + resp;
                }
                else
                {
                    if (!NativeTime.RtlTimeToSecondsSince1970(ptr1, ptr2))
                    {
                        Marshal.FreeHGlobal(ptr1);
                        Marshal.FreeHGlobal(ptr2);
                        return "RtlTimeToSecondsSince1970   false";
                    }
                    nTime = Marshal.ReadInt32(ptr2);
                    Marshal.FreeHGlobal(ptr1);
                    Marshal.FreeHGlobal(ptr2);
                }
            }
            catch (Exception exc)
            {
                System.Runtime.InteropServices.Marshal.FreeHGlobal(ptr1);
                System.Runtime.InteropServices.Marshal.FreeHGlobal(ptr2);
                return exc.ToString();
            }

            foreach (string sPath in files)
            {
                string sFileName = System.IO.Path.GetFileName(sPath);
                // A file is kept only if its name parses to a time before the current UTC time.
                // Names that fail to parse stay in the folder untouched.
                if (DriverFilter.DriverManager.ParseFileName(sFileName, out DateTime fileTime) &&
                    fileTime.Ticks < DateTime.UtcNow.Ticks)
                {
                    listFiles.Add(sPath);
                }
            }

            if (listFiles.Count > 0)
            {
                // FileMode.Create overwrites any existing archive at this path.
                using var fs = new System.IO.FileStream(zipArchive, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite, System.IO.FileShare.ReadWrite);
                var gzipOut = ICSharpCode.SharpZipLib.Zip.ZipFile.Create(fs);
                gzipOut.BeginUpdate();
                foreach (var file in listFiles)
                {
                    gzipOut.Add(file, System.IO.Path.GetFileName(file));
                }
                gzipOut.CommitUpdate();
                gzipOut.Close();
                fs.Flush();
                fs.Close();
            }
            // Deletion runs only after the archive is committed and closed. An exception while
            // zipping jumps to the catch, so no file is deleted in that case.
            foreach (var file in listFiles)
            {
                System.IO.File.Delete(file);
            }
            return string.Empty;
        }
        catch (Exception ex)
        {
            return ex.ToString();
        }
    }
}
