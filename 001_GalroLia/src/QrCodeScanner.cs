/*
 * Lives on the AR background object and scans camera frames for QR codes. Each time the countdown
 * timer fires, it reads pixels from the cached background texture on the main thread and decodes
 * them with ZXing on a new thread. scannerIsBusy keeps at most one scan in flight. Any result is
 * broadcast on the main thread under QR_MARKER_FOUND. The cached texture is cleared on disable or
 * when the background texture changes, so the next tick fetches it again.
 */
using System;
using System.Threading;
using UcCamera;
using UnityEngine;
using UnityEngine.Assertions;
using ZXing;
using Debug = UnityEngine.Debug;

/// <summary>
/// Scans the AR background texture for QR codes on a background thread
/// and broadcasts found results via the EventBus.
/// </summary>
[RequireComponent(typeof(ARBackground))]
public class QrCodeScanner : MonoBehaviour {

    /// <summary>
    /// EventBus event name that listeners subscribe to for decoded results.
    /// </summary>
    public const String QR_MARKER_FOUND = "qrMarkerFound";

    public bool tryInverted;
    public bool tryRotated;
    public float updateRateInSeconds = .1f;

    private BarcodeReader breader;
    private Texture cameraTexture;

    /// <summary>
    /// Set on the main thread before a scan starts and cleared by the worker thread when it ends.
    /// </summary>
    private bool scannerIsBusy;
    private float timeSum;

    private Func<bool> onTimerRestart = TimerCountdown.newTimeCounter(.1f);


    /// <summary>
    /// With createIfNull false, returns null when no AR background exists yet instead of creating
    /// the component.
    /// </summary>
    public static QrCodeScanner instance(bool createIfNull) {
        if (!createIfNull) {
            if (!UserHead.hasArBackgroundCreated())
                return null;

            return UserHead.arBackground.GetComponent<QrCodeScanner>();
        }

        return UserHead.arBackground.aEx_GetOrAddComponent<QrCodeScanner>();
    }

    void Awake() {
        breader = new BarcodeReader();
        onTimerRestart = TimerCountdown.newTimeCounter(updateRateInSeconds);
    }

    public void OnEnable() {
        // A changed background texture clears the cache so scanning switches to the new source.
        EventBus.AddEventListener(this, "onArBackgroundTextureChanged", reset);
    }

    public void OnDisable() {
        cameraTexture = null;
    }

    public void reset() {
        cameraTexture = null;
    }

    private void Update() {
        if (!onTimerRestart())
            return;

        startQrScannerThread();
    }

    private void startQrScannerThread() {
        // Lazily fetches the background texture; with no ARBackground available the scanner turns
        // itself off.
        if (cameraTexture == null) {
            ARBackground arBackground = ARBackground.instance(true);

            if (arBackground == null) {
                enabled = false;
                return;
            }

            cameraTexture = arBackground.getBackgroundTexture();
        }

        if (cameraTexture != null && !scannerIsBusy) {
            if (cameraTexture is WebCamTexture) {
                var webCamTexture = cameraTexture as WebCamTexture;
                // Skips ticks without a new camera frame so the same image is not decoded twice.
                if (!webCamTexture.didUpdateThisFrame) return;
                // GetPixels32 copies the pixels into an array here on the main thread, so the
                // worker thread never touches the Unity texture.
                startScanning(webCamTexture.GetPixels32(), cameraTexture.width, cameraTexture.height);
            }
            else if (cameraTexture is Texture2D) {
                startScanning((cameraTexture as Texture2D).GetPixels32(), cameraTexture.width, cameraTexture.height);
            }
            else
                Debug.LogWarning("cameraTexture=" + cameraTexture + " has no usable type for QR scanner");
        }
    }

    private void startScanning(Color32[] frame, int frameWidth, int frameHeight) {
        scannerIsBusy = true;
        Thread t = new Thread(() => {
            // Options are copied on every scan, so Inspector changes apply from the next scan.
            breader.TryInverted = tryInverted;
            breader.AutoRotate = tryRotated;
            Result res = breader.Decode(frame, frameWidth, frameHeight);

            if (res != null)
                MainThread.InvokeAsync(() => {
                    if (enabled)
                        EventBus.Broadcast(QR_MARKER_FOUND, res, this); //because Result also contains the MonoClass we need to link it in the EventBus.
                });

            // Cleared whether or not a code was found, allowing the next tick to start a new scan.
            scannerIsBusy = false;
        });
        t.Start();
    }

}
