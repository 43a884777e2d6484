/*
 * Describes a speech recognition request with a config part and an audio part; the defaults ask
 * for 16 kHz LINEAR16 audio in en-US and up to ten alternative transcripts.
 */
using System;
using System.Collections.Generic;


namespace GoogleSTT
{
	[Serializable]
	public class GoogleSTTModel
	{
		public STTRecognitionConfig config;
		public STTRecognitionAudio audio;

		[Serializable]
		public class STTRecognitionConfig
		{
			public AudioEncoding encoding = AudioEncoding.LINEAR16;
			public int sampleRateHertz = 16000;
			public string languageCode = "en-US";
			public int maxAlternatives = 10;
			public bool profanityFilter = false;

			/// <summary>
			/// Phrase lists that hint the recognizer; this stays null unless a caller sets it.
			/// </summary>
			public List<STTContext> speechContexts;

			[Serializable]
			public class STTContext
			{
				public List<string> phrases;
			}

			public enum AudioEncoding
			{
				ENCODING_UNSPECIFIED = 0,
				LINEAR16 = 1,
				FLAC = 2,
				MULAW = 3,
				AMR = 4,
				AMR_WB = 5,
				OGG_OPUS = 6,
				SPEEX_WITH_HEADER_BYTE = 7
			}
		}

		[Serializable]
		public class STTRecognitionAudio
		{
			public string content;
		}
	}
}
