/*
 * Creates a camera connection on Start. ConnectCamera, called separately, connects it and logs
 * once the camera is connected.
 */
using UnityEngine;
using GalroLia.Osc;
using UcHoloplayer.DataModel;
using UcHoloplayer.UI;

public class TestOSCWithPing : MonoBehaviour
{
    private void Start()
    {
        Cam360Manager.createNewConnection(false, "osc connection");        
    }

    public void ConnectCamera()
    {
        Cam360Manager.getConnection().connect(()=> {
            Debug.Log("360 camera connected!");
        }, 100, null, null);
    }
}
