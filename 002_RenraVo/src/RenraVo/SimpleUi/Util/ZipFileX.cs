/*
 * A zip archive (.holo, .zip) used like a folder, and the entries inside it used like files and
 * sub folders. The archive itself has entryPath "", an entry its path inside the archive
 * ("res/slides.json"); its FileX path is archive path + "/" + entry path. Reads extract into
 * memory, writes update the entry and save the archive (DotNetZip).
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Ionic.Zip;

namespace RenraVo.SimpleUi.Util
{
    public class ZipFileX : FileX
    {
        private static readonly object zipLock = new object();
        private string archivePath;
        private string entryPath;

        private ZipFileX(string archivePath, string entryPath) : base(entryPath.Length == 0 ? archivePath : archivePath + "/" + entryPath, false)
        {
            this.archivePath = archivePath;
            this.entryPath = entryPath;
        }

        /// <summary> A ZipFileX for an existing zip archive, otherwise the given file itself. </summary>
        public static FileX getAsZipFileIfPossible(FileX file)
        {
            if (file == null || file is ZipFileX || !file.isFile()) return file;
            try {
                return ZipFile.IsZipFile(file.path, false) ? new ZipFileX(file.path, "") : file;
            } catch (Exception e) {
                Log.e("Could not check whether " + file + " is a zip", e);
                return file;
            }
        }

        private bool isArchive {
            get { return entryPath.Length == 0; }
        }

        private T withArchive<T>(Func<ZipFile, T> action)
        {
            lock (zipLock) {
                using (var zip = ZipFile.Read(archivePath)) {
                    return action(zip);
                }
            }
        }

        private static string normalize(string entryName)
        {
            return entryName.Replace('\\', '/').TrimEnd('/');
        }

        private ZipEntry getFileEntry(ZipFile zip)
        {
            return zip.Entries.FirstOrDefault(e => !e.IsDirectory && normalize(e.FileName) == entryPath);
        }

        private bool hasEntriesBelow(ZipFile zip)
        {
            string prefix = isArchive ? "" : entryPath + "/";
            return zip.Entries.Any(e => normalize(e.FileName) + "/" != prefix && (e.FileName.Replace('\\', '/')).StartsWith(prefix));
        }

        public override bool exists {
            get {
                if (!File.Exists(archivePath)) return false;
                return isArchive || withArchive(zip => getFileEntry(zip) != null || hasEntriesBelow(zip)
                    || zip.Entries.Any(e => e.IsDirectory && normalize(e.FileName) == entryPath));
            }
        }

        public override bool isDirectory()
        {
            if (!File.Exists(archivePath)) return false;
            return isArchive || withArchive(zip => getFileEntry(zip) == null && (hasEntriesBelow(zip)
                || zip.Entries.Any(e => e.IsDirectory && normalize(e.FileName) == entryPath)));
        }

        public override bool isFile()
        {
            return !isArchive && File.Exists(archivePath) && withArchive(zip => getFileEntry(zip) != null);
        }

        public override List<FileX> getChildren()
        {
            if (!isDirectory()) {
                Log.e("Cant return children for non existing folder=" + this);
                return null;
            }
            string prefix = isArchive ? "" : entryPath + "/";
            return withArchive(zip => {
                var dirs = new List<string>();
                var files = new List<string>();
                foreach (var e in zip.Entries) {
                    string name = e.FileName.Replace('\\', '/');
                    if (!name.StartsWith(prefix) || name.Length <= prefix.Length) continue;
                    string rest = name.Substring(prefix.Length);
                    int slash = rest.IndexOf('/');
                    var list = slash >= 0 ? dirs : (e.IsDirectory ? dirs : files);
                    string child = slash >= 0 ? rest.Substring(0, slash) : rest;
                    if (!list.Contains(child)) list.Add(child);
                }
                return dirs.Concat(files.Where(f => !dirs.Contains(f)))
                    .Select(c => (FileX)new ZipFileX(archivePath, prefix + c)).ToList();
            });
        }

        public override FileX getChild(string childName, bool warnIfNotExists = true)
        {
            string name = childName.Replace('\\', '/');
            while (name.StartsWith("/") || name.StartsWith("./")) {
                name = name.Substring(name.StartsWith("/") ? 1 : 2);
            }
            name = normalize(name);
            return new ZipFileX(archivePath, isArchive ? name : entryPath + "/" + name);
        }

        public override FileX parentDir {
            get {
                if (isArchive) return base.parentDir;
                int slash = entryPath.LastIndexOf('/');
                return new ZipFileX(archivePath, slash < 0 ? "" : entryPath.Substring(0, slash));
            }
        }

        public override string getFileName()
        {
            return isArchive ? base.getFileName() : entryPath.Substring(entryPath.LastIndexOf('/') + 1);
        }

        public override string GetFileNameWithoutExtension()
        {
            return isArchive || isDirectory() ? getFileName() : Path.GetFileNameWithoutExtension(getFileName());
        }

        public override long sizeInBytes {
            get {
                if (isArchive) return base.sizeInBytes;
                return withArchive(zip => {
                    var entry = getFileEntry(zip);
                    return entry == null ? 0 : entry.UncompressedSize;
                });
            }
        }

        public override byte[] readAllBytes()
        {
            if (isArchive) return base.readAllBytes();
            if (!File.Exists(archivePath)) return null;
            return withArchive(zip => {
                var entry = getFileEntry(zip);
                if (entry == null) return null;
                using (var output = new MemoryStream()) {
                    entry.Extract(output);
                    return output.ToArray();
                }
            });
        }

        public override string readAllText()
        {
            if (isArchive) return base.readAllText();
            var bytes = readAllBytes();
            if (bytes == null) return null;
            using (var reader = new StreamReader(new MemoryStream(bytes), Encoding.UTF8, true)) {
                return reader.ReadToEnd();
            }
        }

        public override T loadJsonFile<T>()
        {
            if (isArchive) return base.loadJsonFile<T>();
            var text = readAllText();
            if (text == null) return null;
            try {
                return JsonHelper.newDefaultReader().Read<T>(text);
            } catch (Exception e) {
                Log.e("Could not read " + typeof(T).Name + " from " + this, e);
                return null;
            }
        }

        public override Stream getFileStream()
        {
            if (isArchive) return base.getFileStream();
            var bytes = readAllBytes();
            if (bytes == null) throw new FileNotFoundException("No entry " + entryPath + " in " + archivePath);
            return new MemoryStream(bytes, false);
        }

        private bool writeEntry(byte[] bytes)
        {
            if (isArchive) throw Log.e("Can't write into the archive itself, use a child: " + this);
            return withArchive(zip => {
                zip.UpdateEntry(entryPath, bytes);
                zip.Save();
                return true;
            });
        }

        public override bool saveTextToFile(string textToSave)
        {
            if (isArchive) return base.saveTextToFile(textToSave);
            if (textToSave.isNullOrEmpty()) {
                Log.e("saveTextToFile: passed text was empty");
                return false;
            }
            return writeEntry(Encoding.UTF8.GetBytes(textToSave));
        }

        public override void saveToJsonFile(object x)
        {
            if (isArchive) {
                base.saveToJsonFile(x);
                return;
            }
            writeEntry(Encoding.UTF8.GetBytes(JsonHelper.newDefaultWriter().Write(x)));
        }

        public override bool saveStream(Stream stream)
        {
            if (isArchive) return base.saveStream(stream);
            using (var bytes = new MemoryStream()) {
                stream.CopyTo(bytes);
                return writeEntry(bytes.ToArray());
            }
        }

        public override bool createDir()
        {
            if (isArchive || exists) return false;
            return withArchive(zip => {
                zip.AddDirectoryByName(entryPath);
                zip.Save();
                return true;
            });
        }

        public override bool delete(bool forceDelete = false)
        {
            if (isArchive) return base.delete(forceDelete);
            return withArchive(zip => {
                var toRemove = zip.Entries.Where(e => normalize(e.FileName) == entryPath
                    || e.FileName.Replace('\\', '/').StartsWith(entryPath + "/")).ToList();
                if (toRemove.Count == 0) return false;
                zip.RemoveEntries(toRemove);
                zip.Save();
                return true;
            });
        }

        /// <summary> Inside the same archive the entry is renamed; anywhere else its bytes are written there and the entry is removed. </summary>
        public override bool moveTo(FileX newDestination, bool overrideExistingFile = false)
        {
            if (isArchive) return base.moveTo(newDestination, overrideExistingFile);
            if (!isFile()) {
                Log.e("Can't move NON-existing file " + this + " to new destination " + newDestination + "!");
                return false;
            }
            if (!overrideExistingFile && newDestination.exists) {
                Log.e("Can't move file " + this + ", at new destination " + newDestination + " there is already a file!");
                return false;
            }
            var target = newDestination as ZipFileX;
            if (target != null && target.archivePath == archivePath && !target.isArchive) {
                withArchive(zip => {
                    if (zip.ContainsEntry(target.entryPath)) zip.RemoveEntry(target.entryPath);
                    getFileEntry(zip).FileName = target.entryPath;
                    zip.Save();
                    return true;
                });
            } else {
                using (var stream = new MemoryStream(readAllBytes())) {
                    if (!newDestination.saveStream(stream)) return false;
                }
                delete();
                if (target == null) {
                    Log.e("Moved " + this + " out of its archive to " + newDestination + ", keep using the destination");
                    return true;
                }
            }
            archivePath = target.archivePath;
            entryPath = target.entryPath;
            path = target.path;
            return true;
        }
    }
}
