/*
 * A serializable command made of a name, one of the CMD_TYPE_ strings, and a HoloCommandValue
 * whose relevant fields depend on that name. The static factories build goto, show-info and
 * attach-file commands and fill only the fields their type needs. Equality compares the name and
 * then hands over to the value's own field-by-field Equals.
 */
using System;
using UcHoloplayer.UI;
using RenraVo.SimpleUi.Util;
using UnityEngine;

[System.Serializable]
public class HoloCommand : IEquatable<HoloCommand>
{
    public const string CMD_TYPE_GOTO = "gotoSlide";
    public const string CMD_TYPE_OPEN_URL = "openUrl";
    public const string CMD_TYPE_SHOW_INFO = "showInfoText";
    public const string CMD_TYPE_SHOW_WARNING = "showWarningText";
    public const string CMD_TYPE_SWITCH_VISIBILITY = "showHide";
    public const string CMD_TYPE_ATTACH_FILE = "attachFile";
    public const string CMD_TYPE_SEND_MAIL = "sendMail";
    public const string CMD_TYPE_CALL_NUMBER = "callNumber";
    public const string CMD_TYPE_ADD_SOUND = "addSound";
    public const string CMD_TYPE_BIM_360_FIELD_ISSUE = "b360_field_issue";
    public string name;
    public HoloCommandValue value;

    public override string ToString()
    {
        return IO.newDefaultJsonWriter().Write(this);
    }

    public bool Equals(HoloCommand other)
    {
        // Two commands with null values are equal; a null value never equals a non-null one.
        return other != null
            && this.name == other.name
            && (this.value == null ? other.value == null : this.value.Equals(other.value));
    }

    /// <summary>
    /// Any failure, including a null value or text the reader cannot handle, is swallowed and
    /// turned into null, so null here means no InfoTextTables could be read.
    /// </summary>
    internal InfoTextTables valueIsJsonInstructions()
    {
        try
        {
            if (value.info.isNullOrEmpty())
            {
                return null;
            }

            return IO.newDefaultJsonReader().Read<InfoTextTables>(value.info);
        }catch(Exception e)
        {
            return null;
        }
    }

    public static HoloCommand newGotoCommand(long targetForLink)
    {
        HoloCommand result = new HoloCommand();
        result.name = CMD_TYPE_GOTO;
        result.value = new HoloCommandValue();
        result.value.slideNr = targetForLink;
        return result;
    }

    public static HoloCommand newShowInfoCommand(string infoText)
    {
        HoloCommand result = new HoloCommand();
        result.name = CMD_TYPE_SHOW_INFO;
        result.value = new HoloCommandValue();
        result.value.info = infoText;
        result.value.classname = "ShowInfoTextCmd";
        return result;
    }

    public static HoloCommand newAttachFileCommand(FileX image)
    {
        HoloCommand result = new HoloCommand();
        result.name = CMD_TYPE_ATTACH_FILE;
        result.value = new HoloCommandValue();
        // image must be non-null, since its extension is read; fileName and fileType take its
        // current values while localSrc keeps the FileX itself.
        result.value.fileName = image.getFileName();
        result.value.fileType = image.extension;
        result.value.localSrc = image;
        return result;
    }
}
