/*
 * Builds sphere GameObjects with ReverseNormals attached, textured with panorama images: either
 * one sphere with a single texture, or one sphere patch per image laid out on a latitude-longitude
 * grid. A Photosphere instance only stores default name, subdivisions, radius and texture; the
 * overloads feed these to the single-texture builder or load files first. Each built renderer gets
 * an OnDestroyListener that frees its material and texture through destroyTexture. Progress goes
 * to ProgressScreen under a key made from a caption plus the name or slice number.
 */
using UnityEngine.Events;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using System;

namespace UcHoloplayer.Photosphere
{
    public class Photosphere
    {
        /// <summary>
        /// Shared with CubeMapFactory, which gives cube faces the same shader. It is a mutable
        /// static, so changing it affects every object built afterwards.
        /// </summary>
        public static string USED_SPHERE_SHADER_NAME = "Unlit/UnlitTextureWithColor";

        public Photosphere(string name, int subdivisions, float radius, Texture2D texture)
        {
            this.name            = name;
            this.subdivisions    = subdivisions;
            this.radius          = radius;
            this.texture         = texture;
        }

        /// <summary>
        /// Defaults describe a radius-1 sphere at subdivision level 0 with no texture, so
        /// createPhotosphere() on a fresh instance returns null until texture is set.
        /// </summary>
        public Photosphere()
        {
            this.name               = "Photosphere";
            this.subdivisions       = 0;
            this.radius             = 1;
            this.texture            = null;
        }


        
        public string name { get; set; }
        public int subdivisions { get; set; }
        public float radius { get; set; }
        public Texture2D texture { get; set; }
       

        public GameObject createPhotosphere()
        {
            return createPhotosphere(name, subdivisions, radius, texture);
        }

        /// <summary>
        /// The texture is loaded before the builder runs; if loading yields null, the builder
        /// returns null.
        /// </summary>
        public GameObject createPhotosphere(string name, int subdivisions, float radius, FileX pathToImage)
        {
            return createPhotosphere(name, subdivisions, radius, IO.loadTextureFromFile(pathToImage));
        }
        /// <summary>
        /// dimX and dimY are not used; the call goes straight to the multi-image overload, which
        /// derives its own grid from the file count.
        /// </summary>
        public GameObject createPhotosphere(string name, int subdivisions, float radius, int dimX, int dimY, FileX[] pathsToImages)
        {
            return createPhotosphere(name, subdivisions, radius, pathsToImages);
        }

        
        /// <summary>
        /// Reports progress at 0, 35, 70 and 100. A null texture still reaches 100 so the progress
        /// entry closes, and null is returned. An empty or null name falls back to "Photosphere"
        /// for the object, but the progress key keeps the raw name.
        /// </summary>
        public GameObject createPhotosphere(string name, int subdivisions, float radius, Texture2D texture)
        {
            ProgressScreen.showProgress("createPhotoSphere" + name, 0);
            if (texture == null)
            {
                ProgressScreen.showProgress("createPhotoSphere" + name, 100);
                return null;
            }

            GameObject go = new GameObject(string.IsNullOrEmpty(name) ? "Photosphere" : name);

            MeshFilter mf = go.AddComponent<MeshFilter>();
            ProgressScreen.showProgress("createPhotoSphere" + name, 35);
            mf.mesh = OctahedronSphereCreator.Create(subdivisions, radius); // Generates the mesh for the sphere and allows us to render the sphere.
            go.AddComponent<MeshRenderer>();
            go.AddComponent<ReverseNormals>();

            ProgressScreen.showProgress("createPhotoSphere" + name, 70);
            go.GetComponent<Renderer>().aEx_setShader(USED_SPHERE_SHADER_NAME);
            go.GetComponent<Renderer>().material.mainTexture = texture;
            // When the GameObject is destroyed, the listener frees the renderer's own material and
            // its texture; the closure captures go.
            go.AddComponent<OnDestroyListener>().onDestroy = () => { destroyTexture(go); };

            Vector3 currentScale = go.transform.localScale;
            go.transform.localScale = new Vector3(currentScale.x, currentScale.y, currentScale.z);

            ProgressScreen.showProgress("createPhotoSphere" + name, 100);
            return go;
        }

