/*
 * Starts an upload from a stored slides JSON file. On Start it gets or adds a MainUploadTest
 * component on the same object and gives it the path /0215/slides4.json.
 */
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.SceneManagement;

using UcHoloplayer.UI;
using UcHoloplayer.DataModel;

using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;


using Newtonsoft.Json;

namespace GalroLia.TestScripts {
    class Test0215 : MonoBehaviour
    {
        public Test0215() : base()
        {

        }

        public void Start()
        {
            MainUploadTest mainUploadTest = gameObject.aEx_GetOrAddComponent<MainUploadTest>();
            mainUploadTest.startUploadOfLocalSlidesJson("/0215/slides4.json");
        }
    }
}
