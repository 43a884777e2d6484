/*
 * Gives a bare project a fixed id, then sets its status twice: first to pending upload, then to
 * synced.
 */
using UnityEngine;

using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util.ExternalLibs;
using RenraVo.SimpleUi.Util;

using Newtonsoft.Json;
using UcHoloplayer.DataModel;
using UcHoloplayer.UI;
using UcHoloplayer;

public class SetStatusTest : MonoBehaviour
{
    private void OnEnable()
    {
        MainThread.getInstance(); //just to make sure!
    }

    private void Start()
    {
        Project p = new Project();

        p.id = "blublub";

        p.setStatus(HoloStatus.PENDING_UPLOAD);
        p.setStatus(HoloStatus.Synced);
        

    }
}
