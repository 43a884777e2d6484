using UnityEngine;
using RenraVo.SimpleUi.Util;
using UcCamera;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.XR;

namespace UcInput
{
    /// <summary>
    /// let's user click canvas by holding device in preferred angle for some seconds.
    /// </summary>
    public class HandsfreeClick : MonoBehaviour
    {
        private CameraMovementDetector movementDetector;
        private InputHelper inpHelper;

        [TooltipAttribute("How long there has to be no movement to trigger the click (in seconds)")]
        public float noMovementFinishTime = 1.5f;           //!< How long there has to be no movement to trigger the click (in seconds)
        [TooltipAttribute("How often the progress bar status is updated (5 means every 5 percent)")]
        [Range(0.1f, 100f)]
        public float noMovementStatusUpdateInterval = 5f;   //!< How often the progress bar status is updated (5 means every 5 percent)
        private Image progressBar = null;
        private bool noMovementActive;
        private float noMovementStart;
        private float noMovementLastUpdate;
        [TooltipAttribute("maximal time between last update and new start event to count as the same new movement event")]
        public float maxTimeDelta = 0.5f;                   //!< maximal time between last update and new start event to count as the same new movement event
        private float curPercentage;
        private GameObject toClick;


        #region screenUi
        private float uiSize = 0.08f;
        private float ringSize = 0.06f;
        private float dotSize = 0.036f;

        [Tooltip("Distance between the crosshair and the camera")]
        public float distanceToCamera = 0.5f;

        public string imageForDot = "UcSimpleUi/SimpleUi/Icons/blueRing";
        public string imageForRing = "UcSimpleUi/SimpleUi/Icons/orangeRing";

        private GameObject crosshairUi;
        #endregion

        private const float sizeFactor = 25f; //!< factor for size to determine how close it has to hover over an object to march it's size. Higher values mean more precision required, but also more misclicks. Object center size (for current dot size) is size /factor


        #region instaniation stuff
        public static HandsfreeClick instance(bool createIfNull)
        {
            GameObject mainCam = UserHead.mainCamera; //->adding component to child camera does not work! someone is doing parent settings later on...
            if (!createIfNull)
            {
                return mainCam.GetComponent<HandsfreeClick>();
            }
            HandsfreeClick hfc = mainCam.aEx_GetOrAddComponent<HandsfreeClick>();
            mainCam.aEx_GetOrAddComponent<CameraMovementDetector>();
            return hfc;
        }

        internal void validateIfRunningCorrectly()
        {
        }

        public static bool useAutoCursorClicker(bool enableAutoClicking)
        {
            if ((VRHelper.IsExternalMainCam) || VRHelper.IsHmd())
            {
                enableAutoClicking = true;
            }
            if (VRHelper.hasExternalControllersEnabled())
            {
                if (VRHelper.isGearVr())
                {//GearVR currently reports hasExternalControllersEnabled = true, even though it doesn't.
                    Debug.LogError("GearVR returns hasExternalControllersEnabled = true!");
                }
                else
                {//otherwise this is very likely that there is a solution already
                    enableAutoClicking = false;
                }
            }
            return instance(enableAutoClicking).aEx_setEnabled(enableAutoClicking);
        }
        #endregion

        private void Awake()
        {
            createCrosshairUi();

            //click on ui elements needs some sort of physics reycaster
            if (GetComponent<PhysicsRaycaster>() == null)
            {
                gameObject.AddComponent<PhysicsRaycaster>();
            }
        }

        private void OnEnable()
        {
            setCameraMovementDetectorRef(GetComponent<CameraMovementDetector>());
            EventBus.AddEventListener<CameraMovementDetector>(this, "camera movement detector started", setCameraMovementDetectorRef);
            EventBus.AddEventListener(this, "camera movement detector enabled", cameraMovementDetectorEnabled);
            EventBus.AddEventListener(this, "camera movement detector disabled", cameraMovementDetectorDisabled);

            crosshairUi.aEx_SetActive(true);

            EventBus.AddEventListener(this, "GearVrClick", triggerClick); //special handling for samsung gear vr
        }


        private void OnDisable()
        {
            if (movementDetector != null)
            {
                movementDetector.OnNoMovementStart.RemoveListener(onNoMoveStartCallback);
                movementDetector.OnNoMovementEnd.RemoveListener(nomoveEnd);
            }

            EventBus.RemoveAllEventListeners(this);

            crosshairUi.SetActive(false);
        }

        private void Start()
        {
            inpHelper = new InputHelper();
        }

        private void setCameraMovementDetectorRef(CameraMovementDetector reference)
        {
            if (reference == null)
            {
                return;
            }
            movementDetector = reference;
            movementDetector.OnNoMovementStart.AddListener(onNoMoveStartCallback);
            movementDetector.OnNoMovementEnd.AddListener(nomoveEnd);
        }

        private void cameraMovementDetectorEnabled()
        {
        }

        private void cameraMovementDetectorDisabled()
        {
            Debug.LogWarning("CameraMovementDetector was disabled!");
        }

