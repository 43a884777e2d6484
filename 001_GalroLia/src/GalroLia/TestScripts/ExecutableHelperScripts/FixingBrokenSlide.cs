/*
 * When the component is enabled, it makes sure the MainThread instance exists and shows a screen
 * on a GameObject singleton. Building that screen loads a SlideContainer from the JSON file at
 * path, upgrades it to the latest data model inside a new Project, and writes the result as
 * fixed.json next to the source file.
 */
using Newtonsoft.Json;
using UcHoloplayer.DataModel;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.UI;
using RenraVo.SimpleUi.Util;
using UnityEngine;
namespace GalroLia.TestScripts.ExecutableHelperScripts
{
    public class FixingBrokenSlide : MonoBehaviour
    {
        public string path;

        void OnEnable()
        {
            MainThread.getInstance();

            showFixUI();
        }

        public void showFixUI()
        {
            SimpleUiScreen ui = Singleton.aEx_GetOrAddGOSingleton("bluub").aEx_GetOrAddComponent<SimpleUiScreen>();
            ui.show(new FixedBrokenUI(this.path));
        }

        private class FixedBrokenUI : UiScreen
        {
            private string path;
            public FixedBrokenUI(string path)
            {
                this.path = path;
            }

            public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
            {
                var file = new FileX(path, true);
                var sc = file.loadJsonFile<SlideContainer>();

                var p = new UcHoloplayer.DataModel.Project();
                // The container is attached to the new Project before updateToLatestDatamodel
                // receives that same project.
                p._jwSlideContainer = sc;
                sc.updateToLatestDatamodel(p);
                RenraVo.SimpleUi.Util.IO.saveToJsonFile(sc, new FileX(file.parentDir, "fixed.json", true));
                Debug.LogError("DONE");
            }
        }
    }
}