        /// <summary>
        /// The grid comes from the image count: stacks = ceil(sqrt(total/2)) and slices =
        /// ceil(2*sqrt(total/2)). For 8 images sqrt(4)=2 gives 2 stacks by 4 slices, each patch
        /// spanning 90 degrees of longitude and 90 of latitude. For 5 images sqrt(2.5)≈1.58 gives 2
        /// by 4 = 8 cells, of which only 5 are filled. Images are used stack by stack, slice by
        /// slice.
        /// </summary>
        public GameObject createPhotosphere(string name, int subdivisions, float radius, FileX[] pathsToImages)
        {
            ProgressScreen.showProgress("createPhotoSphere" + name, 0);
            GameObject wrapper = new GameObject(string.IsNullOrEmpty(name) ? "Photosphere" : name);

            Shader shader = Shader.Find(USED_SPHERE_SHADER_NAME);

            ProgressScreen.showProgress("createPhotoSphere" + name, 20);
            int total = pathsToImages.Length;
            int stacks = (int)Math.Ceiling(Math.Sqrt(0.5f * total));
            int slices = (int)Math.Ceiling(Math.Sqrt(0.5f * total) * 2.0f);

            // The full circle and half circle are split into equal angular steps. With total 0
            // there are 0 stacks, so the loops never run and an empty wrapper is returned.
            float sliceOffset = 6.28318530f / (float)slices;
            float stackOffset = 3.14159265f / (float)stacks;

            int imgCnt = 0;
            // Each image adds an integer share of 80 percent, so progress can fall short before
            // the final 100; e.g. 3 images give 26 each, reaching 98.
            int progressPerCell = total > 0 ? 80 / total : 0;
            int currProgress = 20;
            // Generates a sphere containing multiple stacks and slices
            for (int stack = 0; stack < stacks; ++stack)
            {
                for (int slice = 0; slice < slices; ++slice)
                {
                    // Leaves only the inner loop; later stacks hit this check on their first cell,
                    // so the remaining grid cells stay empty.
                    if (imgCnt >= total)
                    {
                        break;
                    }
                    // Load in the current texture
                    Texture2D temp_tex = IO.loadTextureFromFile(pathsToImages[imgCnt]);
                    // A texture that fails to load leaves a hole. The cell is skipped but imgCnt
                    // still advances, so later images keep their cells.
                    if (temp_tex != null)
                    {
                        GameObject sphere = new GameObject("Slice i:" + stack + " j:" + slice);
                        MeshFilter mf = sphere.AddComponent<MeshFilter>();

                        mf.mesh = SphereGenerator.CreateSphere(radius, 64, 64, slice * sliceOffset, sliceOffset, stack * stackOffset, stackOffset);
                        sphere.AddComponent<MeshRenderer>();
                        sphere.AddComponent<ReverseNormals>();

                        sphere.GetComponent<Renderer>().material.shader = shader;
                        sphere.GetComponent<Renderer>().material.mainTexture = temp_tex;
                        sphere.AddComponent<OnDestroyListener>().onDestroy = () => { destroyTexture(sphere); };

                        wrapper.aEx_addChild(sphere);
                    }

                    // Increments the index
                    imgCnt += 1;

                    ProgressScreen.showProgress("createPhotoSphere" + name, currProgress += progressPerCell);
                }
            }
            ProgressScreen.showProgress("createPhotoSphere" + name, 100);
            return wrapper;
        }

        /// <summary>
        /// Renderer.material returns this renderer's own material instance, which is why it is
        /// destroyed here together with its main texture.
        /// </summary>
        private static void destroyTexture(GameObject g)
        {
            Material materialToDestroy = g.GetComponent<Renderer>().material;
            Texture2D mainTextureToDestroy = materialToDestroy.mainTexture as Texture2D;
            if (mainTextureToDestroy != null)
            {
                mainTextureToDestroy.destroy();
            }
            UnityEngine.Object.Destroy(materialToDestroy);
        }


