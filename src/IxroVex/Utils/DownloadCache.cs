/*
 * Caches downloaded files on disk under a base directory and keeps their metadata in a
 * tab-separated index file. Get maps each input string to a hashed local path and records the
 * access in an Entry. It also stores one Task per input in taskMap, so repeated or concurrent
 * requests share one download done by the caller-supplied function. LoadAsync rebuilds both maps
 * from the index and deletes expired files, CleanupAsync evicts the least recently used entries
 * when the total size is over the limit, and SaveAsync writes entryMap back to the index. entryMap
 * and taskMap are keyed by the same input string.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using IxroVex.TormeraServerAPI;
using jData;
using jData.media;
using log4net;
using Microsoft.Win32;
using BelsaTra.Utils;
using System.Collections.Concurrent;
using System.Net.Http;
using System.Reactive.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Web;
using System.Windows;
using IxroVex;
using log4net.Repository.Hierarchy;
using BelsaTra.RSControls;
using Task = System.Threading.Tasks.Task;

namespace IxroVex.Utils
{
public class DownloadCache
{
    /// <summary>
    /// Called with the cache key and the path to write to; Download passes a temporary path and
    /// counts the download as successful only if a file exists there afterwards, so the function
    /// signals failure by leaving no file.
    /// </summary>
    public delegate Task DownloadFuncAsync(string input, string localPath);
    
    private static readonly TimeSpan DEFAULT_EXPIRATION_INTERVAL = TimeSpan.FromDays(14);

    private readonly string baseDir;
    private readonly string indexFilePath;
    /// <summary>
    /// Enforced only by CleanupAsync; Get never evicts anything.
    /// </summary>
    private readonly int maxSizeMB;
    /// <summary>
    /// Compared with an entry's CreationTime when the index is loaded, not with its last access.
    /// </summary>
    private readonly TimeSpan expirationInterval;
    /// <summary>
    /// Per-input metadata that SaveAsync writes to the index and CleanupAsync ranks for eviction.
    /// </summary>
    private readonly ConcurrentDictionary<string, Entry> entryMap = new ConcurrentDictionary<string, Entry>();
    /// <summary>
    /// A completed task here lets Get return the path at once; a task whose result is null is kept
    /// like any other, so later Get calls for that input receive null until the maps are reset.
    /// </summary>
    private readonly ConcurrentDictionary<string, Task<string>> taskMap = new ConcurrentDictionary<string, Task<string>>();

    static ILog logger = LogManager.GetLogger(typeof(DownloadCache));

    public DownloadCache(string baseDir, int maxSizeMB = 3, TimeSpan? expirationInterval = null)
    {
        this.baseDir = baseDir;
        this.indexFilePath = Path.Combine(baseDir, "index.txt");
        this.maxSizeMB = maxSizeMB;
        this.expirationInterval = expirationInterval ?? DEFAULT_EXPIRATION_INTERVAL;
    }

    /// <summary>
    /// Empties only the in-memory maps; cached files and the index file on disk stay as they are.
    /// </summary>
    public void Clear()
    {
        entryMap.Clear();
        taskMap.Clear();
    }

    public async Task LoadAsync()
    {
        // Reset first so entries from an earlier load or from Get calls don't mix with the ones
        // read from disk.
        Clear();

        // No index file yet means an empty cache, not an error.
        if (!File.Exists(indexFilePath)) 
        {
            return;
        }

        using (var reader = new StreamReader(indexFilePath))
        {
            var content = await reader.ReadToEndAsync().ConfigureAwait(false);
            // The empty text after the final newline parses to null and is skipped; any trailing
            // '\r' left by WriteLineAsync stays on the last field, which long.Parse accepts as
            // trailing white space.
            foreach (var line in content.Split('\n'))
            {
                var entry = Entry.Parse(line);
                if (entry != null)
                {
                    if (entry.IsValid(expirationInterval))
                    {
                        // Seeding a finished task makes Get return this path without calling the
                        // download function.
                        taskMap[entry.Key] = Task.FromResult(entry.LocalPath);
                        // If the index lists a key twice, Update merges the later line into the
                        // first: the later LastAccess wins and counts add, e.g. 2 and 3 give 5.
                        entryMap.AddOrUpdate(entry.Key, _ => entry, (_, e) => e.Update(entry));
                    }
                    else
                    {
                        Console.WriteLine("removed too old: " + entry.LocalPath);
                        // File.Delete does nothing when the file is already gone, which is the
                        // case for entries rejected because their file is missing.
                        File.Delete(entry.LocalPath);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Tries the write up to three times, one second apart, and throws IOException after the third
    /// failure; exceptions other than IOException are not caught by TrySaveAsync and leave at once.
    /// </summary>
    public async Task SaveAsync()
    {
        int maxRetryCount = 3;
        for (int i = 0; i < maxRetryCount; i++)
        {
            if (await TrySaveAsync()) return; // ok
            await Task.Delay(1000); // retry
        }

        // give up 
        logger.ErrorFormat("Failed to save image cache data");
        throw new IOException("Failed to save image cache data");
    }
        
    private async Task<bool> TrySaveAsync()
    {
        try
        {
            // Created here so the index can be written even if no download has created the
            // directory yet.
            Directory.CreateDirectory(baseDir);

            // The whole index is rewritten each time, so entries no longer in entryMap disappear
            // from the file.
            using (var writer = new StreamWriter(indexFilePath))
            {
                foreach (var entry in entryMap.Values)
                {
                    await entry.WriteToAsync(writer).ConfigureAwait(false);
                }
            }

            return true;

        }
        catch (IOException ex)
        {
            // Returning false makes SaveAsync retry; the access details of the file and its
            // directory go to the debug log first.
            logger.WarnFormat("Failed to save image cache data: {0}", ex.Message);
            LogPathAccessInfo(indexFilePath);
            LogPathAccessInfo(baseDir);
            return false;
        }
    }

    /// <summary>
    /// Blank input gives null without touching the cache. The access time and count are updated on
    /// every call, even for files already cached, and CleanupAsync ranks entries by them.
    /// </summary>
    public async Task<string> Get(string input, DownloadFuncAsync downloadFuncAsync)
    {
        if (string.IsNullOrWhiteSpace(input)) 
        {
            return null;
        }

        // Computing the path also creates its subdirectory, so this can throw before any entry is
        // added.
        var localPath = MapToLocalPath(input, baseDir);
        var entry = entryMap.GetOrAdd(input, _ => new Entry(input, localPath));
        entry.Accessed();
        var task = taskMap.GetOrAdd(input, _ => Download(entry, downloadFuncAsync));
        return await task.ConfigureAwait(false);
    }

    /// <summary>
    /// The first two characters of the input's hash name a subdirectory and the hash names the
    /// file, e.g. a hash starting "a3" gives baseDir\a3\&lt;hash&gt;.jpg; the extension is .jpg
    /// whatever the content.
    /// </summary>
    private string MapToLocalPath(string uri, string baseDir)
    {
        var hash = GenUtils.CalculateMD5Hash(uri);
        var firstTwoChars = hash.Substring(0, 2);
        var partDir = $"{baseDir}\\{firstTwoChars}";

            // if need be create directory for 
        try
        {
            Directory.CreateDirectory(partDir);
        }
        catch (Exception e)
        {
            LogPathAccessInfo(partDir);
            LogPathAccessInfo(baseDir);
            throw e;
        }

        var localPath = $"{partDir}\\{hash}.jpg";
        return localPath;
    }

    /// <summary>
    /// Evicts entries by oldest LastAccess, ties broken by fewer accesses, until the summed size is
    /// no longer above maxSizeMB, then saves the index. With the 3 MB default, at 3.5 MB removing a
    /// 0.8 MB oldest entry leaves 2.7 MB and the loop stops.
    /// </summary>
    public async Task CleanupAsync()
    {
        // Entries still downloading or failed count as zero, since Size is set only after a
        // successful download.
        var currentMB = ToMB(entryMap.Values.Select(f => f.Size).Sum());
        // Under the limit nothing is removed and the index is not rewritten.
        if (currentMB < maxSizeMB) return;  // ok

        // sort by access and create a queue to start deleting
        var orderedEntries = new Queue<Entry>((from e in entryMap.Values orderby e.LastAccess, e.AccessCount select e).ToList());

        // delete until size below maxSize
        while (currentMB > maxSizeMB && orderedEntries.Count > 0)
        {
            var e = orderedEntries.Dequeue();
            // Size is subtracted only for entries removed by this call; one already removed
            // elsewhere is skipped.
            if (TryRemoveEntry(e))
            {
                currentMB -= ToMB(e.Size);
            }
        }

        // write to index file 
        await SaveAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// Removes the entry from both maps and deletes its file; false means another caller removed it
    /// first or the delete threw.
    /// </summary>
    private bool TryRemoveEntry(Entry e)
    {
        try
        {
            Entry entry;
            // TryRemove succeeds for only one caller, so concurrent removals of the same key don't
            // both delete and count it.
            if (entryMap.TryRemove(e.Key, out entry))
            {
                File.Delete(e.LocalPath);
                Task<string> task;
                taskMap.TryRemove(e.Key, out task);
                logger.DebugFormat("Removed from cache: {0} (AccessCount={1}, LastAccess={2}", e.Key, e.AccessCount, e.LastAccess);
                return true;
            }

        }
        catch (Exception ex)
        {
            logger.WarnFormat("Failed to delete: {0} from {1}", e.Key, e.LocalPath);
        }

        return false;
    }

    private double ToMB(long size)
    {
        // Binary megabytes, e.g. 3145728 bytes gives 3.0.
        return size / 1024.0 / 1024.0;
    }

    /// <summary>
    /// Downloads into localPath + "_" and moves the file into place only after the function
    /// returns, so a partly written file never sits at the cached path. The old file is deleted
    /// first because File.Move fails when the target exists. Returns null when the function throws
    /// or creates no file.
    /// </summary>
    private static async Task<string> Download(Entry entry, DownloadFuncAsync downloadFuncAsync)
    {
        try
        {
            string localPath = entry.LocalPath;
            if (File.Exists(localPath))
            {
                File.Delete(localPath);
            }

            string tempPath = localPath + "_";
            await downloadFuncAsync(entry.Key, tempPath).ConfigureAwait(false);

            if (File.Exists(tempPath))
            {
                File.Move(tempPath, localPath);
                entry.LocalPath = localPath;
                // This size feeds the total that CleanupAsync compares with the limit.
                entry.Size = new FileInfo(localPath).Length;
                return localPath;
            }
        }
        catch (Exception ex)
        {
            logger.ErrorFormat("download failed for {0}: {1}", entry.Key, ex.Message);
        }

        return null;
    }

    private static string GetLocalPath(string input)
    {
        return @"D:\Temp\" + input + ".png";
    }

    /// <summary>
    /// Logs existence, read-only flag, owner and access rules of the path at debug level to explain
    /// a failed file operation; errors while reading the access control list are ignored.
    /// </summary>
    private static void LogPathAccessInfo(string path)
    {
        logger.Debug("Path: " + path);
        logger.Debug("IsFile: " + File.Exists(path));
        logger.Debug("IsDirectory: " + Directory.Exists(path));
        logger.Debug("IsReadOnly: " + new FileInfo(path).IsReadOnly);

        try
        {
            var accountType = typeof(NTAccount);
            var security = File.GetAccessControl(path);
            logger.Debug("Owner: " + security.GetOwner(accountType));
            var rules = security.GetAccessRules(true, true, typeof(NTAccount));
            foreach (FileSystemAccessRule rule in rules)
            {
                logger.Debug(string.Format("ACE: {0} | {1} | {2} | IsInherited={3}",
                    rule.AccessControlType, rule.FileSystemRights, rule.IdentityReference, rule.IsInherited));
            }
        }
        catch (Exception)
        {
        }
    }
    
    /// <summary>
    /// One cached file's metadata and its line in the index; Accessed and Update lock the instance
    /// while changing LastAccess and AccessCount.
    /// </summary>
    class Entry
    {
        internal string Key;
        internal string LocalPath;
        internal DateTime CreationTime;
        internal DateTime LastAccess;
        internal int AccessCount;
        internal long Size;


        /// <summary>
        /// Reads the six fields in the order WriteToAsync writes them; any other field count or an
        /// unparsable value gives null.
        /// </summary>
        internal static Entry Parse(string line)
        {
            var f = line.Split('\t');
            if (f.Length != 6)
                return null;

            var entry = new Entry();
            var j = 0;
            try 
            {
                entry.Key = f[j++];
                entry.LocalPath = f[j++];
                entry.CreationTime = DateTime.Parse(f[j++]);
                entry.LastAccess = DateTime.Parse(f[j++]);
                entry.AccessCount = int.Parse(f[j++]);
                entry.Size = long.Parse(f[j++]);

                return entry;
            }
            catch (Exception e)
            {
                logger.WarnFormat("Failed to parse line: " + line);
                return null;
            }
        }

        /// <summary>
        /// Dates are written with second precision, so fractions of a second are lost across a save
        /// and reload.
        /// </summary>
        internal Task WriteToAsync(StreamWriter f)
        {
            return f.WriteLineAsync($"{Key}\t{LocalPath}\t{CreationTime.ToString("yyyy-MM-dd HH:mm:ss")}\t{LastAccess.ToString("yyyy-MM-dd HH:mm:ss")}\t{AccessCount}\t{Size}");
        }

        /// <summary>
        /// Returns this so it can serve as the AddOrUpdate result.
        /// </summary>
        internal Entry Update(Entry other)
        {
            lock (this)
            {
                LastAccess = LastAccess >= other.LastAccess ? LastAccess : other.LastAccess;
                AccessCount += other.AccessCount;
            }
            return this;
        }

        /// <summary>
        /// Starts with zero accesses and zero size; Get's Accessed call then makes the count 1 and
        /// Download sets the size.
        /// </summary>
        internal Entry(string key, string localPath)
        {
            Key = key;
            LocalPath = localPath;
            CreationTime = DateTime.Now;
            LastAccess = CreationTime;
        }

        /// <summary>
        /// With the 14-day default, an entry created 15 days ago is invalid even if it was accessed
        /// yesterday.
        /// </summary>
        internal bool IsValid(TimeSpan expirationInterval)
        {
            if (!File.Exists(LocalPath))
            {
                return false;
            }

            var age = DateTime.Now - CreationTime;
            if (age > expirationInterval)
            {
                return false;
            }
            return true;
        }

        internal void Accessed()
        {
            lock (this)
            {
                LastAccess = DateTime.Now;
                AccessCount++;
            }
        }

        private Entry()
        {
            // used for parse
        }

    }

}
}
