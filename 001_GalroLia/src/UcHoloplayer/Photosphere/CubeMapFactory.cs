/*
 * Builds a six-face cube photosphere from a marker's slice images, preferring whichever resolution
 * is already on disk. loadCubeMapAsync treats slices[0] as the high-resolution pack and slices[1]
 * as the low one, and either builds faces at once or queues downloads through
 * downloadAndCreateSlicesV2. That method creates the faces on the main thread once the files are
 * in, then removes the lower-resolution faces. createCubeSlices turns each local file into a
 * textured quad via createCubeSliceX, and applyFaceLocalPose places it on a unit cube.
 */
using UcHoloplayer.DataModel;
using CaldaDor.Photosphere;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;

namespace UcHoloplayer.Photosphere
{
    public static class CubeMapFactory
    {

        /// <summary>
        /// Returns the wrapper at once, even while its faces are still downloading, so callers get
        /// an object that fills in later. When config.show is false nothing is built and null is
        /// returned after the downloads are queued. onError may be null.
        /// </summary>
        public static GameObject loadCubeMapAsync(this MarkerV3 markerV3, HoloConfig config, FileX extractTo, System.Action<System.Exception> onError)
        {
            FileX downloadFolder = markerV3.getDownloadFolderForSlices(extractTo);
            SlicePack highResBox = markerV3.slices[0];
            SlicePack lowResBox = markerV3.slices[1];

            if (config.show)
            {
                GameObject wrapper = new GameObject(markerV3.getPhotoSphereGOName());
                GameObject hdSlicesWrapper;
                GameObject lowSlicesWrapper;

                // Case 1: every high-resolution slice is on disk, so the HD faces are built
                // synchronously and no download starts.
                if (PhotosphereFactory.isAllSlicesOfflineAvailable(highResBox, downloadFolder))
                {
                    hdSlicesWrapper = wrapper.aEx_addChild(new GameObject(PhotosphereFactory.HDSliceWrapperGOName));
                    createCubeSlices(highResBox, downloadFolder, hdSlicesWrapper);
                    return wrapper;
                }
                else if (PhotosphereFactory.isAllSlicesOfflineAvailable(lowResBox, downloadFolder))
                {
                    // Case 2: only the low-resolution set is local. It is shown at once, while the
                    // HD set downloads into its own child; the low-res child is passed as
                    // goWithLowerResVersion so it is removed once HD faces exist. Here
                    // hdSlicesWrapper holds the low-res faces and lowSlicesWrapper the HD ones.
                    hdSlicesWrapper = wrapper.aEx_addChild(new GameObject(PhotosphereFactory.LowSliceWrapperGOName));
                    createCubeSlices(lowResBox, downloadFolder, hdSlicesWrapper);

                    lowSlicesWrapper = wrapper.aEx_addChild(new GameObject(PhotosphereFactory.HDSliceWrapperGOName));
                    // A failed HD download destroys the whole wrapper, low-res faces included,
                    // before the error is reported.
                    downloadAndCreateSlicesV2(highResBox, downloadFolder, config.downloadQueue, lowSlicesWrapper, hdSlicesWrapper, e =>
                    {
                        wrapper.aEx_destroy();
                        onError?.Invoke(e);
                    });
                    return wrapper;
                }
                else
                {
                    // Case 3: nothing is local. The low-res pack downloads first, and only in its
                    // completion callback is the HD child created and its download queued, with
                    // lowResGo passed so it is removed when HD arrives. Errors in either stage go
                    // to onError without destroying the wrapper.
                    lowSlicesWrapper = wrapper.aEx_addChild(new GameObject(PhotosphereFactory.LowSliceWrapperGOName));
                    downloadAndCreateSlicesV2(lowResBox, downloadFolder, config.downloadQueue, lowSlicesWrapper, null, onError, (lowResGo) =>
                    {
                        hdSlicesWrapper = wrapper.aEx_addChild(new GameObject(PhotosphereFactory.HDSliceWrapperGOName));
                        downloadAndCreateSlicesV2(highResBox, downloadFolder, config.downloadQueue, hdSlicesWrapper, lowResGo, e =>
                        {
                            onError?.Invoke(e);
                        });
                    });
                    return wrapper;
                }
            }
            else
            {
                // Hidden mode: both packs are only fetched to disk and no GameObjects are created.
                highResBox.addDownloadSliceTasksIfNeeded(downloadFolder, config.downloadQueue, onError);
                lowResBox.addDownloadSliceTasksIfNeeded(downloadFolder, config.downloadQueue, onError);
                return null;
            }

        }

        


