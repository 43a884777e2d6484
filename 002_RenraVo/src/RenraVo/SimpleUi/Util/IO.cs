/*
 * Helpers for platform folders, file writes, image and asset loading, and serialization, built on
 * Unity's Application, Resources, Texture2D and WWW APIs and the FileX wrapper. The two path
 * properties read Unity's paths once and cache them in static fields. Every folder helper builds
 * its FileX from those cached strings, so the first read should happen on the main thread. Asset
 * loading goes through loadAssetFromCorrectSource, which tries a file or URI for sprites and
 * textures and otherwise falls back to a Resources lookup. The WWW-based readers block the calling
 * thread by polling until the request finishes.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.Serialization;
using org.json;
using RenraVo.SimpleUi.android;
using UnityEngine;
using Object = UnityEngine.Object;

namespace RenraVo.SimpleUi.Util
{
    // IO
    public static class IO
    {
        /// <summary>
        /// Filled on the first read of persistentDataPath; later reads, from any thread, return
        /// this string without calling Unity.
        /// </summary>
        private static string _persistentDataPath;
        private static string _dataPath;

        public static string persistentDataPath
        {
            get
            {
                // Only the first read computes the path. On OS X it is assembled by hand as
                // <documents>/Library/Application Support/<identifier> rather than taken from
                // Unity.
                if (_persistentDataPath == null)
                {
                    if (SystemHelper.isOsX())
                    {
                        _persistentDataPath = string.Format("{0}/Library/Application Support/{1}",
                            Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), Application.identifier);
                    }
                    else
                    {
                        // Unity's Application paths are main-thread APIs, so a first read
                        // elsewhere is logged unless scripts run in edit mode. After one
                        // main-thread read, later calls from any thread get the cached value.
                        if (!MainThread.isMainThread && !SystemHelper.isExecutingScriptInEditMode())
                            Log.e("IO.persistentDataPath has to be called from the main thread once!");

                        _persistentDataPath = FileX.fixSlashes(Application.persistentDataPath);
                    }
                }
                return _persistentDataPath;
            }
        }

        public static string dataPath
        {
            get
            {
                if (_dataPath == null)
                {
                    // The same first-read rule as persistentDataPath applies here.
                    if (!MainThread.isMainThread && !SystemHelper.isExecutingScriptInEditMode())
                        Log.e("IO.dataPath has to be called from the main thread once!");

                    _dataPath = Application.dataPath;
                }
                return _dataPath;
            }
        }

        public static string assetsFolderOfUnityProject
        {
            get { return dataPath; }
        }

        /// <summary>
        /// Returns Assets/Editor. Outside the editor the folder is still returned, after an error
        /// is logged.
        /// </summary>
        public static FileX getEditorFolder()
        {
            if (!SystemHelper.isRunningInUnityEditor())
                Log.e("getEditorFolder called while not in unity editor");

            return new FileX(assetsFolderOfUnityProject, true).getChild("Editor", true);
        }

        public static FileX getFolderForCaching()
        {
            return new FileX(persistentDataPath, true);
        }

        /// <summary>
        /// Chooses a per-platform base folder, defaulting to the persistent data path. On Windows
        /// this is the folder above dataPath; on Android it is external storage. A null folderName
        /// returns the base itself; otherwise the named child is created when createIfNotExists is
        /// set and it is missing.
        /// </summary>
        public static FileX getFolderForUserFriendlyInteraction(string folderName = null, bool warnIfNotExists = false,
            bool createIfNotExists = true)
        {
            var s = new StopwatchV2("getFolderForUserFriendlyInteraction");

            var file = persistentDataPath;
            try
            {
                if (SystemHelper.isOsX()) file = persistentDataPath;
                // In a Windows player dataPath is the game's _Data folder, so /../ points at the
                // folder holding it.
                if (SystemHelper.isWindows()) file = dataPath + "/../";
                if (SystemHelper.isAndroid()) file = AndroidUtils.getExternalStoragePathOnAndroid();
                if (SystemHelper.is_iOS()) file = persistentDataPath;
                if (folderName == null) return new FileX(@file, warnIfNotExists);
            }
            catch (Exception e)
            {
                Log.e(e);
            }

            try
            {
                var fileY = new FileX(@file, true).getChild(folderName, warnIfNotExists);
                if (createIfNotExists && !fileY.exists) fileY.createDir();
                return fileY;
            }
            catch (Exception e)
            {
                // If the child cannot be built or created on the platform base, the same child is
                // made under the persistent data path instead.
                return fallbackToPersistentDataPath(folderName, warnIfNotExists, createIfNotExists, e);
            }
        }

        private static FileX fallbackToPersistentDataPath(string folderName, bool warnIfNotExists, bool createIfNotExists,
            Exception e)
        {
            var s = new StopwatchV2("fallbackToPersistentDataPath");
            var folderForUserFriendlyInteraction = new FileX(persistentDataPath, true).getChild(folderName, warnIfNotExists);
            if (createIfNotExists && !folderForUserFriendlyInteraction.exists)
                folderForUserFriendlyInteraction.createDir();
            return folderForUserFriendlyInteraction;
        }

        /// <summary>
        /// Creates the parent folder, then writes. A null array returns false without writing; an
        /// empty array is logged but still written, leaving a zero-length file. Returns whether the
        /// file exists afterwards; write exceptions propagate.
        /// </summary>
        public static bool saveToFile(FileX file, byte[] bytes)
        {
            if (bytes == null)
            {
                Log.e("The passed byte array was null, cant save to " + file);
                return false;
            }

            if (bytes.Length == 0)
                Log.e("The passed byte array was emtpy, saving this to " + file);

            var parentDir = file.parentDir;
            if (!parentDir.exists)
                parentDir.createDir();
            File.WriteAllBytes(file.path, bytes);
            return file.exists;
        }

        /// <summary>
        /// File.Create makes or truncates the file, and its stream is closed at once so no handle
        /// stays open. Errors are logged; the result reports whether the file exists.
        /// </summary>
        public static bool createEmptyFile(FileX file)
        {
            try
            {
                var b = File.Create(file.path);
                b.Close();
            }
            catch (Exception e)
            {
                Log.e(e);
            }

            return file.isNotNullAndExists();
        }

        /// <summary>
        /// The BoxCollider is added only to measure the sprite. Unity sizes it to the renderer's
        /// bounds, and it is then passed to aEx_RemoveFromParent. Without makeSquare, both axes
        /// divide by the larger side to keep the aspect: a 2x1 sprite with scale (1,1,1) gets
        /// localScale (0.5,0.5,1). With makeSquare each axis divides by its own size, giving
        /// (0.5,1,1), a 1x1 square.
        /// </summary>
        public static GameObject newImage(string name, Sprite spriteImage, Vector3 scale, bool makeSquare = false)
        {
            var imageGo = new GameObject(name);
            var spriteRenderer = imageGo.AddComponent<SpriteRenderer>();
            spriteRenderer.sprite = spriteImage;
            spriteRenderer.sortingOrder = 1;
            var boxCollider = imageGo.AddComponent<BoxCollider>();
            var widthPx = boxCollider.size.x;
            var heightPx = boxCollider.size.y;
            if (makeSquare)
                imageGo.transform.localScale = new Vector3(scale.x * 1f / widthPx, scale.y * 1f / heightPx, scale.z);
            else
            {
                var maxSize = 1f;
                if (widthPx > heightPx)
                    maxSize = 1f / widthPx;
                else
                    maxSize = 1f / heightPx;
                imageGo.transform.localScale = new Vector3(scale.x * maxSize, scale.y * maxSize, scale.z);
            }

            boxCollider.aEx_RemoveFromParent();
            return imageGo;
        }

        public static FileX getResourcesFolderForEditorMode()
        {
            return new FileX(dataPath, true).getChild("Resources", false).createDirIfNeeded();
        }

        // ReSharper disable once UnusedMember.Global
        public static string removeFileTypeExtension(string assetPath)
        {
            // Example: for Images/logo.png, LastIndexOf(".png") is 11, so the result is
            // Images/logo.
            return cutOfPostfix(assetPath, Path.GetExtension(assetPath));
        }

        [Obsolete("Use new FileX(assetPath).parentDir instead", true)]
        public static string removeFileNameAndTypeExtension(string assetPath)
        {
            return cutOfPostfix(assetPath, Path.GetFileName(assetPath));
        }

        /// <summary>
        /// A null target returns null. A postfix found at the last character or later, as an empty
        /// postfix for a path without an extension is, leaves target unchanged.
        /// </summary>
        private static string cutOfPostfix(string target, string postfix)
        {
            if (target == null)
                return null;
            var indexOf = target.LastIndexOf(postfix);
            if (indexOf >= target.Length - 1)
                return target;
            return target.Substring(0, indexOf);
        }

        /// <summary>
        /// Spins on the calling thread until the request finishes. An error seen while waiting is
        /// logged and returns null.
        /// </summary>
        public static Sprite loadSpriteFromUri(string assetUri)
        {
            var www = new WWW(assetUri);

            while (!www.isDone)
                if (www.error != null)
                {
                    Log.e(www.error);
                    return null;
                }


            var texture = www.texture;
            return texture == null ? null : texture.toSprite();
        }


        [Obsolete("Use texture.toSprite() instead!", true)]
        public static Sprite toSprite(Texture2D t)
        {
            return t.toSprite();
        }

        public static Sprite loadSpriteFromFile(FileX file, bool useMinimalMemoryAndNoAlpha = false)
        {
            var tex = loadTextureFromFile(file, useMinimalMemoryAndNoAlpha);
            return tex == null ? null : tex.toSprite();
        }

        // ReSharper disable once MethodOverloadWithOptionalParameter
        public static Texture2D loadTextureFromFile(FileX file, bool useMinimalMemoryAndNoAlpha = false)
        {
            if (file == null)
            {
                Log.e("loadTextureFromFile passed file was null");
                return null;
            }

            if (file.exists)
            {
                // Texture2D.LoadImage decodes only PNG and JPG, so an extension equal to bmp is
                // parsed by BitmapParser. The comparison is case sensitive.
                if ("bmp".Equals(file.extension))
                    return BitmapParser.readBmpFile(file);
                var bytes = file.readAllBytes();
                var texture2D = loadTextureFromBytes(bytes, useMinimalMemoryAndNoAlpha);
                if (texture2D == null)
                    Log.e("The file " + file + " could not be loaded");
                return texture2D;
            }

            // A missing file returns null without logging.
            return null;
        }

        /// <summary>
        /// The 2x2 size is a placeholder that LoadImage replaces with the image size. Low-memory
        /// mode uses RGB565 and passes markNonReadable, dropping the CPU-side copy after upload.
        /// </summary>
        public static Texture2D loadTextureFromBytes(byte[] bytes, bool useMinimalMemoryAndNoAlpha = false)
        {
            var t = useMinimalMemoryAndNoAlpha
                ? new Texture2D(2, 2, TextureFormat.RGB565, true)
                : new Texture2D(2, 2);
            if (t.LoadImage(bytes, useMinimalMemoryAndNoAlpha))
            {
                // An 8x8 result with a single mip level is treated as a failed decode and returned
                // as null.
                if (t.width == 8 && t.height == 8 && t.mipmapCount == 1)
                    return null;
                return t;
            }

            return null;
        }

        /// <summary>
        /// Instantiates a copy named Prefab_ plus the path, e.g. Prefab_UI/Button for UI/Button. A
        /// missing prefab throws the exception returned by Log.e.
        /// </summary>
        public static GameObject loadPrefab(string path, bool keepReferenceToEditorPrefab = false)
        {
            GameObject v = Resources.Load(path, typeof(GameObject)) as GameObject;
            if (v == null)
                throw Log.e("could not load prefab from path=" + path);
            var go = (GameObject) Object.Instantiate(v);
            go.name = "Prefab_" + path;
            return go;
        }

        [Obsolete(
            "If possible pass a FileX object instead! This method should only be used for static image assets in the Resource folder!")]
        public static T loadAsset<T>(string assetPath) where T : Object
        {
            if (assetPath.isNullOrEmpty())
            {
                Log.e("Passed assetpath was null");
                return null;
            }

            return loadAsset<T>(new FileX(assetPath, false));
        }

        public static T loadAsset<T>(FileX assetPath) where T : Object
        {
            var loadAssetFromResourcesFolder = loadAssetFromCorrectSource<T>(assetPath);
            return loadAssetFromResourcesFolder;
        }

        // ReSharper disable once MemberCanBeMadeStatic.Local
        private static T loadAssetFromCorrectSource<T>(FileX assetFile) where T : Object
        {
            // Sprites are tried from a local file, then through WWW if the path contains ://.
            // Textures are tried only from a file. Anything still null, and any other type, ends
            // in the Resources lookup.
            if (typeof(T).Equals(typeof(Sprite)))
            {
                var o1 = loadSpriteFromFile(assetFile) as T;
                if (o1 != null)
                    return o1;
                if (assetFile.path.Contains("://"))
                    o1 = loadSpriteFromUri(assetFile.path) as T;
                if (o1 != null)
                    return o1;
            }

            if (typeof(T).Equals(typeof(Texture2D)) || typeof(T).Equals(typeof(Texture)))
            {
                var o1 = loadTextureFromFile(assetFile) as T;
                if (o1 != null)
                    return o1;
            }

            return loadAssetFromResourcesFolder<T>(assetFile.path);
        }

        /// <summary>
        /// TextureScaler works on the passed instance, which is returned as is.
        /// </summary>
        public static Texture2D rescaleTexture2D(Texture2D tex, int width, int height)
        {
            TextureScaler.scale(tex, width, height);
            return tex;
        }

        // ReSharper disable once UnusedMember.Global
        [Obsolete("Use texture2d.saveToJpg(..) or the methods in JpgHelper instead")]
        public static void saveTextureAsJpg(Texture2D tex, FileX targetFile)
        {
            tex.saveToJpg(targetFile);
        }

        // ReSharper disable once MemberCanBeMadeStatic.Local
        private static T loadAssetFromResourcesFolder<T>(string assetPath) where T : Object
        {
            // Resources.Load takes paths without extensions. If it misses, objects of type T
            // already in memory are scanned, on the main thread only since FindObjectsOfTypeAll is
            // a Unity API. A match is an object whose non-empty name ends the path, e.g. an object
            // named star matches UI/icons/star.
            assetPath = removeFileTypeExtension(assetPath);
            var unityAsset = Resources.Load<T>(assetPath);
            if (unityAsset != null)
                return unityAsset;

            if (MainThread.isMainThread)
            {
                var loadedAssets = Resources.FindObjectsOfTypeAll<T>();
                foreach (var asset in loadedAssets)
                    if (!asset.name.Equals(string.Empty) && assetPath.EndsWith(asset.name))
                        return asset;
            }

            Log.e("Cannot find " + typeof(T) + " at: " + assetPath);
            return null;
        }

        // ReSharper disable once UnusedMember.Global
        public static FileX uriToFilePath(string uri)
        {
            var s = uri;
            if (s.StartsWith("file://"))
                s = s.Substring("file://".Length);

            s = Uri.UnescapeDataString(s);
            return new FileX(s, true);
        }

        [Obsolete("Use textFile.readAllText instead")]
        public static string loadText(FileX textFile)
        {
            return textFile.readAllText();
        }

        [Obsolete("use fileX.saveTextToFile() instead")]
        public static bool saveTextToFile(string textToSave, FileX targetFile)
        {
            return targetFile.saveTextToFile(textToSave);
        }

        [Obsolete("Use fileX.loadJsonFile() instead", true)]
        public static T loadJsonFile<T>(FileX fileToLoadFrom) where T : class
        {
            if (!fileToLoadFrom.exists)
                return null;

            try
            {
                using (var fileReader = File.OpenText(fileToLoadFrom.path))
                {
                    var deJson = newDefaultJsonReader().Read<T>(fileReader);
                    return deJson;
                }
            }
            catch (Exception e)
            {
                Log.e("Couldn't parse to " + typeof(T) + ", file content=" + "'" + fileToLoadFrom.readAllText() + "'", e);
            }

            return null;
        }

        /// <summary>
        /// Exceptions from opening, parsing or the cast propagate; nothing here catches.
        /// </summary>
        public static T loadSerializedFile<T>(FileX fileToLoadFrom) where T : class
        {
            using (Stream openFileStream = File.Open(fileToLoadFrom.path, FileMode.Open))
            {
                var serializer = new DataContractSerializer(typeof(T));
                return (T) serializer.ReadObject(openFileStream);
            }
        }

        /// <summary>
        /// FileMode.Create truncates an existing file. The serializer uses the object's runtime
        /// type, so loadSerializedFile must request that same type. Returns true whenever no
        /// exception escapes.
        /// </summary>
        public static bool saveToSerializedFile(object testObj, FileX targetFile)
        {
            using (Stream saveFileStream = File.Open(targetFile.path, FileMode.Create))
            {
                var serializer = new DataContractSerializer(testObj.GetType());
                serializer.WriteObject(saveFileStream, testObj);
            }

            return true;
        }

        [Obsolete("use fileX.saveToJsonFile() instead")]
        public static void saveToJsonFile(object x, FileX targetFile)
        {
            targetFile.saveToJsonFile(x);
        }

        [Obsolete("Use JsonHelper.newDefaultReader() instead")]
        public static JSONReader newDefaultJsonReader()
        {
            return JsonHelper.newDefaultReader();
        }

        [Obsolete("Use JsonHelper.newDefaultWriter() instead")]
        public static JSONWriter newDefaultJsonWriter()
        {
            return JsonHelper.newDefaultWriter();
        }

        /// <summary>
        /// Both values go through one writer and are compared as strings, so field order and
        /// formatting count as differences. Mismatches and writer failures are logged, never
        /// thrown.
        /// </summary>
        public static void assertEqualJson<T>(T a, T b, string errorText = "A and B dont have the same json fields")
        {
            try
            {
                var writer = newDefaultJsonWriter();
                var aString = writer.Write(a);
                var bString = writer.Write(b);
                if (aString != bString)
                    Log.e("{\"error\":\"" + errorText + "\", \"A\":" + aString + ", \"B\":" + bString + "}");
            }
            catch (Exception e)
            {
                Log.e(e);
            }
        }

        public static byte[] readFileFromStreamingAssets(string relPathInSreamingAssetsFolder)
        {
            var pathToFile = "file://" + Path.Combine(Application.streamingAssetsPath, relPathInSreamingAssetsFolder);
            if (SystemHelper.isAndroid() && !SystemHelper.isRunningInUnityEditor())
                pathToFile = "jar:file://" + Application.dataPath + "!/assets/" +
                             relPathInSreamingAssetsFolder; // Android

            var reader = new WWW(pathToFile);
            while (!reader.isDone)
            {
                // wait for file being read.
            }

            if (!reader.error.isNullOrEmpty())
                Log.e("reader.error=" + reader.error + " for pathToFile=" + pathToFile);

            var bytes = reader.bytes;
            if (bytes.isNullOrEmpty())
                Log.e("the loaded file " + relPathInSreamingAssetsFolder);
            return bytes;
        }
    }
}
