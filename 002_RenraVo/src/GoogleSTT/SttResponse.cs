/*
 * Holds a recognition reply: each result carries a list of alternative transcripts, each with its
 * text and a confidence score.
 */
using System;
using System.Collections.Generic;


namespace GoogleSTT
{
	[Serializable]
	public class SttResponse
	{
		public List<STTResult> results;

		[Serializable]
		public class STTResult
		{
			public List<STTTranscript> alternatives;

			[Serializable]
			public class STTTranscript
			{
				public string transcript;
				public float confidence;
			}
		}
	}
}
