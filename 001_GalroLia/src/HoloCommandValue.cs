using System;
using System.Collections.Generic;
using RenraVo.SimpleUi.Util;

[System.Serializable]
public class HoloCommandValue : IEquatable<HoloCommandValue>
{
    public const string FILE_TYPE_JPG = "jpg";
    public const string FILE_TYPE_AUDIO_MP3 = "audio/mp3";

    //this is also the json name of the containing object in an export (so this field name should not be changed!):
    public string classname; //also this (especially for infoText and goto slide

    //everything needed for goto slide:
    public long slideNr;

    // everything needed for showInfoText:
    public string info;
    public string warningText;

    //everything needed for playSound:
    public string fileName;
    public bool autoplay;
    public bool repeat;
    public List<string> groupIDs; //used for SetNodeVisibility

    [Obsolete("use holoCommand.getUrl() helper method instead")]
    public string url;
    [Obsolete("use holoCommand.getUrl() helper method instead")]
    public string urlToAudio;
    [Obsolete("use holoCommand.getUrl() helper method instead")]
    public string urlToFile;
    public FileX localSrc;

    [Obsolete("use holoCommand.getUrl() helper method instead")]
    public string snapshotUrl;

    //everything needed for Bim360 field issue
    public string issueId;

    public string fileType;

    public string mailAddress; //for SendMailCmd

    public bool newIframe; //for W3 OpenUrlCommand

    public string telNumber; //for CallNumCmd

    public long getGotoCmdTargetSlideId()
    {
        return this.slideNr;
    }

    public bool Equals(HoloCommandValue other)
    {
        return other != null
               && this.slideNr == other.slideNr
               && this.url == other.url
               && this.info == other.info
               && this.warningText == other.warningText
               && this.urlToAudio == other.urlToAudio
               && this.fileName == other.fileName
               && this.autoplay == other.autoplay
               && this.repeat == other.repeat
               && this.urlToFile == other.urlToFile
               && this.snapshotUrl == other.snapshotUrl
               && this.issueId == other.issueId
               && this.fileType == other.fileType
               && this.mailAddress == other.mailAddress
               && this.newIframe == other.newIframe
               && this.telNumber == other.telNumber
               && (this.groupIDs == null ? other.groupIDs == null : other.groupIDs != null && this.groupIDs.SequenceEqualV2(other.groupIDs));
    }
}
