/*
 * Extracts zip archives into a directory with DotNetZip and builds archives from lists of files,
 * logging extraction progress to the Unity console. Both extraction methods create the target
 * directory first and pass every entry name to EnsureInsideDirectory, which throws IOException for
 * any entry that would land outside it.
 */
using System;
using System.Text;
using System.IO;

using Ionic.Zip;
using UnityEngine;

public class ZipUtil
{

    public static void ExtractFile(string zipToUnpack, string unpackDirectory)
    {
        float percent = 0f;
        Directory.CreateDirectory (unpackDirectory);
        using (ZipFile zip = ZipFile.Read(zipToUnpack)) {
            int step = 0;
            foreach (ZipEntry e in zip) {
                EnsureInsideDirectory(unpackDirectory, e.FileName);
                e.Extract(unpackDirectory, ExtractExistingFileAction.OverwriteSilently);
                step++;	
                // Fraction of entries done, from 0 to 1: with 4 entries, after the second it is 2
                // / 4.0 = 0.5; the 1.0f keeps the division from being integer.
                percent = (step / (zip.Count * 1.0f));
                Debug.Log("progress: " + percent);
            }
        }
    }
    public static void Unzip (string zipFilePath, string location)
    {
        Directory.CreateDirectory (location);
        ReadOptions op = new ReadOptions ();
        op.Encoding = Encoding.UTF8;

        using (ZipFile zf = ZipFile.Read(zipFilePath, op))
        {
            foreach (ZipEntry e in zf)
                EnsureInsideDirectory(location, e.FileName);
            zf.ExtractAll (location, ExtractExistingFileAction.OverwriteSilently);
        }
    }

    private static void EnsureInsideDirectory(string baseDirectory, string entryName)
    {
        string basePath = Path.GetFullPath(baseDirectory);
        // The trailing separator keeps a sibling such as "out2" from passing a StartsWith check
        // against "out".
        if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            basePath += Path.DirectorySeparatorChar;
        string targetPath = Path.GetFullPath(Path.Combine(basePath, entryName));
        if (!targetPath.StartsWith(basePath, StringComparison.Ordinal))
            throw new IOException("Zip entry is outside the target directory: " + entryName);
    }

    public static void Zip(string zipFileName, params string[] files)
    {
        string targetDirectory = Path.GetDirectoryName(zipFileName);
        if (!string.IsNullOrEmpty(targetDirectory))
            Directory.CreateDirectory(targetDirectory);
        using (ZipFile zip = new ZipFile ()) {
            foreach (var filePath in files)
                zip.AddFile(filePath, string.Empty);
            zip.Save (zipFileName);
        }
    }
}
