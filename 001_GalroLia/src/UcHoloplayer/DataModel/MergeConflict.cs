using System;
using System.Collections.Generic;
using UnityEngine;
namespace UcHoloplayer.DataModel {
    public class MergeConflict {
        public string mergeCaption;
        public string localInfoText;   //text to be displayed as info for the local/current live version
        public string onlineInfoText;  //text to be displayed as info for the online data that in conflict with the local data
        internal string localImgUrl;
        internal string onlineImgUrl;
        public Action useOnlineVersion;
        public Action useLocalVersion;
        public Dictionary<long, int> order;
        /** 
         * use MergeManager.registerNewMergeConflict() to instantiate this class
         **/
        [Obsolete("use MergeManager.registerNewMergeConflict() instead")]
        public MergeConflict () {
        }
    }
}