        private void createCrosshairUi()
        {
            if (crosshairUi == null)
            {
                crosshairUi = gameObject.aEx_addChild(new GameObject("CrosshairUi"));
                crosshairUi.layer = LayerMask.NameToLayer("UI");

                //main canvas
                Canvas canvas = crosshairUi.aEx_GetOrAddComponent<Canvas>();
                canvas.renderMode = RenderMode.WorldSpace;
                canvas.sortingOrder = 10;

                //main size
                RectTransform crosshairRect = crosshairUi.aEx_GetOrAddComponent<RectTransform>();
                crosshairRect.SetWidth(uiSize);
                crosshairRect.SetHeight(uiSize);
                crosshairRect.localPosition = new Vector3(0, 0, distanceToCamera);

                CanvasGroup cg = crosshairUi.aEx_GetOrAddComponent<CanvasGroup>();
                cg.interactable = false;
                cg.blocksRaycasts = false; //do not block regular inputs



                #region dot
                //create dot
                GameObject crosshairDot = crosshairUi.aEx_addChild(new GameObject("Dot"));
                crosshairDot.layer = LayerMask.NameToLayer("UI");
                //size
                RectTransform dotRect = crosshairDot.aEx_GetOrAddComponent<RectTransform>();
                dotRect.sizeDelta = new Vector2(dotSize, dotSize);
                //image
                Image dotImage = crosshairDot.aEx_GetOrAddComponent<Image>();
                dotImage.sprite = IO.loadAsset<Sprite>(imageForDot);
                #endregion


                #region ring/ progress bar
                //create ring / progress bar
                GameObject crosshairRing = crosshairUi.aEx_addChild(new GameObject("Ring"));
                crosshairRing.layer = LayerMask.NameToLayer("UI");
                //size
                RectTransform ringRect = crosshairRing.aEx_GetOrAddComponent<RectTransform>();
                ringRect.sizeDelta = new Vector2(ringSize, ringSize);
                //image
                progressBar = crosshairRing.aEx_GetOrAddComponent<Image>();
                Sprite img = IO.loadAsset<Sprite>(imageForRing);
                progressBar.sprite = img;
                progressBar.type = Image.Type.Filled; //fills the ring
                progressBar.fillAmount = 0f;
                #endregion
            }
        }


        /************* Movement detector presented NoMov start Event ************/

        private void onNoMoveStartCallback()
        {
            noMoveStart();
        }

        /**
         * will be called NOT-in update-routine, so elements are requesting the data each time they change filling-ratio
        **/
        public bool noMoveStart()
        {
            if (inpHelper == null)
            {
                return false;
            }
            Vector2 sc = getScreenCenter();
            GameObject clickable = inpHelper.getClickableObjectAt(sc);
            //when it's not clickable
            if ((clickable == null) ||
            ((clickable.GetComponent<RenraVo.SimpleUi.Commands.OnClickCommand>() != null)
            && (!(clickable.GetComponent<RenraVo.SimpleUi.Commands.OnClickCommand>().triggerInStereoMode))))
            {//not clickable or not cliackble in preferred mode
                setProgressbar(0f);
                return false;
            }

            if ((!clickable.Equals(toClick))
            || ((Time.time - noMovementLastUpdate) > maxTimeDelta))
            {//clickable changed OR with to big delay
                toClick = clickable;
                noMovementStart = Time.time;
                setProgressbar(0f);
            }

            noMovementActive = true;
            StartCoroutine(runClickTimer());
            return true;
        }

        private static Vector2 getScreenCenter()
        {
            if (XRSettings.enabled)
            {
                return new Vector2(XRSettings.eyeTextureWidth / 2, XRSettings.eyeTextureHeight / 2);
            }
            else
            {
                return new Vector2(((Screen.width / 2f) * UnityEngine.Camera.main.rect.width), Screen.height / 2f);
            }
        }


        public void nomoveEnd()
        {
            StopCoroutine(runClickTimer());
            noMovementActive = false;
        }


        private System.Collections.IEnumerator runClickTimer()
        {
            while (noMovementActive)
            {
                //set progress bar
                curPercentage = (Time.time - noMovementStart) / noMovementFinishTime;
                if (curPercentage >= 1f)
                {//100%
                    triggerClick();
                }
                else if (((((Time.time - noMovementLastUpdate) / noMovementFinishTime) >= (noMovementStatusUpdateInterval / 100f))))
                { //interval-based UI state updates
                    setProgressbar(curPercentage);
                    noMovementLastUpdate = Time.time;
                }
                yield return null;
            }
        }

        /**
         * the original mouse click is also processed
        **/
        public void Update()
        {
            if (Input.GetMouseButtonUp(0))
            {
                triggerClick();
            }
        }

        private void triggerClick()
        {
            inpHelper.simulateClick(getScreenCenter());
            setProgressbar(0f);
            noMovementActive = false;
            noMovementStart = Time.time;
        }

        private void setProgressbar(float percentage)
        {
            progressBar.fillAmount = percentage;
        }
    }

}
