/*
 * Applies an extracted update by reading the game executable's path from update.txt, stopping
 * processes with that executable's name, copying the folder's files into the executable's
 * directory, deleting the folder and relaunching the game.
 */
using System;
using System.IO;
using System.Diagnostics;

class Updater
{
    static void Main(string[] args)
    {
        if (args.Length != 1)
        {
            Console.WriteLine("Usage: Updater.exe <extracted_update_folder>");
            return;
        }

        string updateFolder = args[0];
        // The file's whole text is taken as the path, and this read sits outside the try.
        string exePath = File.ReadAllText(Path.Combine(updateFolder, "update.txt"));
        string installDir = Path.GetDirectoryName(exePath);

        try
        {
            // Kill the original game process
            foreach (var p in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(exePath)))
            {
                p.Kill();
                // Waiting for exit frees the game's files before they are overwritten.
                p.WaitForExit();
            }

            // Copy files (overwrite)
            foreach (var file in Directory.GetFiles(updateFolder, "*", SearchOption.AllDirectories))
            {
                string relativePath = Path.GetRelativePath(updateFolder, file);
                // For example, the file data\a.bin in the update folder goes to data\a.bin under
                // installDir, and update.txt is copied too.
                string destPath = Path.Combine(installDir, relativePath);
                string destDir = Path.GetDirectoryName(destPath);

                if (!Directory.Exists(destDir))
                {
                    Directory.CreateDirectory(destDir);
                }

                File.Copy(file, destPath, true);
            }

            // Clean up the temporary update folder
            Directory.Delete(updateFolder, true);

            // Launch the updated game
            Process.Start(exePath);
        }
        catch (Exception ex)
        {
            Console.WriteLine("Error during update: " + ex.Message);
        }
    }
}
