/*
 * Gives a node's object a hover effect. On pointer enter it sets the finger cursor, builds a
 * tooltip from the "HoverOverUi" prefab whose text, icon and colors depend on the node command's
 * name, and scales the object up by 10 percent over 0.2 seconds with LeanTween. On pointer exit it
 * cancels that tween, restores the saved scale, destroys the tooltip and resets the cursor. The
 * internal fields n and targetGoOfNode are read without null checks, so they must be assigned
 * before any pointer event arrives.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System;
using UcHoloplayer;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Controls;
using RenraVo.SimpleUi.Util;

public class HoverOverController : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{

    internal Node n;
    internal GameObject targetGoOfNode;
    GameObject hoverOverUi;
    Slide previousSlide;
    /// <summary>
    /// Scale captured on enter so that exit can restore it, since the tween leaves the object
    /// enlarged.
    /// </summary>
    Vector3 originalScale;
    /// <summary>
    /// Id of the running scale tween, kept so that exit can cancel it.
    /// </summary>
    int animId;

    // Use this for initialization
    public void OnEnable()
    {
         // Textures are loaded each time the component is enabled; the finger texture is the one
         // applied on pointer enter.
         linkCursorTexture = IO.loadAsset<Texture2D>("UcSimpleUi/SimpleUi/Icons/white/ic_fa_external_link");
         fingerCursorTexture = IO.loadAsset<Texture2D>("UcHoloplayer/Icons/ic_finger_cursor");
         cursorMode = CursorMode.Auto;
        hotSpot = Vector2.zero;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        HoloCommand cmd = n.command;

        // The cursor is set for every command, including those that build no tooltip.
        Cursor.SetCursor(fingerCursorTexture, hotSpot, cursorMode);
        switch (cmd.name)
        {
            case "gotoSlide":
                //Get current Slide 
                var zenterio = ZenterioV2.instance(false).mainZenterio;
                var slideHistory = zenterio.getSlideHistory();

                SlideContainer slideContainer = zenterio.slideContainer;

                Slide currentSlide = zenterio.activeSlide;
                // The target slide is looked up in the main scene's slide container by the id that
                // the goto command carries.
                Slide targetSlide = slideContainer.getSlideForId(cmd.value.getGotoCmdTargetSlideId());
                Slide prevSlide = null;
                // With an empty history there is no previous slide, so the comparison below fails
                // and the tooltip stays "Go to".
                if (slideHistory.Count > 0)
                {
                    prevSlide = slideHistory.Peek();
                }

                String tooltipText = "Go to: " + targetSlide.slideName;
                string iconToLoad = "UcSimpleUi/SimpleUi/Icons/white/ic_fa_share";
                Color iconColor = new Color(0f, 125f / 255f, 1f);

                /* go back to last slide! */
                if (targetSlide.Equals(prevSlide))
                {
                    // When the target is the slide returned by Peek on the history, the tooltip
                    // switches to "Back to" with a reply icon and an amber icon color.
                    tooltipText = "Back to: " + targetSlide.slideName;
                    iconToLoad = "UcSimpleUi/SimpleUi/Icons/white/ic_fa_mail_reply";
                    iconColor = new Color(0.8f, 0.6f, 0f);
                }

                constructTooltip(tooltipText, iconToLoad, new Color(187f / 255f, 201f / 255f, 238f / 255f), iconColor);
                break;
            // openUrl and attachFile build no tooltip, so only the cursor and scale change apply
            // to them.
            case "openUrl":
                break;
            case "showInfoText":
                constructTooltip(cmd.value.info, "UcSimpleUi/SimpleUi/Icons/white/info44", new Color(146f / 255f, 169f / 255f, 231f / 255f), Color.blue);
                break;
            case "showWarningText":
                constructTooltip(cmd.value.warningText, "UcSimpleUi/SimpleUi/Icons/white/ic_warning", new Color(219f / 255f, 158f / 255f, 162f / 255f), new Color(0.6f, 0f, 0f));
                break;
            case "showHide":
                constructTooltip("Show/Hide Group", "UcSimpleUi/SimpleUi/Icons/white/ic_fa_square_o", new Color(187f / 255f, 201f / 255f, 238f / 255f), Color.blue);
                break;
            case "attachFile":
                break;
            case "sendMail":
                constructTooltip("Send Email to:" + cmd.value.mailAddress, "UcSimpleUi/SimpleUi/Icons/white/toolbar/25236", new Color(236f / 255f, 233f / 255f, 205f / 255f), new Color(0.8f, 0.8f, 0f));
                break;
            case "callNumber":
                constructTooltip("tel:" + cmd.value.telNumber, "UcSimpleUi/SimpleUi/Icons/white/toolbar/25377", new Color(195f/255f,255f/255f, 209f/255f), new Color(00f/255f,153f/255f,51f/255f));
                break;
            case "addSound":
                constructTooltip("Play sound: " + cmd.value.fileName, "UcSimpleUi/SimpleUi/Icons/white/ic_fa_volume_up", new Color(228f / 255f, 195f / 255f, 253f / 255f), new Color(153f / 255f, 51f / 255f, 153f / 255f));
                break;
            default:
                break;
        }

        // The scale is read before the tween starts, so originalScale is the size before
        // enlarging.
        originalScale = targetGoOfNode.transform.localScale;
        // Tweens to 1.1 times the current scale over 0.2 seconds; for example, a scale of (1,1,1)
        // grows to (1.1,1.1,1.1).
        animId = LeanTween.scale(targetGoOfNode, targetGoOfNode.transform.localScale * 1.1f, 0.2f).id;
    }

    private void constructTooltip(string uiText, string iconSprite, Color bgCol, Color iconCol)
    {
        // Each tooltip is a fresh prefab instance added as a child of the target, and hoverOverUi
        // refers to the latest one.
        hoverOverUi = targetGoOfNode.aEx_addChild(UnityEngine.Object.Instantiate(Resources.Load("HoverOverUi", typeof(GameObject)) as GameObject));
        hoverOverUi.name = "HoverOverUi";
        hoverOverUi.aEx_GetOrAddComponent<LookAtCam>();
        RectTransform rectTransform = hoverOverUi.GetComponent<RectTransform>();
        // Places the tooltip at the unit vector pointing from the main camera to the target, used
        // as a world position, not at the target itself.
        rectTransform.position = (targetGoOfNode.transform.position - Camera.main.transform.position).normalized;

        // The prefab must have a background as child 0, with an icon image as its child 0 and a
        // text as its child 1.
        GameObject hoverOverBg = hoverOverUi.aEx_GetChild(0);
        // Overrides whatever alpha the caller passed with 230/255, so every tooltip background is
        // slightly transparent.
        bgCol.a = 230f / 255f;
        hoverOverBg.GetComponent<UnityEngine.UI.Image>().color = bgCol;

        GameObject iconObj = hoverOverBg.aEx_GetChild(0);
        iconObj.GetComponent<UnityEngine.UI.Image>().sprite =
            IO.loadAsset<Sprite>(iconSprite);
        iconObj.GetComponent<UnityEngine.UI.Image>().color = iconCol;

        GameObject textObj = hoverOverBg.aEx_GetChild(1);
        textObj.GetComponent<UnityEngine.UI.Text>().text = uiText;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        // Cancelling first stops the tween from overwriting the scale that is restored on the next
        // line.
        LeanTween.cancel(animId);
        targetGoOfNode.transform.localScale = originalScale;
        hoverOverUi.aEx_destroy();
        // A null texture restores the system cursor.
        Cursor.SetCursor(null, Vector2.zero, cursorMode);
    }

    /** Code grabbed from: https://docs.unity3d.com/ScriptReference/Cursor-SetCursor.html - start*/
    public Texture2D linkCursorTexture, fingerCursorTexture;
    public CursorMode cursorMode;
    /// <summary>
    /// With hotSpot at zero, the click point is the top-left corner of the cursor texture.
    /// </summary>
    public Vector2 hotSpot;

    /** Code grabbed from: https://docs.unity3d.com/ScriptReference/Cursor-SetCursor.html - end*/

}
