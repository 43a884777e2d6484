/*
 * Test screen comparing two image upload paths. For each of three JPEG test files under the Unity
 * Assets folder, it adds a button that uploads through HoloRestHelper.uploadFileV2 and one that
 * uses HoloRestHelper.uploadFile. Each label shows the file name and size in KB. A UserManager
 * login UI is generated on the same screen, and a returned user's name is appended to the header
 * text. Both upload paths only log success or failure.
 */
using SimpleUi.UI;
using UcHoloplayer.DataModel;
using SimpleUi;
using SimpleUi.Util;
using UcSimpleUi;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.UI;
using UcHoloplayer.UI;
using UcHoloplayer;

namespace UcHoloplayer.TestScripts
{
  /// <summary>
  /// Unity adds a SimpleUiScreen when this component is added, but Start shows the screen on the
  /// one returned by getOrAddScreen.
  /// </summary>
  [RequireComponent(typeof(SimpleUiScreen))]
  public class TestFileUploadV2 : MonoBehaviour
  {
    void Start()
    {
      MainThread.getInstance();
      var screen = SimpleUiScreen.getOrAddScreen("FileUploadTestV2");
      screen.show(new TestUploadFileV2UI());
    }
  }

  public class TestUploadFileV2UI : UiScreen
  {
    public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
    {
      GameObject vertical = f.newDefaultVerticalContainer(target);
      vertical.aEx_addChild(f.newActionbar(ui, "Test FileUploadV2 "));

      var text_username = vertical.aEx_addChild(f.newText("Logged in user: "));
      // Captured by the login callback below so the user name can be appended later.
      Text text = text_username.GetComponent<UnityEngine.UI.Text>();

      var image1 = "/Editor/GalroLiaTests/TestData/SAM_0121.jpg";
      GameObject button1V2 = createButtonV2(f, vertical, image1);

      var image2 = "/Editor/GalroLiaTests/TestData/ricoh_theta_s.jpg";
      GameObject button2V2 = createButtonV2(f, vertical, image2);

      var image3 = "/Editor/GalroLiaTests/TestData/gear360.jpg";
      GameObject button3V2 = createButtonV2(f, vertical, image3);

      var image1V1 = "/Editor/GalroLiaTests/TestData/SAM_0121.jpg";
      GameObject button1 = createButton(f, vertical, image1V1);

      var image2V1 = "/Editor/GalroLiaTests/TestData/ricoh_theta_s.jpg";
      GameObject button2 = createButton(f, vertical, image2V1);

      var image3V1 = "/Editor/GalroLiaTests/TestData/gear360.jpg";
      GameObject button3 = createButton(f, vertical, image3V1);


      vertical.aEx_addChild(f.newPlaceholder(0.3f));

      UserManager.Instance.generateLoginUi(ui, (loggedInUser) => {
        // A null user leaves the label at "Logged in user: ". Each callback with a user appends
        // the name again.
        if (loggedInUser != null)
          text.text += loggedInUser.name;
      });
    }

    private static GameObject createButtonV2(SimpleUiFactory f, GameObject vertical, string resourceTestData)
    {
      FileX imgToUpload = new FileX(IO.assetsFolderOfUnityProject, true).getChild(resourceTestData, true);
      // Integer division by 1000 rounds down: 2,499,999 bytes shows as 2499 KB, and a file under
      // 1000 bytes shows as 0 KB.
      long sizeInKB = imgToUpload.sizeInBytes / 1000L;


      var button = f.newButton("Upload File V2- " + imgToUpload.getFileName() + ", " + sizeInKB + " KB", (a) =>
      {

        // The content type is fixed to image/jpeg, which matches the three test files.
        HoloRestHelper.uploadFileV2(imgToUpload, "image/jpeg", (serverFile, documentID) =>
        {
          Debug.LogError("DONE uploading!");
        }, (err) =>
        {
          Log.e("err uploading file");
        });
      });


      // Setting transform.parent keeps the button's world position, whereas createButton attaches
      // through aEx_addChild.
      button.transform.parent = vertical.transform;

      return button;
    }

    [System.Obsolete("Use only for tests of the old upload logic")]
    private static GameObject createButton(SimpleUiFactory f, GameObject vertical, string resourceTestData)
    {
      FileX imgToUpload = new FileX(IO.assetsFolderOfUnityProject, true).getChild(resourceTestData, true);
      long sizeInKB = imgToUpload.sizeInBytes / 1000L;

      return vertical.aEx_addChild(f.newButton("Upload File - " + imgToUpload.getFileName() + ", " + sizeInKB + " KB", (a) =>
      {
        HoloRestHelper.uploadFile(imgToUpload, (HoloUpload.ServerAsset serverAsset) =>
        {
          Debug.LogError("DONE uploading!");
        }, (err) =>
        {
          Log.e("err uploading file");
        });
      }));
    }

    private static UnityEngine.Events.UnityAction<string> callbackOnErr()
    {
      return (err) =>
      {
        Log.e("err uploading file");
      };
    }

    /// <summary>
    /// Treats a null ServerAsset as a failure and shows a toast. Any other value is logged as done.
    /// </summary>
    private static UnityEngine.Events.UnityAction<HoloUpload.ServerAsset> callbackOnSucc()
    {
      return (HoloUpload.ServerAsset assets) =>
      {
        if (assets == null)
          Toast.show("upload error!");
        else
        {
          Debug.LogError("DONE uploading!");
        }
      };

    }

  }

}
