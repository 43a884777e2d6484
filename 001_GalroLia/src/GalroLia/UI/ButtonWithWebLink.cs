/*
 * Each time the object is enabled, sets its Button's click action to open urlToOpen through
 * ShareHelper.
 */
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.UI;
namespace GalroLia.UI
{
  public class ButtonWithWebLink : MonoBehaviour
  {
    public string urlToOpen = "https://www.google.com";

    private void OnEnable()
    {
      gameObject.aEx_GetOrAddComponent<Button>().setOnClickAction(
        (a) =>
        {
          ShareHelper.openUrl(urlToOpen);
        });
    }
  }
}
