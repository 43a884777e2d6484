/*
 * Shows a world-space dialog box that cycles through a timed series of key/value tables.
 * setContent turns each Table into a tween in a looping GoTweenFlow, and each tween's onBegin
 * redraws the box with its table. Start plays the flow and OnDestroy destroys it, so setContent
 * has to run before Start. createUi creates the dialog container, and showTable does nothing until
 * it exists. showTextBox attaches fresh placer and screen components so the box follows a target
 * object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UcHoloplayer;
using UcHoloplayer.DataModel;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Controls;
using RenraVo.SimpleUi.Label;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UcHoloplayer.UI
{
[System.Serializable]
public class InfoTextTables{
    public List<Table> entries;
}

[Serializable]
public class Table{
	public float t;
	/// <summary>
	/// The first entry is drawn as the caption row, and the rest as key/value rows.
	/// </summary>
	public Dictionary<String, System.Object> table;
}  

public class TextBox : MonoBehaviour, UiScreen {
	public int dialogBoxBorderSizeInPx = 5;
	public float ratioKeyValue = 0.4f;
    public Color tableCaptionBgColor = Color.blue;

	GameObject dialogBoxUiContainer;
    SimpleUiFactory uiFactory;
    SimpleUiScreen ui;

    /// <summary>
    /// Target of the tween's floatProp("abc", 1); each tween needs a property to animate, but its
    /// value is not read elsewhere here.
    /// </summary>
    float abc = 1;
    GoTweenFlow flow;

    public static void showTextBox (TextBox box, GameObject targetToFollow) {
        GameObject newDialogueBoxGO = box.gameObject;

        //ensure each textbox gets its components refreshed
        newDialogueBoxGO.aEx_RemoveComponent<WorldSpaceUiPlacer>(true);
        newDialogueBoxGO.aEx_RemoveComponent<SimpleUiScreen>();

        var placer = newDialogueBoxGO.aEx_GetOrAddComponent<WorldSpaceUiPlacer>();
        placer.targetToFollow = targetToFollow;

        var simpleUiScreen = newDialogueBoxGO.aEx_GetOrAddComponent<SimpleUiScreen>();
        simpleUiScreen.show( box, false );

        simpleUiScreen.getCurrentUi().aEx_GetOrAddComponent<FadeInViaAlpha>();
    }

    public void Start()
    {
        flow.play();
    }

    public void OnDestroy()
    {
        flow.destroy();
    }

    public void setContent(InfoTextTables content)
    {
        // setIterations(-1) makes the flow repeat without end.
        flow = new GoTweenFlow(new GoTweenCollectionConfig ().setIterations (-1).setId (1));
        float oldT = 0;
        foreach (var go in content.entries)
        {
            // t is in milliseconds. For entries with t of 0, 2000 and 5000, tweens start at 0, 2
            // and 5 seconds and last Epsilon, 2 and 3 seconds.
            flow.insert(go.t / 1000f, newTween(oldT, go));
            oldT = go.t;
        }
    }

	public void createUi (SimpleUiScreen ui, SimpleUiFactory f, GameObject target){
        uiFactory = f;
        this.ui = ui;
	    dialogBoxUiContainer = f.newDefaultDialogBox(target, dialogBoxBorderSizeInPx);
        dialogBoxUiContainer.GetComponentInChildren<ScrollRect>().aEx_setEnabled(false);
    }

    GoTween newTween(float oldT, Table table)
    {
        var tableShow = new GoTweenConfig()
            .floatProp("abc", 1)
            .onBegin(a => { showTable(table); });

        float delta = (float)(table.t - oldT) / 1000f;

        // A zero or negative gap, from equal or decreasing t values, is clamped to the smallest
        // positive float so every tween has a nonzero duration.
        if (delta < Single.Epsilon) delta = Single.Epsilon;

        return new GoTween(this, delta, tableShow);
    }

    public bool showTable(Table t)
    {
        if (dialogBoxUiContainer != null)
        {
            var dict = t.table;
            dialogBoxUiContainer.aEx_destroyAllChildren();
            // First() throws on an empty table, so each table needs at least its caption entry.
            GameObject first = addLine(uiFactory, dialogBoxUiContainer, dict.First());
            first.aEx_GetOrAddComponent<Image>().color = tableCaptionBgColor;
            foreach (var e in dict.Skip(1))
            {
                addLine(uiFactory, dialogBoxUiContainer, e);
            }
            var buttonRow = dialogBoxUiContainer.aEx_addChild(uiFactory.newCloseButton(ui));

            GameObject dialogueBoxGO = this.gameObject;

            //ensure each textbox gets its components refreshed
            var oldPlacer = dialogueBoxGO.GetComponent<WorldSpaceUiPlacer>();
            // The previous follow target is kept, and the placer is replaced with a fresh one that
            // follows the same target.
            var followTarget = oldPlacer != null ? oldPlacer.targetToFollow : null;
            dialogueBoxGO.aEx_RemoveComponent<WorldSpaceUiPlacer>(true);
            dialogueBoxGO.aEx_GetOrAddComponent<WorldSpaceUiPlacer>().targetToFollow = followTarget;
            return true;
        }
        return false;
    }

	private GameObject addLine(SimpleUiFactory f, GameObject dialog, KeyValuePair<String, System.Object> e){
		GameObject row = dialog.aEx_addChild( f.newHorizontalPanel());

		row.aEx_addChild( f.newTextCaption(e.Key, -1, TextAnchor.MiddleLeft, ratioKeyValue) );
        // Concatenating with "" turns a null value into an empty caption instead of throwing.
        row.aEx_addChild(f.newTextCaption("" + e.Value, -1, TextAnchor.MiddleLeft, 1 - ratioKeyValue));
        return row;
	}
}
}
