/*
 * Shows a full-screen live camera preview with a back button and a shutter icon, and saves one
 * shot as a JPEG into the given file. createUi starts the camera before building the preview,
 * because the preview panel's proportions are read from the running texture. A lifecycle listener
 * on the target then starts the camera on enable and stops it on disable. Pressing the shutter
 * rotates the frame a quarter turn, writes it to the file's full path and hands the file to the
 * callback; by default the camera is stopped afterwards.
 */
using System;
using System.IO;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Controls;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UcCamera
{
    [Obsolete("Use TakePhotoHud instead", true)]
    public class TakePhotoUI : UiScreen
    {
        /// <summary>
        /// When true, takePhoto stops and destroys the camera texture after saving, which also
        /// restores the saved frame rate.
        /// </summary>
        private bool disableCameraAfterPhotoAgain = true;

        private FileX file;
        private Action<FileX> onPhotoTaken;
        /// <summary>
        /// Requested capture size only; the device may deliver another resolution, and takePhoto
        /// uses whatever size the texture reports.
        /// </summary>
        private int requestedFrameHeight = 720;
        private int requestedFrameWidth = 1280;
        private WebCamTexture camTexture;
        /// <summary>
        /// Frame rate in force before OnEnable changed it, put back by StopCamTexture.
        /// </summary>
        private int targetFrameRate;
        private GameObject thisTargetGO;
        private SimpleUiScreen uiScreen;
        private RawImage camPreviewImage;

        public TakePhotoUI(FileX file, Action<FileX> onPhotoTaken)
        {
            this.file = file;
            this.onPhotoTaken = onPhotoTaken;
        }
        
        public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
        {
            // The camera must be running before AddCamTextureUi, which reads its width and height
            // and binds it to the preview.
            if (camTexture == null)
                PlayCamTexture();

            AddImageArtefact(target);

            AddCamTextureUi(f, target);

            AddHeaderAndCamIcon(ui, f, target);

            target.aEx_GetOrAddComponent<LifecycleListener>()
                .setup(OnEnable, OnDisable);

            thisTargetGO = target;
            uiScreen = ui;
        }

        private void AddImageArtefact(GameObject target)
        {
            //add a color similar to webgl player runtime. 
            // if we had a background image or material it would be better to do this as a RawImage ui element
            // which is slightly more involved
            Image image = target.AddComponent<Image>();
            image.color = ColorUtil.HexToColor("211616FF");
        }

        private void AddHeaderAndCamIcon(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
        {
            GameObject headerHorizontalPanel = target.aEx_addChild(f.newHorizontalPanel());

            headerHorizontalPanel.aEx_addChild(f.newDefaultBackButton(a => { StopCamTexture(); }));

            headerHorizontalPanel.aEx_addChild(f.newPlaceholder(0.9f), false);

            GameObject lowerHorizontalPanel = target.aEx_addChild(f.newHorizontalPanel());

            f.initTransformStretchMiddle(lowerHorizontalPanel);

            lowerHorizontalPanel.aEx_addChild(f.newPlaceholder(0.9f), false);

            lowerHorizontalPanel.aEx_addChild(
                f.newImage("UcSimpleUi/SimpleUi/Icons/white/camera", 0.1f,
                    a => { onPhotoTaken(takePhoto()); }, maxHeight: -1f), false);
        }

        private void AddCamTextureUi(SimpleUiFactory f, GameObject target)
        {
            // Long side over short side, so the ratio is at least 1 whatever the orientation:
            // 1280x720 and 720x1280 both give 1280/720 ≈ 1.78.
            float camFrameWidthRelative = camTexture.width > camTexture.height
                ? (float) camTexture.width / (float) camTexture.height
                : (float) camTexture.height / (float) camTexture.width;

            GameObject camPanelHorizontal = target.aEx_addChild(
                f.newRawImagePanel(camFrameWidthRelative));

            GameObject camPreview = camPanelHorizontal.aEx_addChild(f.newRawImage(camTexture));
            camPreviewImage = camPreview.GetComponentInChildren<RawImage>(true);
        }

        private void OnEnable()
        {
            targetFrameRate = Application.targetFrameRate;
            // -1 lets the platform use its default rate instead of the app's cap while the preview
            // runs.
            Application.targetFrameRate = -1;

            if (camTexture == null)
                PlayCamTexture();
        }

        private void PlayCamTexture()
        {
            camTexture = new
                WebCamTexture(requestedFrameWidth, requestedFrameHeight); // run hd by default no matter on the size used in the end to compress
            camTexture.Play();

            // A restart after the UI exists creates a new texture, so the existing preview is
            // pointed at it; on the first call from createUi the preview does not exist yet and is
            // built afterwards with the texture directly.
            if (thisTargetGO != null)
            {
                if (camPreviewImage != null)
                    camPreviewImage.texture = camTexture;
            }
        }

        private void OnDisable()
        {
            StopCamTexture();
        }

        private void StopCamTexture()
        {
            Application.targetFrameRate = targetFrameRate;
            if (camTexture != null)
            {
                camTexture.Stop();
                UnityEngine.Object.DestroyImmediate(camTexture);
            }
        }

        private FileX takePhoto()
        {
            if (camTexture == null)
            {
                Debug.LogError("Camera texture was null");
                return null;
            }

            // Width and height are swapped because the pixels are turned a quarter turn before
            // being set.
            Texture2D tex =
                new Texture2D(camTexture.height,
                    camTexture.width);

            Color32[] px = camTexture.GetPixels32();
            px = rotateTextureGrid(px, camTexture.width, camTexture.height);

            tex.SetPixels32(px);
            tex.Apply();

            File.WriteAllBytes(file.getFullPath(), tex.EncodeToJPG());

            UnityEngine.Object.Destroy(tex);
            if (disableCameraAfterPhotoAgain) StopCamTexture();
            return file;
        }

        private Color32[] rotateTextureGrid(Color32[] pixels, int width, int height)
        {
            var rotatedPixels = new Color32[width * height];

            // Source pixel (x=j, y=i) goes to column i, row width-1-j of a grid that is height
            // pixels wide. Example with width 2, height 1: pixels[0] lands at index 1 and
            // pixels[1] at index 0.
            for (var i = 0; i < height; i++)
            for (var j = 0; j < width; j++)
                rotatedPixels[i + (width - 1 - j) * height] = pixels[j + i * width];
            return rotatedPixels;
        }
    }
}
