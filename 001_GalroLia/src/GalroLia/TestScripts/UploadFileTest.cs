/*
 * Uploads three separate copies of a large placeholder photo as JPEG. Each loop iteration posts a
 * main-thread job that clones the file and calls uploadFileV2. The success callback does nothing
 * and errors are logged.
 */
using UnityEngine;

using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;

using Newtonsoft.Json;
using UcHoloplayer.DataModel;
using UcHoloplayer.UI;
using UcHoloplayer;


using GalroLia.TestScripts.Util;
using ZentaFen;
using UnityEngine.Events;

namespace GalroLia.TestScripts
{
    public class UploadFileTest : MonoBehaviour
    {

        public void Start()
        {
            for(int i = 0; i<3; i++) {

                MainThread.InvokeAsync(() =>
                {
                    // Each job makes its own clone, so every upload gets a separate file rather
                    // than the shared placeholder.
                    FileX fileToUpload = ReplaceHelper.newClone(ReplaceHelper.getPlaceholderPhotoBigFile().path, null, true);
                    HoloRestHelper.uploadFileV2(
                                        fileToUpload,
                                        "image/jpeg",
                                        (uploadUrl, md5hash) =>
                                        {
                                        },
                                        (error) =>
                                        {
                                            UnityEngine.Debug.LogError("HoloRestHelper.uploadFile(floorplanImage, error: " + error + ")");
                                        },
                                        -1
                                    );
                });
            }


        }

    }
}