        /// <summary>
        /// Builds only cell number of the same grid the multi-image overload makes for total
        /// images, so calls with number 0 to total-1 tile the sphere the same way. activeCellCnt
        /// counts cells row by row; e.g. total 8 (2 stacks by 4 slices) and number 5 select stack
        /// 1, slice 1, covering longitude 90 to 180 degrees and latitude 90 to 180 degrees. A
        /// number past the last cell leaves the MeshFilter without a mesh. Returns null if the
        /// texture fails to load.
        /// </summary>
        public GameObject createPhotosphereSlice(int number, int total, int subdivisions, float radius, FileX tex)
        {
            string progressCaption = "loadHdSlice#" + number;
            ProgressScreen.showProgress(progressCaption, 0);
            Texture2D mainTexture = IO.loadTextureFromFile(tex);
            if (mainTexture == null)
            {
                ProgressScreen.showProgress(progressCaption, 100);
                return null;
            }
            ProgressScreen.showProgress(progressCaption, 20);
            Shader shader = Shader.Find(USED_SPHERE_SHADER_NAME);

            GameObject sphere = new GameObject("Slice #" + number);

            int stacks = (int)Math.Ceiling(Math.Sqrt(0.5f * total));
            int slices = (int)Math.Ceiling(Math.Sqrt(0.5f * total) * 2.0f);

            float sliceOffset = 6.28318530f / (float)slices;
            float stackOffset = 3.14159265f / (float)stacks;

            int activeCellCnt = 0;
            MeshFilter mf = sphere.AddComponent<MeshFilter>();
            for(int stack = 0; stack < stacks; stack++)
            {
                // After the chosen cell is built the counter exceeds number, so this also stops
                // the outer loop.
                if(activeCellCnt > number)
                {
                    break;
                }
                for (int slice = 0; slice < slices; ++slice)
                {
                    if(activeCellCnt == number)
                    {
                        mf.mesh = SphereGenerator.CreateSphere(radius, 64, 64, slice * sliceOffset, sliceOffset, stack * stackOffset, stackOffset);
                        activeCellCnt++;
                        break;
                    }
                    activeCellCnt++;
                }
            }
            sphere.AddComponent<MeshRenderer>();
            sphere.AddComponent<ReverseNormals>();

            sphere.GetComponent<Renderer>().material.shader = shader;
            ProgressScreen.showProgress(progressCaption, 100);
            // Clamp keeps bilinear sampling at a patch's edges from wrapping to the opposite side
            // of the image, which would show as seams between patches.
            mainTexture.wrapMode = TextureWrapMode.Clamp;
            sphere.GetComponent<Renderer>().material.mainTexture = mainTexture;
            sphere.AddComponent<OnDestroyListener>().onDestroy = () => { destroyTexture(sphere); };
            return sphere;
        }

        [Obsolete("Not needed anymore", true)]
        private Texture2D createTexture(int dimX, int dimY, FileX[] filePaths)
        {
            // Obsolete with error set to true, so it cannot be called. It stitches dimX by dimY
            // images into one texture, taking the cell size from the first image and filling rows
            // from the top. With dimY 2, row j=0 goes to y=imgHeight because Texture2D rows start
            // at the bottom.
            Texture2D finalTexture = null;

            //Load Images from each file path
            System.Collections.Generic.List<byte[]> imageByteData = new System.Collections.Generic.List<byte[]>();
            foreach (FileX file in filePaths)
            {
                imageByteData.Add(System.IO.File.ReadAllBytes(file.path));
            }

            //Create texture from first image to get width and height
            Texture2D img1 = new Texture2D(2, 2);
            img1.LoadImage(imageByteData[0]);

            //Setup image dimensions
            int imgWidth = img1.width;
            int imgHeight = img1.height;

            //Creating new texture 
            finalTexture = new Texture2D(dimX * imgWidth, dimY * imgHeight);

            int imgCnt = 0;

            for (int j = 0; j < dimY; j++)
            {
                for (int i = 0; i < dimX; i++)
                {
                    //Creating temporary image to copy pixels from
                    img1.LoadImage(imageByteData[imgCnt]);

                    //Copying pixels from temporary image into final texture
                    finalTexture.SetPixels32(i * imgWidth, (((dimY - j) - 1)) * imgHeight, imgWidth, imgHeight, img1.GetPixels32());
                    imgCnt++;
                }
            }

            //Apply all SetPixel calls
            finalTexture.Apply();

            return finalTexture;
        }
    }
}
