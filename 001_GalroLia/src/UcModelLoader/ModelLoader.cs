/*
 * Imports model files through Assimp and turns each into a Unity GameObject tree, handing the
 * result to the caller's listener and reporting progress from 0 to 100. load first checks a
 * per-file object cache, and can redirect to an earlier file with the same MD5 hash or byte size.
 * A cache hit is served by cloning an already built object; a miss queues an import. Queued
 * imports run through a task queue limited to three parallel tasks, and each Assimp mesh becomes a
 * child GameObject with its own mesh, material colours and first texture. Textures are cached by
 * file across all models, so a file shared by several models is loaded only once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assimp;
using Assimp.Configs;
using UnityEngine;
using RenraVo.SimpleUi.Util;

namespace UcModelLoader {
    public class ModelLoader {
        private const bool SHOW_DEBUG = false;
        private TaskQueueV3<bool> queue;

        /// <summary>
        /// Maps each model file to the objects built or cloned from it. A key whose value is null
        /// marks an import that has been queued but has not finished yet.
        /// </summary>
        private readonly Dictionary<FileX, HashSet<GameObject>> loadedObjects;
        /// <summary>
        /// Shared by every model, so a texture file referenced by several models is read from disk
        /// only once.
        /// </summary>
        private readonly Dictionary<FileX, UnityEngine.Texture> loadedTextures;

        /// <summary>
        /// Both lookup tables are created on first use and keep the first file seen for each hash
        /// or size as its representative.
        /// </summary>
        private Dictionary<string, FileX> fileHashes;
        private Dictionary<long, FileX> fileSizes;

        private const long MAX_ALLOWED_DUR = 2000;
        private const int MAX_PARALLEL_TASKS = 3;
        private object cachedImporter;


        public ModelLoader() {
            loadedTextures = new Dictionary<FileX, UnityEngine.Texture>();
            loadedObjects = new Dictionary<FileX, HashSet<GameObject>>();
            queue = new TaskQueueV3<bool>(TaskQueueV3<bool>.newDefaultScheduler(MAX_PARALLEL_TASKS));
        }


        /// <summary>
        /// Returns false only when an argument is null or the file is missing. A cache hit calls
        /// the listener before returning; otherwise the listener is called later from the queued
        /// import.
        /// </summary>
        public bool load(FileX modelFile, Action<GameObject> modelCreatedListener, Action<int> onProgress,
            bool useFilesizeForCaching = false, bool useMd5FingerprintForCaching = true) {
            if (modelFile == null || modelCreatedListener == null || onProgress == null) {
                return false;
            }

            if (!modelFile.exists) {
                // Looks for another file with the same extension in the folder, only to make the
                // error message more helpful.
                var anotherOne = modelFile.parentDir.findFirstChildOfType(modelFile.extension);
                if (anotherOne != null) {
                    Log.e("ModelLoadingError: Couldn't find file " + modelFile.getFileName() +
                          ", but there was another file in the folder: " + anotherOne);
                }
                else {
                    Log.e("ModelLoadingError: Couldn't find file " + modelFile);
                }

                return false;
            }

            var cacheFilPointer = modelFile;
            // The hash and size lookups run only for files that have no entry yet. When both are
            // enabled, the size lookup runs last and its result is the one used.
            if (!loadedObjects.ContainsKey(cacheFilPointer)) {
                //not already existing
                if (useMd5FingerprintForCaching)
                    cacheFilPointer = getCachedFileByFileHash(modelFile);
                if (useFilesizeForCaching)
                    cacheFilPointer = getCachedFileByFilesize(modelFile);
            }


            if (useCachedVersionOfModel(cacheFilPointer, modelFile)) {
                return useCachedModel(cacheFilPointer, modelCreatedListener, onProgress);
            }

            return startModelLoadingProcessV2(modelFile, modelCreatedListener, onProgress);
        }

        /// <summary>
        /// A redirect to a different file is accepted only when both parent directories give
        /// non-null MD5 hashes with equal contents. A null hash on either side rejects it.
        /// </summary>
        private bool useCachedVersionOfModel(FileX cachedModelFile, FileX origModelFile) {
            var ret = loadedObjects.ContainsKey(cachedModelFile);
            if (ret && !cachedModelFile.Equals(origModelFile)) {
                //check if orig file cachedModelFile was moved

                var cachedFilesOfLastExistingObjectDirMd5 = origModelFile.parentDir.getMd5Hash();
                var cachedFilesOfThisDir = cachedModelFile.parentDir.getMd5Hash();
                var b = cachedFilesOfLastExistingObjectDirMd5 != null && cachedFilesOfThisDir != null &&
                        cachedFilesOfLastExistingObjectDirMd5.SequenceEqual(cachedFilesOfThisDir);
                return b;
            }

            return ret;
        }

        private bool useCachedModel(FileX modelFile, Action<GameObject> modelCreatedListener, Action<int> onProgress) {
            // A second load of a file whose import is still pending finds a null set here, gets no
            // clone, and falls through to queue an import of its own.
            if (useCachedGameObject(modelFile, modelCreatedListener)) {
                return true;
            }

            queue.addTask(() => {
                    startModelLoadingProcessV2(modelFile, modelCreatedListener, onProgress);

                    return true;
                },
                a => { });

            return true;
        }

        private bool useCachedGameObject(FileX modelFile, Action<GameObject> modelCreatedListener) {
            var go = getGameObjectCloneFor(modelFile);
            if (go != null) {
                // The clone joins the set for that file, so later loads can still clone from it if
                // the first object has been destroyed.
                loadedObjects[modelFile].Add(go);
                modelCreatedListener(go);
                return true;
            }

            return false;
        }

        private GameObject getGameObjectCloneFor(FileX modelFile) {
            // Unity's overloaded null check treats destroyed objects as null, so the loop below
            // skips them and clones the first object that is still alive.
            loadedObjects.TryGetValue(modelFile, out var cachedObjects);
            if (cachedObjects == null) {
                return null;
            }

            foreach (var go in cachedObjects) {
                if (go != null) {
                    return UnityEngine.Object.Instantiate(go);
                }
            }

            return null;
        }


        /// <summary>
        /// The first file seen with a given byte size is registered; any later, different file of
        /// that same size is answered with the registered one. On an exception the error is logged
        /// and the input file is returned unchanged.
        /// </summary>
        private FileX getCachedFileByFilesize(FileX modelFile) {
            try {
                if (fileSizes == null)
                    fileSizes = new Dictionary<long, FileX>();
                var key = modelFile.sizeInBytes;
                if (fileSizes.ContainsKey(key)) {
                    var cachedFile = fileSizes[key];
                    if (!cachedFile.Equals(modelFile))
                        modelFile = cachedFile;
                }
                else {
                    fileSizes[key] = modelFile;
                }
            }
            catch (Exception e) {
                Log.e(e);
            }


            return modelFile;
        }

        /// <summary>
        /// Works like the size lookup, but keys on the file's MD5 string, so only files with
        /// identical content map to the same representative.
        /// </summary>
        private FileX getCachedFileByFileHash(FileX modelFile) {
            try {
                if (fileHashes == null)
                    fileHashes = new Dictionary<string, FileX>();
                var key = modelFile.getMd5HashString();
                if (fileHashes.ContainsKey(key)) {
                    var cachedFile = fileHashes[key];
                    if (!cachedFile.Equals(modelFile))
                        modelFile = cachedFile;
                }
                else {
                    fileHashes[key] = modelFile;
                }
            }
            catch (Exception e) {
                Log.e(e);
            }


            return modelFile;
        }

        /// <summary>
        /// The importer is created on first use and reused for every import after that.
        /// </summary>
        private AssimpImporter getAssimpImporter() {
            if (cachedImporter == null) {
                var importer = new AssimpImporter();
                // Together with the SplitLargeMeshes step, this keeps every mesh below 65 000
                // vertices, inside the 65 535 vertices that Unity's default 16-bit index format
                // can address.
                importer.SetConfig(new MeshVertexLimitConfig(65000));
                cachedImporter = importer;
                return importer;
            }

            return (AssimpImporter) cachedImporter;
        }


        /// <summary>
        /// The Obsolete attribute has its error flag set, so any call to this method fails to
        /// compile.
        /// </summary>
        [Obsolete("use V2 instead", true)]
        private bool startModelLoadingProcess(FileX modelFile, Action<GameObject> modelCreatedListener,
            Action<int> onProgress) {
            loadedObjects[modelFile] = null;
            Func<Assimp.Scene> importSceneJob = () => {
                onProgress.Invoke(0);

                var t1 = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;

                var steps = Assimp.PostProcessSteps.Triangulate
                            | Assimp.PostProcessSteps.GenerateNormals
                            | Assimp.PostProcessSteps.SplitLargeMeshes
                            | Assimp.PostProcessSteps.RemoveRedundantMaterials
                            | Assimp.PostProcessSteps.GenerateUVCoords;

                var scene = getAssimpImporter().ImportFile(modelFile.path, steps);
                var diff1 = (DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond) - t1;

                onProgress.Invoke(10);

                return scene;
            };

            Action<Assimp.Scene> processSceneJob = scene => {
                var t1 = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;

                var go = processAssimpScene(scene, modelFile, modelFile.parentDir, onProgress);
                var diff1 = (DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond) - t1;
                var list = new HashSet<GameObject>();
                list.Add(go);
                loadedObjects[modelFile] = list;
                onProgress.Invoke(100);
                modelCreatedListener(go);
            };


            return true;
        }

        private bool startModelLoadingProcessV2(FileX modelFile, Action<GameObject> modelCreatedListener,
            Action<int> onProgress) {
            // Adding the key now, with a null value, makes loads for this file that arrive before
            // the import finishes take the cache path.
            loadedObjects[modelFile] = null;


            queue.addTask(() => {
                // Progress goes 0 before the import, 10 after it, then through the per-mesh steps
                // in processAssimpScene, and finally 100 just before the listener is called.
                MainThread.InvokeAsync(() => {
                    onProgress.Invoke(0);

                    var t1 = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;

                    var steps = Assimp.PostProcessSteps.Triangulate
                                | Assimp.PostProcessSteps.GenerateNormals
                                | Assimp.PostProcessSteps.SplitLargeMeshes
                                | Assimp.PostProcessSteps.RemoveRedundantMaterials
                                | Assimp.PostProcessSteps.GenerateUVCoords;
                    var scene = getAssimpImporter().ImportFile(modelFile.path, steps);


                    var diff1 = (DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond) - t1;

                    onProgress.Invoke(10);
                    t1 = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
                    var go = processAssimpScene(scene, modelFile, modelFile.parentDir, onProgress);
                    diff1 = (DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond) - t1;
                    var list = new HashSet<GameObject>();
                    list.Add(go);
                    // Replaces the null placeholder, so from here on loads of this file are
                    // answered by cloning.
                    loadedObjects[modelFile] = list;
                    onProgress.Invoke(100);
                    modelCreatedListener(go);
                });


                return true;
            }, null);
            return true;
        }


        /// <summary>
        /// Builds one child per Assimp mesh under a root named after the model path. The Assimp
        /// node hierarchy is not used.
        /// </summary>
        private GameObject processAssimpScene(Assimp.Scene scene, FileX modelPath, FileX directoryPath,
            Action<int> onProgress) {
            var go = new GameObject("3dModel:" + modelPath);


            var materials = scene.Materials;
            var nodes = scene.Meshes;
            for (var i = 0; i < nodes.Length; i++) {
                var mesh = nodes[i];

                var child = go.aEx_addChild(new GameObject(), false);
                UnityEngine.Mesh uMesh = new UnityEngine.Mesh();
                child.AddComponent<MeshFilter>().sharedMesh = uMesh;
                var renderer = child.AddComponent<MeshRenderer>();
                // In Unity, reading renderer.material creates a material instance unique to this
                // renderer, so the colours and texture set below affect only this child.
                var material = renderer.material;


                // Only attributes present in the source are copied, and only channel 0 for vertex
                // colours and UVs.
                uMesh.vertices = mesh.Vertices.toVector3();
                if (mesh.HasNormals) {
                    uMesh.normals = mesh.Normals.toVector3();
                }

                if (mesh.HasVertexColors(0)) {
                    uMesh.colors = mesh.GetVertexColors(0).toColorsU();
                }

                if (mesh.HasTangentBasis) {
                    uMesh.tangents = mesh.Tangents.toVector4();
                }

                if (mesh.HasTextureCoords(0)) {
                    uMesh.uv = mesh.GetTextureCoords(0).toVector2();
                }

                var indices = mesh.GetIntIndices();
                // A Polygon mesh gets vertices but no indices.
                switch (mesh.PrimitiveType) {
                    case Assimp.PrimitiveType.Line:
                        uMesh.SetIndices(indices, MeshTopology.Lines, 0);
                        break;
                    case Assimp.PrimitiveType.Point:
                        uMesh.SetIndices(indices, MeshTopology.Points, 0);
                        break;
                    case Assimp.PrimitiveType.Polygon:
                        break;
                    case Assimp.PrimitiveType.Triangle:
                        uMesh.SetIndices(indices, MeshTopology.Triangles, 0);
                        break;
                }


                var matA = materials[mesh.MaterialIndex];
                applyColorsToMatU(material, matA);

                // Only the first texture slot of the material is used.
                loadAndApplyTexture(directoryPath, material, matA.GetAllTextures());
                try {
                    uMesh.RecalculateBounds();
                    if (mesh.HasNormals) {
                        if (uMesh.GetTopology(0).Equals(MeshTopology.Triangles)) {
                            // Normals are recalculated only for triangle meshes that arrived with
                            // normals. Exceptions from bounds or normals are swallowed, so a
                            // failing mesh does not stop the remaining meshes.
                            ModelOptimizations.RecalculateNormals(uMesh, 60);
                        }
                    }
                }
                catch (Exception e) {
                }


                // Integer division fills the range from 10 to 100. With 4 meshes, 90/4 is 22,
                // giving 10, 32, 54 and 76 before the final 100. With more than 90 meshes, 90/n is
                // 0, so progress stays at 10 until the end.
                onProgress.Invoke(i * (90 / nodes.Length) + 10);
            }

            var t1 = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;

            return go;
        }

        /// <summary>
        /// Copies each colour the Assimp material has onto Unity shader properties. In Unity,
        /// setting a property the shader does not declare has no visible effect.
        /// </summary>
        private static void applyColorsToMatU(UnityEngine.Material matU, Assimp.Material matA) {
            if (matA.HasColorAmbient) {
                var color = matA.ColorAmbient.toColor(false);
                if (validateColor(color))
                    matU.SetColor("_Ambient", color);
            }

            if (matA.HasColorDiffuse) {
                var color = matA.ColorDiffuse.toColor(true);
                if (validateColor(color)) {
                    // The diffuse colour is written under three property names, so shaders that
                    // use different names all receive it.
                    matU.SetColor("_Color", color);
                    matU.SetColor("_Diffuse", color);
                    matU.SetColor("_ColorTint", color);
                }
            }

            if (matA.HasColorEmissive) {
                var color = matA.ColorEmissive.toColor(false);
                if (validateColor(color))
                    matU.SetColor("_EmissionColor", color);
            }

            if (matA.HasColorReflective) {
                var color = matA.ColorReflective.toColor(false);
                if (validateColor(color))
                    matU.SetColor("_ReflectColor", color);
            }

            if (matA.HasColorTransparent) {
                var color = matA.ColorTransparent.toColor(false);
                if (validateColor(color))
                    matU.SetColor("_SpecColor", color);
            }

            // Runs after the transparent colour and writes the same property name, so when both
            // colours are valid the specular colour is the one that remains.
            if (matA.HasColorSpecular) {
                var color = matA.ColorSpecular.toColor(false);
                if (validateColor(color))
                    matU.SetColor("_SpecColor", color);
            }
        }

        private static bool validateColor(Color c) {
            // Rejects only a colour whose four components are all exactly zero; opaque black
            // (0,0,0,1) still passes.
            if ((c.a == 0 && c.b == 0 && c.r == 0 && c.g == 0)) {
                //all 0.0, so it considered unintentional, since this color would be black and not visible
                return false;
            }

            return true;
        }


        private bool loadAndApplyTexture(FileX directoryPath, UnityEngine.Material unityMaterial, TextureSlot[] textures) {
            if (textures.Length == 0) {
                return false;
            }

            var texturePath = textures[0];
            // The texture path is resolved relative to the model's own directory.
            var textureFile = directoryPath.getChild(texturePath.FilePath, true);
            if (!textureFile.exists) return false;
            loadedTextures.TryGetValue(textureFile, out var cachedTexture);
            if (cachedTexture == null) {
                // A failed load is not cached, so the next mesh that uses the same file tries to
                // load it again.
                cachedTexture = IO.loadAsset<UnityEngine.Texture>(textureFile);
                if (cachedTexture == null) {
                    return false;
                }

                loadedTextures.Add(textureFile, cachedTexture);
            }

            unityMaterial.mainTexture = cachedTexture;

            return true;
        }
    }
}