        /// <summary>
        /// Marked obsolete with error set to true, so any call fails to compile. It adds each face
        /// as its file arrives rather than after the whole pack.
        /// </summary>
        [System.Obsolete("use V2 instead", true)]
        private static GameObject downloadAndCreateSlices(this SlicePack self, FileX downloadFolder, GameObject goWithLowerResVersion, System.Action<GameObject> allSlicesLoaded = null)
        {
            GameObject slicesWrapper = new GameObject("SliceWrapper for " + self);
            PhotosphereFactory.downloadSlices(self, downloadFolder, (downloadedSliceFile, sliceNr) =>
            {
                slicesWrapper.aEx_addChild(createCubeSliceX(downloadedSliceFile, sliceNr));
            }, () =>
            {
                if (goWithLowerResVersion != null)
                {
                    goWithLowerResVersion.execOnNextUpdate(() =>
                    {
                        goWithLowerResVersion.aEx_destroy();
                    });
                }
                allSlicesLoaded?.Invoke(slicesWrapper);
            });
            return slicesWrapper;
        }

        /// <summary>
        /// Face creation is posted through MainThread.InvokeAsync because Unity objects and
        /// textures can only be made on the main thread. Faces are built from the local files, the
        /// lower-resolution object is destroyed via execOnNextUpdate rather than at once, and
        /// allSlicesLoaded then receives slicesWrapper.
        /// </summary>
        private static void downloadAndCreateSlicesV2(this SlicePack self, FileX downloadFolder, TaskQueueV3<bool> downloadQueue, GameObject slicesWrapper, GameObject goWithLowerResVersion, System.Action<System.Exception> onError, System.Action<GameObject> allSlicesLoaded = null)
        {
            self.addDownloadSliceTasksIfNeeded(downloadFolder, downloadQueue, onError, () =>
            {
                MainThread.InvokeAsync(() =>
                {
                    createCubeSlices(self, downloadFolder, slicesWrapper);
                    if (goWithLowerResVersion != null)
                    {
                        goWithLowerResVersion.execOnNextUpdate(() =>
                        {
                            goWithLowerResVersion.aEx_destroy();
                        });
                    }
                    allSlicesLoaded?.Invoke(slicesWrapper);
                });
            });
        }

        /// <summary>
        /// Expects every slice file to exist already under its hashed name. Face i is built from
        /// source i, so the pack's source order decides which cube side each image lands on.
        /// </summary>
        private static void createCubeSlices(SlicePack self, FileX downloadFolder, GameObject slicesWrapper)
        {
            for (int i = 0; i < self.sources.Count; i++)
            {
                FileX localSliceFile = self.getSliceHashedFileName(i, downloadFolder);
                slicesWrapper.aEx_addChild(createCubeSliceX(localSliceFile, i));
            }
        }
        private static GameObject createCubeSliceX(FileX localSliceFile, int sliceNr)
        {
            Texture2D tex = IO.loadTextureFromFile(localSliceFile);

            GameObject go = GameObject.CreatePrimitive(PrimitiveType.Quad);
            go.name = "CubeSlide " + sliceNr;
            // The -1 X scale mirrors the quad horizontally.
            go.transform.localScale = new Vector3(-1, 1, 1);
            go.GetComponent<MeshRenderer>().material.SetTexture("_MainTex", tex);
            go.GetComponent<Renderer>().aEx_setShader(Photosphere.USED_SPHERE_SHADER_NAME);

            applyFaceLocalPose(go, sliceNr);
            return go;
        }

