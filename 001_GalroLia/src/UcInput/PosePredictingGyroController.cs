using UnityEngine;
using UnityEngine.Events;
using System;


namespace UcInput
{
    public class PosePredictingGyroController : MonoBehaviour
    {
        public UnityEventQuaternion OnRotation; //!< Subscribe to this in order to get the rotation from gyro
        public int updateRateInMicroSec = 10000; //!< Desired rate at which events will be propagated (in microseconds), 15000 means every 15 milliseconds
        public float predictionTimeInSec = 0.04f; //!< Estimated time in seconds for generating the next frame, 0.04 is to good to be true ( 12 ms for ios is realistic)
        [Range(0f, 1f)]
        public float kFilter = 0.98f; //!< Used to smooth out the pose, only for android. IOS uses Sensor Library
        public bool flipXAxis;          //!< Disable gyro for one or more of the axis
        public bool flipYAxis;          //!< Disable gyro for one or more of the axis
        public bool flipZAxis;          //!< Disable gyro for one or more of the axis
        public bool useCompass;         //!< Use compass for correction of dead-reckoning system

        //dev:
        private ComplementaryFilter compFilter;
        private PosePredictor posePredictor;

        //dev: these 2 are for "portrait" only! therefore flipped X and Z axis here.
        //this is the flip transform from Sensors frame to the World frame
        //this auto-flips between "up-down" and "left-right"
        //no further matrix needed to account for "upside-down" or similar: cts-matrix does not know anything about orientation and is not affected by it
        private Quaternion worldToScreenQ = new Quaternion(0, 0, 0, 1); //!< flip Q of the Z axis
        //flip from device frame (native sensor frame) to Unity's (same as for example assetModel etc.)
        private Quaternion filterToWorldQ = Quaternion.Euler(-90, 0, 0); //!< flip Q of the X axis

        private Vector3 gyro = Vector3.zero;
        private float timestamp = 0f;
        private Quaternion rotfix = Quaternion.identity;
        private ScreenOrientation lastOrientation;


        private float compassOrientationDeltaY;
        private CompassController compass;


        
        /**
         * @brief mostly for configuration
        **/
        void OnEnable()
        {
            if (useCompass)
            {
                compass = gameObject.aEx_GetOrAddComponent<CompassController>();
                compass.OnCompassSamplingUpdate += onCompassCallback;
            }
        }

        void OnDisable()
        {
            if (useCompass)
            {
                compass.OnCompassSamplingUpdate -= onCompassCallback;
            }
        }

        void Start()
        {
            if (OnRotation == null)
            {
                OnRotation = new UnityEventQuaternion();
            }
            lastOrientation = Screen.orientation;
            setScreenTransform(lastOrientation);
            compFilter = new ComplementaryFilter(kFilter);
            posePredictor = new PosePredictor(predictionTimeInSec);

            //start the android listener plugin (attention: class changes!)
            AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"); //dev: part of naming is based on doc-ref in plugins!
            AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");

            AndroidJavaClass sensorPluginClass = new AndroidJavaClass("com.zenterio.androidutils.AndroidSensorController");
            AndroidJavaObject listenerObj = sensorPluginClass.CallStatic<AndroidJavaObject>("instance");
            //this somehow belongs to the android-plugin source - not shared atm!
            listenerObj.Call("init", gameObject.name, updateRateInMicroSec, currentActivity);

            setup();
        }

        void Update()
        {
            ScreenOrientation curOrientation = Screen.orientation;
            //check if orientation changed
            if (curOrientation != lastOrientation)
            {
                setScreenTransform(curOrientation);
                lastOrientation = curOrientation;
            }
            Quaternion currOrientation = getCurrentOrientation();



            if (useCompass)
            {
                Vector3 euler = currOrientation.eulerAngles + (new Vector3(0, compassOrientationDeltaY, 0));
                OnRotation.Invoke(Quaternion.Euler(euler));
            }
            else
            {
                OnRotation.Invoke(currOrientation);
            }
        }

