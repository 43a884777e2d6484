/*
 * Serializable reply to a user request: status, message, a code that may equal
 * CODE_UserEmailNotConfirmed, two error fields and the HoloUser data.
 */
using Newtonsoft.Json;

namespace UcHoloplayer.DataModel
{
    [System.Serializable]
    public class HoloUserResponse
    {
        public const string CODE_UserEmailNotConfirmed = "UserEmailNotConfirmed";
        public string message;
        public string code;
        public string status;
        [System.Obsolete("Use error_v2 instead, which contains a more fine-grained error type")]
        public string error;
        public string error_v2;
        public HoloUser data;
    }

}
