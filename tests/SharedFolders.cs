/*
 * Lets tests use the program's backup folder and device folder as empty folders without losing
 * what was there. Building a SharedFolders instance copies every file of both folders into memory
 * and then deletes the folders. Dispose deletes whatever the test left and writes the saved files
 * back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace Vector.HardwareConfigurator.Tests
{
    /// <summary>
    /// DisableParallelization keeps tests in this collection from running at the same time as any
    /// other test.
    /// </summary>
    [CollectionDefinition("SharedFolders", DisableParallelization = true)]
    public class SharedFoldersCollection
    {
    }

    /// <summary>
    /// Keeps what the backup folder and the simulated devices' folder held before a test and puts
    /// it back afterwards, so a test begins from empty folders and leaves nothing of its own there.
    /// </summary>
    public sealed class SharedFolders : IDisposable
    {
        /// <summary>
        /// Falls back to CommonApplicationData when the common documents folder does not exist.
        /// </summary>
        public static readonly string BACKUP_ROOT = Path.Combine(
            Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments)) ? Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) : Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            @"Vector\Hardware Configuration\");

        /// <summary>
        /// SpecialFolderOption.Create makes the local application data folder if it is missing.
        /// </summary>
        public static readonly string DEVICE_FOLDER = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "EthInterfaceStandIn");

        /// <summary>
        /// Maps each folder to its files' full paths, bytes and last write times, or to null when
        /// the folder does not exist. Null and an empty map differ because Dispose recreates only
        /// folders that existed. This initializer runs before the constructor body, so the snapshot
        /// is taken before anything is deleted.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, (byte[], DateTime)>> mSnapshots = new[] { BACKUP_ROOT, DEVICE_FOLDER }.ToDictionary(
            folder => folder,
            folder => Directory.Exists(folder) ? Directory.GetFiles(folder, "*", SearchOption.AllDirectories).ToDictionary(f => f, f => (File.ReadAllBytes(f), File.GetLastWriteTime(f))) : null);

        public SharedFolders()
        {
            foreach (var folder in mSnapshots.Keys.Where(Directory.Exists))
            {
                Directory.Delete(folder, true);
            }
        }

        public void Dispose()
        {
            foreach (var (folder, files) in mSnapshots)
            {
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }

                if (files != null)
                {
                    // A folder that existed but was empty is recreated here even though the loop
                    // below adds nothing to it.
                    Directory.CreateDirectory(folder);
                }

                foreach (var (path, (bytes, writeTime)) in files ?? new Dictionary<string, (byte[], DateTime)>())
                {
                    // Recreates subfolders picked up by the recursive search.
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    File.WriteAllBytes(path, bytes);
                    // Set after the write, since WriteAllBytes leaves the current time.
                    File.SetLastWriteTime(path, writeTime);
                }
            }
        }
    }
}