        /**
         * if we are on a camera: rotation fuser preferred
         * otherwise: set values directly to transform's rotation!
        **/
        private void setup()
        {
            if (GetComponent<Camera>() != null)
            {
                RotationFuser rotFuser = GetComponent<RotationFuser>();
                if (rotFuser == null)
                {
                    Transform targetTransform = (gameObject.transform);
                    OnRotation.AddListener((rot) => { targetTransform.rotation = rot; });
                    Debug.LogWarning("Found NO rotation fusion component, will pass rotation values directly to the camera's transform");
                }
                else
                {
                    OnRotation.AddListener(rotFuser.OnGyroRotationUpdate);
                }
            }
            else
            {
                Debug.LogWarning("The PosePredictingGyroController component is not attached to camera, is this intended?");
            }
        }

        public Quaternion getCurrentOrientation()
        {
            return fix(getOrientation(), flipXAxis, flipYAxis, flipZAxis);
        }


        /**
         * apply screen / world transform on orientation
        **/
        private Quaternion getOrientation()
        {
            Quaternion Q = compFilter.getOrientation();
            //apply the extrapolation to counteract the gyro's latency  
            Quaternion predQ = posePredictor.getPrediction(Q, gyro, timestamp);

            //transform to Unity's frame (-90° on X axis)
            Quaternion unityQ = filterToWorldQ * predQ;

            //transform to be as if always referring do portrait mode frame
            unityQ *= worldToScreenQ;

            return unityQ;
        }


        /**
         * @brief since android-gyro differs somehow, default is flipping for android ->for ios maybe no axis at all must be flipped
         **/
        private Quaternion fix(Quaternion q, bool flipXAxis, bool flipYAxis, bool flipZAxis)
        {
            if (flipXAxis || flipYAxis || flipZAxis)
            {
                Vector3 euler = new Quaternion(q.x, q.y, -q.z, -q.w).eulerAngles;
                return Quaternion.Euler(flipXAxis ? -euler.x : euler.x, flipYAxis ? -euler.y : euler.y, flipZAxis ? -euler.z : euler.z);
            }

            return new Quaternion(q.x, q.y, -q.z, -q.w);
        }

        /**
         * This sets the screen-to-world transform (to be applied to Unity's default)
         * in fact this always means the same vertical portrait orientation is assumed - what's visible on device actually changes direction according when screen it actually rotated
         * however it works this way, so everything is as expected (as if the device was turned). Only wrinkle: there is one deficit in that case...
         * the ipad has 2 side-buttons that do not get recognized as it is not aware of it's left/right flipping
         **/
        private void setScreenTransform(ScreenOrientation newOrientation)
        {
            worldToScreenQ = new Quaternion(0, 0, 0, 1);

            switch (newOrientation)
            {
                case ScreenOrientation.Portrait:
                    break;
                case ScreenOrientation.LandscapeLeft:
                    worldToScreenQ = Quaternion.Euler(0, 0, -90);
                    break;
                case ScreenOrientation.LandscapeRight:
                    worldToScreenQ = Quaternion.Euler(0, 0, 90);
                    break;
                case ScreenOrientation.PortraitUpsideDown:
                    worldToScreenQ = Quaternion.Euler(0, 0, 180);
                    break;
            }
        }

        // Event callbacks
        public void onAccelCallback(string msg)
        {
            string[] tmp = msg.Split('#');
            compFilter.addAccelMeasurement(new Vector3(-float.Parse(tmp[0]), -float.Parse(tmp[1]), -float.Parse(tmp[2])), Time.realtimeSinceStartup);
        }

        public void onGyroCallback(string msg)
        {
            string[] tmp = msg.Split('#');
            gyro = new Vector3(float.Parse(tmp[0]), float.Parse(tmp[1]), float.Parse(tmp[2]));
            compFilter.addGyroMeasurement(new Vector3(float.Parse(tmp[0]), float.Parse(tmp[1]), float.Parse(tmp[2])), Time.realtimeSinceStartup);
            timestamp = Time.realtimeSinceStartup;
        }


        public void onCompassCallback(float orientationDeltaY)
        {
            this.compassOrientationDeltaY = orientationDeltaY;
        }


        private float getAngle(float angle)
        {
            return ((angle > 359.9f) ? (angle - 360f) : angle);
        }
    }
}
