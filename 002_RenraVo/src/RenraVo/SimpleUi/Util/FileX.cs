/*
 * Wraps a file-system path with helpers to read, write JSON, hash, move, copy, delete and list
 * child entries. A path under the app's persistent data folder is stored relative to that folder.
 * The path getter rebuilds the full path on every read, so a saved value stays usable if the
 * folder's location changes. Most operations go through path, the cached fileInfos, or static File
 * and Directory calls. getChildren feeds the recursive walks that delete, hash and filter. A save
 * onto an existing JSON file writes a temporary sibling first and then moves it over the original.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using ExifLib;
using JsonFx.Json;
using UnityEngine;

namespace RenraVo.SimpleUi.Util {
[Serializable]
	public class FileX {
        
		/// <summary>
		/// Cached FileInfo. fileInfos rebuilds it whenever path no longer matches the path it was
		/// created from.
		/// </summary>
		private FileInfo _fileInfo;
		/// <summary>
		/// Together with _md5Hash, this forms a hash cache. The cache holds only while the file's
		/// last write time equals this value and the offset asked for equals _md5HashOffset.
		/// </summary>
		private DateTime _timeWhenLastMd5Calced = new DateTime();
		private byte[] _md5Hash;
		private int _md5HashOffset;
		/// <summary>
		/// Holds either the path as given, or only the part after the persistent data folder when
		/// isInsidePersistentDataPath is true. Only these two fields are serialized.
		/// </summary>
		public string _path;
		public bool isInsidePersistentDataPath = false;
		
		public FileX(string path, bool warnIfNotExists=true) {
			
			// An invalid path is only logged here. The path setter still throws on a null or empty
			// value.
			if (!isValidPath(path)){
				Log.e("Invalid path string: "+path);
			}
			this.path = path;
		}

		[Obsolete("Use fileX.getChild(..) instead")]
		public FileX(FileX directory, string path, bool warnIfNotExists=true) {
			init(directory, path, warnIfNotExists);
		}

		[Obsolete("Only used for serialization", true)]
		public FileX() {}

		[Obsolete("Only used for serialization", true)]
		public FileX(SerializationInfo info, StreamingContext context) {
			// Reads the stored fields directly instead of using the setter, so a relative _path is
			// kept exactly as it was saved.
			this.isInsidePersistentDataPath = (bool)info.GetValue("isInsidePersistentDataPath", typeof(bool));
			this._path = (string)info.GetValue("_path", typeof(string));
		}

		[JsonIgnore][Newtonsoft.Json.JsonIgnore]
		public string path {
			get {
				if (isInsidePersistentDataPath) {
					// This is to fix the bug where the persistentpath of the app changes with each update!
					return fixSlashes(IO.persistentDataPath + this._path);
				} else {
					return this._path;
				}
			}
			set {
				if (value == null) {
					throw new Exception("Passed path was null");
				}
				if (value.Length == 0) {
					throw new Exception("Passed path was empty");
				}
				string correctPath = fixSlashes(value);
				var fullPath = fixSlashes(Path.GetFullPath(correctPath));
				// The full path is used only to test the prefix. The stored value is cut from the
				// slash-fixed input. For example, "/data/app/saves/a.json" stores "/saves/a.json",
				// and its leading slash lets the getter simply concatenate.
				if (fullPath.StartsWith(IO.persistentDataPath)) {
					
					this.isInsidePersistentDataPath = true;
					
					// Save the path without this part
					this._path = correctPath.Substring(IO.persistentDataPath.Length);
				} else {
					this.isInsidePersistentDataPath = false;
					this._path = correctPath;
				}
			}
		}

		/// <summary>
		/// Comparison for List.Sort that orders entries oldest first by last write time.
		/// </summary>
		public static int compareBylastModified(FileX a, FileX b) {
			return a.lastModifiedUtc.CompareTo(b.lastModifiedUtc);
		}

		private bool isZipFileX() {
			return this is ZipFileX;
		}
	
		private void init(FileX directory, string path, bool warnIfNotExists){

			if (directory == null) {
				throw new Exception("Passed directory was null");
			}
			if (directory.isFile()) {
				throw new Exception("The passed directorypath was a file, not a directory! Path: "+directory.ToString());
			}
			if (path==null) {
				throw new Exception("Passed path was null");
			}
			if (path.Length == 0) {
				throw new Exception("Passed path was empty");
			}
			// Each of "/", "\\" and "./" is stripped once, in this order, so Path.Combine does not
			// treat the child as rooted and drop the directory. For example, "/./x" becomes "x".
			if (path.StartsWith("/")) {
				path = path.Substring(1);
			}
			if (path.StartsWith("\\")) {
				path = path.Substring(1);
			}
			if (path.StartsWith("./")) {
				path = path.Substring(2);
			}

			this.path = Path.Combine(directory.path, path);
			
			// GetInvalidFileNameChars includes the directory separator. So a nested child such as
			// "sub/file" logs an error here unless it already exists. The error is never thrown.
			if (!isValidFileName(path) && !exists){
				Log.e("Invalid chars in file name: "+path+" (directory="+directory+")");
			}
		}
		
		/// <summary>
		/// Returns a flat list of the matching files from the whole tree. Directories themselves
		/// are never passed to the filter or added.
		/// </summary>
		public List<FileX> filterDirFilesRecursivley(Func<FileX, bool> filter) {

			if (!this.isDirectory()) {
				Log.e("filterDirFilesRecursivley can only be called on folders");
				return null;
			}
			
			var files = new List<FileX>();
			var children = this.getChildren();
			foreach (var child in children) {
				if (child.isDirectory()) {
					files.AddRange(child.filterDirFilesRecursivley(filter));
				}else {
					if(filter(child)) {
						files.Add(child);
					}
				}
			}

			return files;
		}

		public static bool isValidFileName(string fileName) {
			string invalidChars = new string(System.IO.Path.GetInvalidFileNameChars ());
			foreach (char c in fileName) {
				if (invalidChars.IndexOf(c)>=0){
					return false;
				}
			}
			return true;
		}

		public static bool isValidPath(string fileName) {
			// Returns false for null or empty input before checking characters.
			if (fileName.isNullOrEmpty()){
				return false;
			}
			string invalidChars = new string(Path.GetInvalidPathChars());
			foreach (char c in fileName) {
				if (invalidChars.IndexOf(c)>=0){
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Pairs with the serialization constructor and writes the raw _path. A persistent-relative
		/// path therefore stays relative when the object is restored.
		/// </summary>
		public void GetObjectData (SerializationInfo info, StreamingContext context)
		{
			info.AddValue("isInsidePersistentDataPath", this.isInsidePersistentDataPath, typeof(bool));
			info.AddValue("_path", this._path, typeof(string));
		}

		/**
   		 * change Win backslashes to unix slashes
   		 */
		public static string fixSlashes(string pathWithBackslashes){
			return pathWithBackslashes.Replace("\\", "/");
		}
		
		public static bool Exists(string path){
			return File.Exists(path) || Directory.Exists(path);
		}
		
		public static byte[] ReadAllBytes(string path) {
			return File.ReadAllBytes(path);
		}

		/// <summary>
		/// Returns null for a missing file instead of throwing. readAllText does the same.
		/// </summary>
		public virtual byte[] readAllBytes(){
			if (!exists) {
				return null;
			}
			return ReadAllBytes(path);
		}

		public virtual string readAllText(){
			if (!exists) {
				return null;
			}
			return File.ReadAllText(path);
		}

		public virtual T loadJsonFile<T>() where T : class {
			return _loadJsonFile<T>();
		}

		[Obsolete("Only obsolete to supress obsoletion of IO.loadJsonFile")]
		T _loadJsonFile<T>() where T : class {
			return IO.loadJsonFile<T>(this);
		}

		/// <summary>
		/// Reports whether the path exists after writing. Exceptions from the write itself are not
		/// caught.
		/// </summary>
		public static bool WriteAllBytes(string path, byte[] bytes){
			File.WriteAllBytes(path, bytes);
			return FileX.Exists(path);
		}

		/// <summary>
		/// Compared against extension, which is lowercase and has no dot. Pass "png", not ".PNG".
		/// The first match follows getChildren order, which lists directories before files.
		/// </summary>
		public FileX findFirstChildOfType(string fileType) {
			var children = this.getChildren();
			foreach (var child in children) {
				if (child.extension == fileType) {
					return child;
				}
			}

			return null;
		}

		/// <summary>
		/// Throws for a file and returns null for a missing path. An IO error while listing keeps
		/// whatever entries were already added.
		/// </summary>
		public virtual List<FileX> getChildren() {
			if (isFile()) {
				throw new Exception("Can't get children of a file!");
			}
			if (!exists) {
				Log.e("Cant return children for non existing folder="+this);
				return null;
			}
			var children = new List<FileX>();
			try {
				var dirs = Directory.GetDirectories(path);
				foreach (var dir in dirs) {
					children.Add(new FileX(dir));
				}

				var files = Directory.GetFiles(path);
				foreach (var file in files) {
					children.Add(new FileX(file));
				}
			} catch (SystemException) {
				// The Directory might not be uptodate
			}

			return children;
		}

		/// <summary>
		/// forceDelete resets the file's attributes to Normal before deleting, which clears
		/// read-only and similar flags. A directory has its children deleted first, each with
		/// force, and then the directory itself. Any exception is logged and the method returns
		/// false.
		/// </summary>
		public virtual bool delete(bool forceDelete=false){
			try {
				if (this.isFile()) {
					if (forceDelete) {
						File.SetAttributes(path, FileAttributes.Normal);
					}
					File.Delete(path);
					return true;
				} else{
					return deleteDirectory();
				}
			} catch (Exception e) {
				Log.e(e);
			}
			return false;
		}

		bool deleteDirectory(){
			var children = getChildren();
			if (children != null) {
				foreach (var child in children) {
					child.delete(true);
				}
			}
			return deleteDirectory(path);
		}

		/// <summary>
		/// Returns false when nothing exists at the path. It returns true only if the path is gone
		/// after the recursive delete.
		/// </summary>
		static bool deleteDirectory(string path){
			try {
				if(!FileX.Exists(path)){
					return false;
				}
				Directory.Delete(path, true);
				return !FileX.Exists(path);
			} catch (Exception e) {
				Log.e(e);
			}
			return false;
		}

		public bool renameFile(string newFileName, bool overrideExistingFile=false){
			// The target is a sibling in the same parent directory, so newFileName is a single
			// name.
			return this.moveTo(parentDir.getChild(newFileName,false), overrideExistingFile);
		}

		public virtual bool moveTo(FileX newDestination, bool overrideExistingFile=false) {
			if (!exists){
				Log.e("Can't move NON-existing file "+this+" to new destination "+newDestination+"!");
				return false;
			}
			
			// When the destination exists and override is off, nothing is touched.
			if (!overrideExistingFile && newDestination.exists) {
				Log.e("Can't move file "+this+", at new destination "+newDestination+" there is already a file!");
				return false;
			}

			try {
				// Directory.Move throws if the destination already exists. That exception is
				// caught below and the method returns false.
				if (this.isDirectory()) {
					Directory.Move(path, newDestination.path);
				}
				else {
					if (newDestination.exists) {
						this.ReplaceFileAt(newDestination);
					}
					else {
						fileInfos.MoveTo(newDestination.path);
					}
				}
			} catch (Exception e) {
				Log.e(new Exception("MoveTo failed! current path="+this+", new path="+newDestination, e));
				return false;
			}

			GC.Collect();

			// On success this instance is pointed at the new location, so later calls act on the
			// moved file.
			path = newDestination.path;

			return exists;
		}

		/// <summary>
		/// Replace moves this file onto the target and keeps the old target as
		/// "&lt;target&gt;_backup". The backup is deleted only if the target's new size equals this
		/// file's size before the move. For example, a 2048-byte source that leaves a 2048-byte
		/// target deletes the backup.
		/// </summary>
		private void ReplaceFileAt(FileX fileToReplace) {
			long origSize = this.sizeInBytes;
			string backupPath = fileToReplace.path + "_backup";
			this.fileInfos.Replace(fileToReplace.path, backupPath);
			if (fileToReplace.sizeInBytes == origSize) {
				File.Delete(backupPath);
			}
			else {
				Log.e("Will not delete orig. backup after replacing " + fileToReplace);
			}
		}

		public bool copyTo(FileX newDestination, bool overrideExistingFile=false) {
			// Returns false without copying when the destination exists and override is off.
			// Otherwise the result requires both files (or every file of a folder) to exist afterwards.
			if (!overrideExistingFile && newDestination.exists) {
				return false;
			}
			if (IsDirectory(path)) { // a folder is copied with its content (as moveTo moves one); an archive stays one file
				newDestination.createDirIfNeeded();
				bool copiedAll = true;
				foreach (var child in getChildren()) copiedAll &= child.copyTo(new FileX(newDestination, child.getFileName(), false), overrideExistingFile);
				return copiedAll;
			}

			fileInfos.CopyTo(newDestination.path, overrideExistingFile);

			GC.Collect();

			return exists && newDestination.exists;
		}

		[JsonIgnore][Newtonsoft.Json.JsonIgnore]
		public DateTime lastAccessUtcAt {
			get { return fileInfos.LastAccessTimeUtc;}
		}

		[JsonIgnore][Newtonsoft.Json.JsonIgnore]
		public DateTime createdUtcAt {
			get { return fileInfos.CreationTimeUtc;}
		}

		[JsonIgnore][Newtonsoft.Json.JsonIgnore]
		public DateTime lastModifiedUtc {
			get { 
				// Asks the file system on every call instead of reading the cached FileInfo, whose
				// values can be stale after the first access.
				return File.GetLastWriteTimeUtc(path);
			}
		}

		[JsonIgnore][Newtonsoft.Json.JsonIgnore]
		public virtual long sizeInBytes {
			get { return fileInfos.Length; }
		}

		[JsonIgnore][Newtonsoft.Json.JsonIgnore]
		public FileInfo fileInfos {
			get {
				if (_fileInfo == null || _fileInfo.ToString()!=this.path){
					_fileInfo = new FileInfo(path);
				}
				return _fileInfo;
			}
		}

		/// <summary>
		/// Reads the EXIF original capture time and converts it to UTC. ToUniversalTime treats an
		/// unspecified kind as local time. A file without that tag, or any exception, such as a file
		/// without EXIF data, falls back to the creation time.
		/// </summary>
		public DateTime getPhotoTakenTimeUtc() {

			try {
				var file = this;
				var reader = new ExifReader(file.getFullPath());
				DateTime date;
				bool found = reader.GetTagValue(ExifTags.DateTimeOriginal, out date);
				reader.Dispose();
				return found ? date.ToUniversalTime() : this.createdUtcAt;
			}
			catch (Exception) {
				return this.createdUtcAt;
			}
		}

		public string getMd5HashString(int offset = -1) {
			byte[] hash = this.getMd5Hash(offset);
			return hash.convertHexBytesToString();
		}

		/// <summary>
		/// A directory combines each child's hash in getChildren order, starting from an empty
		/// array, so an empty directory gives zero bytes. The offset is not passed down to
		/// children.
		/// </summary>
		public byte[] getMd5Hash(int offset = -1) {
			if (isDirectory()) {
				byte[] hash = new byte[0];
				var children = this.getChildren();
				foreach (var child in children) {
					hash= CollectionExtensions.combineWith(hash, child.getMd5Hash());	
				}
				return hash;
			}
			return getMd5HashOfFile(offset);
		}

		private byte[] getMd5HashOfFile(int offset) {
			using (var md5 = MD5.Create()) {
				// A changed last write time or offset drops the cached hash. An unchanged file reuses
				// it, although the stream is still opened.
				if (!_timeWhenLastMd5Calced.Equals(this.getLastEditedTimeUtc()) || _md5HashOffset != offset) {
					_md5Hash = null;
				}
				using (var stream = this.getFileStream()) {
					if (offset > 0) {
						// An offset skips leading bytes. For example, offset 10 hashes from byte
						// index 10 onward. Zero or a negative value hashes the whole file.
						stream.Position = offset;
					}
					if (_md5Hash == null) {
						_timeWhenLastMd5Calced = this.getLastEditedTimeUtc();
						_md5HashOffset = offset;
						_md5Hash = md5.ComputeHash(stream);
					}
					return _md5Hash;
				}
			}
		}

		public DateTime getLastEditedTimeUtc() {
			return System.IO.File.GetLastWriteTimeUtc(this.path);
		}

		public DateTime getCreationTimeUtc() {
			return System.IO.File.GetCreationTimeUtc(this.path);
		}

		[JsonIgnore][Newtonsoft.Json.JsonIgnore]
		public virtual FileX parentDir {
			get {
				try {
					// Any failure, such as a root path whose Directory is null, makes this return
					// null.
					return new FileX(fileInfos.Directory.ToString(),false);
				}
				catch (Exception) {
					return null;
				}
			}
		}
		
		[Obsolete("Use .extension instead")][JsonIgnore][Newtonsoft.Json.JsonIgnore]
		public string type {
			get { return extension; }
		}
		
		[JsonIgnore][Newtonsoft.Json.JsonIgnore]
		public virtual string extension {
			get {
				// For example, "Photo.JPG" gives "jpg" and a name without an extension gives "".
				var extension = Path.GetExtension(this.path).ToLower();
				if (extension.StartsWith(".")) {
					extension = extension.Substring(1);
				}
				return extension;
			}
		}
		
		public bool hasFileExtension(string fileExtension) {
			if (fileExtension.isNullOrEmpty()){
				Log.e("Passed fileExtension was null or emtpy");
				return false;
			}
			// The argument is compared exactly, so it must be lowercase and have no dot. "jpg"
			// matches, but "JPG" and ".jpg" do not. Directories always give false.
			return this.isFile() && fileExtension.Equals(this.extension.ToLower());
		}

		public virtual bool isDirectory() {
			return IsDirectory(this.path);
		}

		public virtual bool isFile() {
			return IsFile(this.path);
		}

		public static bool IsFile(string path){
			// A path that is both a file and a directory is only logged.
			if (Directory.Exists(path) && File.Exists(path)) {
				Log.e("Both directory and file with exists with path=" + path);
			}
			return File.Exists(path);
		}

		public static bool IsDirectory(string path){
			if (Directory.Exists(path) && File.Exists(path)) {
				Log.e("Both directory and file with exists with path=" + path);
			}
			return Directory.Exists(path);
		}

		[Obsolete("Use fileX.getFileName() instead")][JsonIgnore][Newtonsoft.Json.JsonIgnore]
		public string name {
			get { return getFileName(); }
		}

		public virtual string getFileName() {
			return System.IO.Path.GetFileName(this.path);
		}

		public virtual string GetFileNameWithoutExtension() {
			// A directory's name is returned whole, so "my.folder" keeps its dot.
			if (this.isDirectory()) {
				return getFileName();
			}
			return System.IO.Path.GetFileNameWithoutExtension(this.path);
		}

		public override bool Equals(object obj) {
			FileX f = obj as FileX;
			// Two FileX objects are equal when their normalized full paths with forward slashes
			// match, compared case-sensitively. GetHashCode uses the same string, so the two stay
			// consistent.
			if (f != null) {
				string p1 = this.getFullPath();
				string p2 = f.getFullPath();
				bool equals = p1.Equals(p2);
				return equals;
			}
			if (obj == null || GetType() != obj.GetType()) return false;
			return base.Equals(obj);
		}

		public string getFullPath() {
			try {
				return fixSlashes(System.IO.Path.GetFullPath(this.path));
			}
			catch (Exception e) {
				// When GetFullPath throws, the raw path is returned, so equality and hashing fall
				// back to it.
				Log.e("getFullPath('"+path+"'): "+e);
				return this.path;
			}
		}

		public override int GetHashCode() {
			return getFullPath().GetHashCode();
		}

		public override string ToString() {
			return this.path;
		}

		[JsonIgnore][Newtonsoft.Json.JsonIgnore]
		public virtual bool exists {
			get { return FileX.Exists(this.path); }
		}

		public FileX createSubDir(string subDirName) {
			var subDir = this.getChild(subDirName,false);
			// Returns null when a file has that name. Otherwise it returns the subdirectory even
			// if it already existed.
			if (subDir.isFile()) {
				return null;
			}
			subDir.createDir();
			return subDir;
		}

		[Obsolete("use .createDir() instead, does the same")]
		public FileX createDirIfNeeded() {
			this.createDir();
			return this;
		}

		/// <summary>
		/// Returns true only when a directory was newly created and now exists. An existing
		/// directory gives false without a log entry.
		/// </summary>
		public virtual bool createDir() {
			if (!this.exists) {
				try {
					Directory.CreateDirectory(this.path);
				} catch (Exception e) {
					Log.e("Cant create folder at "+this.path, e);
					return false;
				}
				return this.exists;
			}
			if (this.isFile()) {
				Log.e("Can't create directory, there is already a file named "+path);
			}
			return false;
		}

		public virtual bool saveTextToFile(string textToSave){
			// Empty text is refused. WriteAllText overwrites an existing file but does not create
			// missing parent directories.
			if (textToSave.isNullOrEmpty()){
				Log.e("saveTextToFile: passed text was empty");
				return false;
			}
			
			File.WriteAllText(path, textToSave);
			return true;
		}

		public virtual FileX getChild(string childName, bool warnIfNotExists=true) {
			// Returns null on a file. Otherwise the new child is built through init, which strips
			// leading separators.
			if (isFile()) {
				Log.e("This is a file, getChild() cant be used");
				return null;
			}
			return new FileX(this, childName, warnIfNotExists);
		}

		/// <summary>
		/// Calls back synchronously with true if the file is not locked. Otherwise a Future task
		/// checks every 100 ms up to retries times and passes false when all tries fail. With the
		/// default of 100 tries, that is about 10 s.
		/// </summary>
		public void executeWhenReadable(Action<bool> onNotLockedAnymore, int retries=100) {
			if (!IsFileLocked()) {
				onNotLockedAnymore(true);
				return;
			}
			Future<bool> future=new Future<bool>();
			future.setTask(delegate {
				for (int i = 0; i < retries; i++) {
					if (!IsFileLocked()) {
						return true;
						
					}
					System.Threading.Thread.Sleep(100);
				}
				return false;
			});
			future.OnSuccess(notLockedAnymore => onNotLockedAnymore(notLockedAnymore));
			future.startTask();
		}

		/// <summary>
		/// Locked means opening for shared reading throws an IOException. A missing file throws
		/// FileNotFoundException, which is an IOException, so a missing file also counts as locked.
		/// </summary>
		public bool IsFileLocked(){
			Stream stream = null;
			try {
				stream = getFileStream();
			}catch (IOException) {
				return true;
			}
			finally {
				if (stream != null) {
					stream.Close();
				}
			}
			return false;
		}
		
		public virtual void saveToJsonFile(object x) {

			// Dont handle the exception, that's what you should use a try-catch statement for if needed
			try {
				parentDir.createDir();

				// A new file is written directly. An existing one is written to
				// "<path>_<threadId>_tmp" and then moved over with override. The original stays
				// intact if serialization fails, and the thread id keeps concurrent savers on
				// different threads off the same temporary file.
				if (!this.exists) {
					FileX.saveToJson(this, x);
				}else {
					FileX tmpFile=new FileX(path + "_" + System.Threading.Thread.CurrentThread.ManagedThreadId+"_tmp", false);
					FileX.saveToJson(tmpFile, x);
					bool successMoved=tmpFile.moveTo(this,true);
					
					if (!successMoved){
						throw Log.e("Can't replace with _tmp file="+this);
					}
				}
			}catch (Exception e){
				// Every failure, including a failed replace, is rethrown through Log.e with this
				// path attached.
				throw Log.e(this.path, e);
			}
		}

		static void saveToJson(FileX f, object x) {
			// CreateText truncates an existing file.
			using (StreamWriter fileWriter = File.CreateText(f.path)) {
				IO.newDefaultJsonWriter().Write(x, fileWriter);
			}
		}

		public virtual bool openInExternalApp() {
			return FileX.openInExternalApp(this);
		}

		protected static bool openInExternalApp(FileX file) {
			if (file.isNotNullAndExists()) {
				string path=file.ToString();
				var fileAsUrl = "file://" + path;
				ShareHelper.openUrl(fileAsUrl);
				return true;
			}
			Log.e("Can't open file, not found: " + file);
			return false;
		}

		/// <summary>
		/// Creates the parent directory first. File.Create truncates any existing file. Any
		/// exception is logged and the method returns false.
		/// </summary>
		public virtual bool saveStream(Stream stream) {
			try {
				this.parentDir.createDir();
				using (var dstStream = File.Create(path)) {
					stream.aEx_CopyTo(dstStream);
				}
				return true;
			}catch (Exception e) {
				Log.e(e);
			}
			return false;
		}

		public virtual Stream getFileStream() {
			// Opens read-only and lets other readers share the file. The caller must dispose the
			// stream.
			return fileInfos.Open(FileMode.Open, FileAccess.Read, FileShare.Read);
		}

	}
}
