/*
 * Wraps one of two camera-frame providers behind the same IWebCamSource interface and forwards
 * each interface call to it. The provider is chosen on first use from useNativeSource: the native
 * or default component is fetched or added on the same object, and the other one, if present, is
 * disabled. Enabling or disabling this component does the same to the chosen provider.
 */
using UnityEngine;

namespace UcCamera
{
    public class WebCamSettings
    {
        public int frameWidth; // larger frame size (texture probably with some rotation on ios devices)
        public int frameHeight; // smaller frame size 
        public bool colorImg;
        public bool flipImage;
        public bool nativeRenderingSupported;
    }

    [RequireComponent(typeof(ARBackground))]
    public class WebCamSource : MonoBehaviour, IWebCamSource
    {
        /// <summary>
        /// Read only the first time the provider is resolved; changing it afterwards keeps the
        /// earlier choice.
        /// </summary>
        public bool useNativeSource = false;
        private IWebCamSource actualWebCamSource;
        
        /// <summary>
        /// With createIfNull false this returns null when no AR background exists yet, and
        /// otherwise whatever WebCamSource it already carries, possibly none; with true it adds one
        /// to the AR background if missing.
        /// </summary>
        public static WebCamSource instance(bool createIfNull)
        {
            if (!createIfNull)
            {
                if (!UserHead.hasArBackgroundCreated())
                    return null;
                
                return UserHead.arBackground.GetComponent<WebCamSource>();
            }
            return CoreUnityExtensions.aEx_GetOrAddComponent<WebCamSource>(UserHead.arBackground);
        } 
        
        private IWebCamSource getActualSource()
        {
            // Cached after the first call, so every later call reaches the same provider.
            if (actualWebCamSource == null)
            {
                if (useNativeSource)
                {
                    GameObjectExtensions.aEx_setEnabledIfFound<DefaultWebCamSource>(gameObject, false);

                    actualWebCamSource = CoreUnityExtensions.aEx_GetOrAddComponent<NativeWebCamSource>(gameObject);
                }
                else
                {
                    GameObjectExtensions.aEx_setEnabledIfFound<NativeWebCamSource>(gameObject, false);

                    actualWebCamSource = CoreUnityExtensions.aEx_GetOrAddComponent<DefaultWebCamSource>(gameObject);
                }
            }

            return actualWebCamSource;
        }

        /// <summary>
        /// Cast because the interface has no enabled flag; the provider was obtained as a component
        /// through GetOrAddComponent.
        /// </summary>
        public void OnEnable()
        {
            (getActualSource() as MonoBehaviour).enabled = true;
        }

        public void OnDisable()
        {
            (getActualSource() as MonoBehaviour).enabled = false;
        }


        public void removeFrameListener()
        {
            getActualSource().removeFrameListener();
        }

        public void setFrameListener(System.Func<IWebCamSource, WebCamSettings, bool> frameListener)
        {
            getActualSource().setFrameListener(frameListener);
        }

        public byte[] getByteArray()
        {
            return getActualSource().getByteArray();
        }

        public bool useColor()
        {
            return getActualSource().useColor();
        }

        public bool useGray()
        {
            return getActualSource().useGray();
        }

        public void reset()
        {
            getActualSource().reset();
        }

        public Color32[] getColorPixels()
        {
            return getActualSource().getColorPixels();
        }

        public void setRequestedFrameSize(int width, int height)
        {
            getActualSource().setRequestedFrameSize(width, height);
        }
    }
}