        /// <summary>
        /// Places a face on a cube of side 1 centred on the parent, and since a Quad is 1 by 1 the
        /// faces meet edge to edge: index 0 is -X, 1 is +X, 2 is +Y, 3 is -Y, 4 is +Z and 5 is -Z,
        /// each offset by 0.5. Any other index leaves the face at the local origin, unrotated.
        /// </summary>
        private static void applyFaceLocalPose(GameObject face, int sliceNr)
        {
            float halfCube = 0.5f;
            switch (sliceNr)
            {
                case 1:
                    face.transform.localPosition = new Vector3(halfCube, 0, 0);
                    face.transform.localEulerAngles = new Vector3(0, 90, 0);
                    break;
                case 0:
                    face.transform.localPosition = new Vector3(-halfCube, 0, 0);
                    face.transform.localEulerAngles = new Vector3(0, 270, 0);
                    break;

                case 2:
                    face.transform.localPosition = new Vector3(0, halfCube, 0);
                    face.transform.localEulerAngles = new Vector3(270, 0, 0);
                    break;
                case 3:
                    face.transform.localPosition = new Vector3(0, -halfCube, 0);
                    face.transform.localEulerAngles = new Vector3(90, 0, 0);
                    break;
                case 4:
                    face.transform.localPosition = new Vector3(0, 0, halfCube);
                    face.transform.localEulerAngles = new Vector3(0, 0, 0);
                    break;
                case 5:
                    face.transform.localPosition = new Vector3(0, 0, -halfCube);
                    face.transform.localEulerAngles = new Vector3(180, 0, 180);
                    break;
            }
        }

        /// <summary>
        /// Shows how to engineer a cubemap in unity
        /// </summary>
        /// <param name="gameObject"></param>
        [System.Obsolete("Only example code to help writing the createCubeSliceX method", true)]
        private static void exampleCodeToCreateACubeMapFromSingleJpg(GameObject gameObject)
        {
            // Obsolete with error set to true, so it cannot be called. It cuts a horizontal strip
            // into six equal-width faces, e.g. a 600-pixel strip gives columns starting at x 0,
            // 100 and on to 500. Its face order (1 is +Z, 2 is +X) differs from
            // applyFaceLocalPose.
            Texture2D tex = Resources.Load<Texture2D>("Textures/TestCubeMap");

            Texture2D[] temp_tex = new Texture2D[6];
            GameObject[] slides = new GameObject[6];
            int textureSize = 100;
            int halfCube = textureSize / 2;

            // Take each subimage and turn it into a texture.
            for (int i = 0; i < 6; i++)
            {
                Color[] temp_image = tex.GetPixels((tex.width / 6 * i), 0, tex.width / 6, tex.height);
                temp_tex[i] = new Texture2D(tex.width / 6, tex.height);
                temp_tex[i].SetPixels(temp_image);
                temp_tex[i].Apply();

                slides[i] = GameObject.CreatePrimitive(PrimitiveType.Quad);
                slides[i].name = "CubeSlide " + i;
                slides[i].transform.parent = gameObject.transform.transform;
                slides[i].transform.localScale = new Vector3(textureSize, textureSize, textureSize);
                slides[i].GetComponent<MeshRenderer>().material.SetTexture("_MainTex", temp_tex[i]);
            }

            // Position each texture so it looks like a cubemap.
            slides[0].transform.localPosition = new Vector3(-halfCube, 0, 0);
            slides[0].transform.localEulerAngles = new Vector3(0, 270, 0);

            slides[1].transform.localPosition = new Vector3(0, 0, halfCube);
            slides[1].transform.localEulerAngles = new Vector3(0, 0, 0);

            slides[2].transform.localPosition = new Vector3(halfCube, 0, 0);
            slides[2].transform.localEulerAngles = new Vector3(0, 90, 0);

            slides[3].transform.localPosition = new Vector3(0, 0, -halfCube);
            slides[3].transform.localEulerAngles = new Vector3(180, 0, 180);

            slides[4].transform.localPosition = new Vector3(0, -halfCube, 0);
            slides[4].transform.localEulerAngles = new Vector3(90, 0, 0);

            slides[5].transform.localPosition = new Vector3(0, halfCube, 0);
            slides[5].transform.localEulerAngles = new Vector3(270, 0, 0);

        }
        

    }


}
