/*
 * Builds the parameter dictionaries for camera getOptions and setOptions commands. Each method
 * adds "sessionId" only when a non-empty session ID is given. Settings go under an "options"
 * dictionary, while the HDR query puts the requested names under "optionNames". The HDR setter
 * changes the value type depending on whether a session ID was passed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;



namespace GalroLia.Osc.OscV2
{

	public class OptionParameters
	{

		public static  Dictionary<string, object> HRDGetOptions(  string sessionID)
		{
			Dictionary<string, object> cmd = new Dictionary<string, object>();

			if(!sessionID.isNullOrEmpty())cmd.Add("sessionId", sessionID);

			// Asks for the current HDR value and the supported HDR values in one request.
			string[] names =  new string[]{
				"hdr",
				"hdrSupport"
			};
			cmd.Add("optionNames", names);
			return cmd;
		}


		public static Dictionary<string, object> HRDSetOptions(string sessionID,  bool useHDR)
		{
			Dictionary<string, object> cmd = new Dictionary<string, object>();
			Dictionary<string, object> internal_cmd = new Dictionary<string, object>();

			// With a session, "hdr" is a boolean. Without one, it is the string "hdr" or "off".
			// For example, useHDR true and no session gives {"options":{"hdr":"hdr"}}.
			if(!sessionID.isNullOrEmpty())
			{
				cmd.Add("sessionId", sessionID);
				internal_cmd.Add("hdr", useHDR);//https://developers.theta360.com/en/docs/v2.1/api_reference/options/hdr.html
            }
			else {
				internal_cmd.Add("hdr", useHDR ? "hdr" : "off");

			}
			cmd.Add("options", internal_cmd);
			return cmd;
		}


		public static  Dictionary<string, object> dateSetOptions(string sessionID,  DateTime date)
		{
			Dictionary<string, object> cmd = new Dictionary<string, object>();
			Dictionary<string, object> internal_cmd = new Dictionary<string, object>();
			// Produces colon-separated date parts followed by the local offset from zzz, for
			// example "+02:00" for two hours ahead of UTC.
			string dateString = date.ToString ("yyyy:MM:dd HH:mm:sszzz");

			if(!sessionID.isNullOrEmpty())cmd.Add("sessionId", sessionID);
			internal_cmd.Add ("dateTimeZone", dateString);
			cmd.Add("options", internal_cmd);
			return cmd;
		}

		public static Dictionary<string, object> imageModeSetOptions(string sessionID = null)
		{
			Dictionary<string, object> cmd = new Dictionary<string, object>();
			Dictionary<string, object> internal_cmd = new Dictionary<string, object>();

			// captureMode is "image" in both branches; only the presence of "sessionId" differs.
			if(!sessionID.isNullOrEmpty())
			{
				cmd.Add("sessionId", sessionID);
				internal_cmd.Add("captureMode", "image");
			}
			else {
				internal_cmd.Add("captureMode", "image");

			}
			cmd.Add("options", internal_cmd);
			return cmd;
		}


	}
}
