/*
 * Gets or adds MainUploadTest on this GameObject and starts it on the final_merged.json written by
 * VanNessMerger.
 */
using UcHoloplayer.DataModel;
using UnityEngine;
using RenraVo.SimpleUi.Util;
using GalroLia.TestScripts.Util;

public class VanNessProj : MonoBehaviour
{
    void Start()
    {
        var mainTest = gameObject.aEx_GetOrAddComponent<MainUploadTest>();
        mainTest.startUploadOfLocalSlidesJson("/VanNess/final_merged.json");
    }
}
