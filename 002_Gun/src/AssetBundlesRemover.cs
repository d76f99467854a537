/*
 * Deletes cached asset bundle data under Application.persistentDataPath in several ways. It can
 * remove one bundle's folder in UnityCache/Shared, whose name is computed from the bundle name and
 * hash, or do this for every bundle in a manifest. It can also delete every subfolder of that
 * shared cache. Finally, it can search persistent data recursively for a file whose name contains
 * some text and delete the folder that holds it. PrintDirectory logs a whole folder tree with the
 * same recursion.
 */
using UnityEngine;
using System.IO;
using System.Security.Cryptography;
using System.Text;

public static class AssetBundlesRemover
{
    public static bool RemoveAssetBundleFromCache(string bundleName, Hash128 hash)
    {
        // The folder name is the lowercase hex SHA1 of the bundle name concatenated with
        // hash.ToString(). The whole folder is deleted recursively.
        string path = Application.persistentDataPath + "//UnityCache//Shared//" + GetHashString( bundleName + hash.ToString() );

        if (Directory.Exists(path))
        {
            Directory.Delete(path, true);
            DDebug.Log("Deleting path " + path);
            return true;
        }
        DDebug.Log("Path does not exist " + path);
        return false;
    }

    /// <summary>
    /// Only folders of bundles listed in the manifest are removed, and cached folders for any other
    /// bundles stay in place.
    /// </summary>
    public static void NukeCacheCarefully(AssetBundleManifest manifest)
    {
        string[] bundles = manifest.GetAllAssetBundles();
        for (int i = 0; i < bundles.Length; ++i)
        {
            Hash128 hash = manifest.GetAssetBundleHash(bundles[i]);
            RemoveAssetBundleFromCache(bundles[i], hash);
        }
    }

    public static void NukeCache()
    {
        // Only subdirectories are deleted, so any loose files directly inside the Shared folder
        // remain.
        if (Directory.Exists(Application.persistentDataPath + "//UnityCache//Shared//"))
        {
            string[] directories = Directory.GetDirectories(Application.persistentDataPath + "//UnityCache//Shared//");
            foreach (string directory in directories)
            {
                if (Directory.Exists(directory))
                {
                    Directory.Delete(directory, true);
                }
            }
        }
        else 
        {
            DDebug.Log("Nothing to nuke");
        }
    }

    public static byte[] GetHash(string inputString)
    {
        HashAlgorithm algorithm = SHA1.Create();
        return algorithm.ComputeHash(Encoding.UTF8.GetBytes(inputString));
    }

    public static string GetHashString(string inputString)
    {
        StringBuilder sb = new StringBuilder();
        foreach (byte b in GetHash(inputString))
            sb.Append(b.ToString("x2"));
        return sb.ToString();
    }

    public static bool RemoveAssetBundleFromCache (string uniqueSceneNameFromBundle)
    {
        string path = null;
        // Only subfolders of persistentDataPath are searched, one after another, and the loop
        // stops at the first match. Files lying directly in persistentDataPath are never checked.
        foreach (DirectoryInfo folder in new DirectoryInfo(Application.persistentDataPath).GetDirectories())
        {
            path = FindDirectory(Application.persistentDataPath + "/" + folder.Name, uniqueSceneNameFromBundle);
            if (path != null)
            {
                break;
            }
        }

        if (path != null)
        {
            // The whole folder containing the matching file is deleted, including any other files
            // in it.
            Directory.Delete(path, true);
            DDebug.Log("Deleting path " + path);
            return true;
        }
        else
        {
            DDebug.Log("Unable to find bundle with '" + uniqueSceneNameFromBundle + "' name");
            return false;
        }


    }

    public static void PrintDirectory (string path)
    {
        DirectoryInfo sources = new DirectoryInfo(path);

        DirectoryInfo[] folders = sources.GetDirectories();
        FileInfo[] files = sources.GetFiles();
        foreach (FileInfo file in files)
        {
            DDebug.Log("FILE: " + file.Name, LogTags.assetBundles);
        }
        foreach (DirectoryInfo folder in folders)
        {
            string folderPath = path + "/" + folder.Name;
            DDebug.Log("DIRECTORY: " + folderPath, LogTags.assetBundles);
            PrintDirectory(folderPath);
        }

    }

    private static string FindDirectory(string path, string fileName)
    {
        DirectoryInfo sources = new DirectoryInfo(path);

        DirectoryInfo[] folders = sources.GetDirectories();
        FileInfo[] files = sources.GetFiles();
        // The search is depth-first: files in the current folder are checked before any subfolder.
        // Contains is a case-sensitive substring test, so "level" matches "level1.bundle".
        foreach (FileInfo file in files)
        {
            if (file.Name.Contains(fileName))
            {
                return path;
            }
        }
        foreach (DirectoryInfo folder in folders)
        {
            string directory = FindDirectory(path + "/" + folder.Name, fileName);
            if (directory != null)
            {
                return directory;
            }
        }
        return null;
    }
}
