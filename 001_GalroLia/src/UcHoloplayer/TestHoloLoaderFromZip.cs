/*
 * A MonoBehaviour that is also its own UiScreen. OnEnable opens the external folder and looks
 * there for testNormal.holo. If the file exists, it opens it as a ZipFileX and loads
 * projectDescr.json and slides.json from inside the archive into p. createUi builds a titled
 * screen and, one frame later, shows a loading label and opens the viewer for p. If the archive
 * was missing and no earlier enable set p, the deferred step returns without doing anything.
 */
using UnityEngine;
using RenraVo.SimpleUi.Util;
using UnityEditor;
using RenraVo.SimpleUi;
using UcHoloplayer.DataModel;

namespace UcHoloplayer
{
  public class TestHoloLoaderFromZip : MonoBehaviour, UiScreen
  {
    private ZipFileX zipFileAsProjectFolder;
    private Project p;
    public TestHoloLoaderFromZip()
    {
    }

    void OnEnable()
    {
      FileX externalZenterioFolder = LoadProjectExtension.getOuterZenterioFolder();
      ShareHelper.openFile(externalZenterioFolder);
      FileX projectZip = externalZenterioFolder.getChild("testNormal.holo");
      if (!projectZip.exists)
      {
        Log.e("testNormal.zip was not found in the folder that will open now");
        ShareHelper.openFile(externalZenterioFolder);
        return;
      }

      zipFileAsProjectFolder = ZipFileX.getAsZipFileIfPossible(projectZip) as ZipFileX;

      p = zipFileAsProjectFolder.getChild("projectDescr.json").loadJsonFile<Project>();
      var sc = zipFileAsProjectFolder.getChild("slides.json").loadJsonFile<SlideContainer>();
      p.setSlideContainer(sc);
    }

    public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
    {
      f.newDefaultVerticalScreen(ui, target, "Testing HoloLoader from .holo");
      this.execOnNextFrame(() =>
      {
        // Guards the case where OnEnable returned early because the archive did not exist.
        if (p == null) return;
        f.initTransformStretchMiddle(target.aEx_addChild(f.newText("Loading project: " + p.name + " from .holo file")));
        UcAfterLife.AfterLifeHelper.openZenteRioViewer(ui, p, false);
      });


    }
  }
}
