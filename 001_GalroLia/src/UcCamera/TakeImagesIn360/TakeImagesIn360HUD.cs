/*
 * Button screen for the take-images-in-360 flow. It is loaded from the TakeImagesIn360HUD prefab
 * and each button is wired by name. project, currentSlide and changeBgDistance are filled in by
 * whoever shows the screen (TakeImagesIn360Start) and must be set before a button is pressed.
 * Taking an image runs CmdPlaceCurrentCamFrameIn3dSpace, and undo pops the last command from the
 * shared UndoRedoCommandManager.
 */
using System;

using UcInput;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.UI;
using UnityEngine;
using UnityEngine.Events;

namespace UcCamera.TakeImagesIn360
{
    internal class TakeImagesIn360HUD : MonoBehaviour, UiScreen
    {
        public float zoomSpeed = 10;

        public UcHoloplayer.DataModel.Project project;
        public Slide currentSlide;

        /// <summary>
        /// Receives a signed change of the AR background's distance; the zoom buttons pass plus or
        /// minus zoomSpeed.
        /// </summary>
        internal Action<float> changeBgDistance;

        #region UiScreen methods
        public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
        {
            UiInjectionLinkMap uiEl = f.loadUiFromPrefab(target, "TakeImagesIn360HUD");

            uiEl.setupButton("btnUndo", a => {
                UndoRedoCommandManager.undoLastCmd();
            });
            uiEl.setupButton("btnAddNewCenterSphere", a => {
                throw new NotImplementedException("btnAddNewCenterSphere");
            });
            uiEl.setupButton("btnFinish", a => {
                throw new NotImplementedException("btnFinish");
            });
            uiEl.setupButton("btnTakeImage", a => {
                new Commands.CmdPlaceCurrentCamFrameIn3dSpace(currentSlide , project.getProjectFolder(true)).execute();
            });

            // Zoom plus passes -zoomSpeed. With the handler from TakeImagesIn360Start and the
            // default 10, the background's local z goes from 50 to 40.
            uiEl.setupButton("btnZoomPlus", a => {
                changeBgDistance(-zoomSpeed);
            });

            uiEl.setupButton("btnZoomMinus", a => {
                changeBgDistance(zoomSpeed);
            });

            uiEl.setupButton("btnShowHideCamera", a =>
             {
                 ARBackground bg = ARBackground.instance(false);
                 if (bg != null)
                 {
                     // Touch rotation is on exactly while the camera image is hidden, and it is
                     // reset once the camera shows again.
                     bg.aEx_setEnabled(!bg.enabled);
                     RotationByTouchV2.instance(true).aEx_setEnabled(!bg.enabled); //also activate touch rotation if cam not visible
                     if (bg.enabled)
                     {
                         UcInput.RotationFuser.instance(true).resetTouchRotation();
                     }
                 }
             });

            uiEl.setupButton("btnShrinkToThumbnails", a =>
            {
                throw new NotImplementedException("btnFinish");
            });

        }
        #endregion

    }
}
