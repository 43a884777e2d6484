/*
 * Stores each user's settings as JSON in PlayerPrefs under that user's id. Inside those settings,
 * per-project settings are kept in a dictionary keyed by user id and project id. Every write reads
 * the whole UserSettings, changes the dictionary and saves the whole object back.
 */
using System.Collections.Generic;
using RenraVo.SimpleUi.Util;
using UcHoloplayer.DataModel;
using UnityEngine;
using UnityEngine.Assertions;

namespace UcHoloplayer.Controller
{
	public class UserSettingsManager : MonoBehaviour
	{
		/// <summary>
		/// Returns the singleton component, creating it by default.
		/// </summary>
		public static UserSettingsManager instance(bool createIfNull = true) { return Singleton.instance<UserSettingsManager>(createIfNull); }

		public void saveUserSettings(UserSettings userSettings)
		{
			var jsonWriter = RenraVo.SimpleUi.Util.IO.newDefaultJsonWriter();
			var serializedString = jsonWriter.Write(userSettings);
			PlayerPrefs.SetString(userSettings.userId, serializedString);
			// Save writes the preferences to disk straight away instead of waiting for the
			// application to quit.
			PlayerPrefs.Save();
		}

		public UserSettings getUserSettings(string userId)
		{
			// A missing key makes Unity return an empty string, which is passed to the JSON reader
			// unchanged.
			var serializedString = PlayerPrefs.GetString(userId);

			var userSettings = RenraVo.SimpleUi.Util.IO.newDefaultJsonReader().Read<UserSettings>(serializedString);

			return userSettings;
		}
		
		public ProjectSettingsForUser getProjectSettingsForUser(string userId, UcHoloplayer.DataModel.Project proj)
		{
			if (userId.isNullOrEmpty())
			{
				return null;
			}	
			
			var userSettings = getUserSettings(userId);

			if (userSettings == null || userSettings.projectSettings == null)
			{
				return null;                //no settings yet
			}
 
			// For example, user "u1" with project id "42" gives the key "u1_42".
			var projKey = getProjectSettingsKey(proj, userId);
			if (userSettings.projectSettings.ContainsKey(projKey))
			{
				return userSettings.projectSettings[projKey];
			}

			return null;
		}

		public void setProjectSettingsForUser(string userId, UcHoloplayer.DataModel.Project proj, ProjectSettingsForUser projectSettings)
		{
			// Calls with missing input are ignored without any message.
			if (userId.isNullOrEmpty() || projectSettings == null || proj == null)
			{
				return;					
			}
						
			var userSettings = getUserSettings(userId);

			if (userSettings == null)
			{
				userSettings = new UserSettings();
				userSettings.userId = userId;
			}

			if (userSettings.projectSettings == null)
			{
				userSettings.projectSettings = new Dictionary<string, ProjectSettingsForUser>();
			}

			// An existing entry for the same project is replaced.
			userSettings.projectSettings.AddOrReplace(getProjectSettingsKey(proj, userId), projectSettings);

			saveUserSettings(userSettings);
		}

		public static string getProjectSettingsKey(Project proj, string userId)
		{
			return userId+"_"+proj.id;
		}
	}
}
