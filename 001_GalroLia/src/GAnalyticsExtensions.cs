using System.Collections.Generic;
using UcGoogleAnalytics;
using SA.Analytics.Google;

public static class GAnalyticsExtensions
{
    #region Extension Methods

    /// <summary>
    /// Sends the event hit.
    /// </summary>
    /// <param name="category">Event category</param>
    /// <param name="action">Event action</param>
    /// <param name="label">Event label. Use string.Empty to ignore.</param>
    /// <param name="val">Event value. Submit -1 to ignore.</param>
    /// <param name="trackLevelName">If set to <c>true</c> track level name.</param>
    /// <param name="screenName">Override screen name</param>
    public static void SendEventHit(this Client self, string category, string action, string label, int val, bool trackLevelName, string screenName, Dictionary<int, string> customDimensions)
    {
        self.CreateHit(HitType.Event);
        self.SetEventCategory(category);
        self.SetEventAction(action);

        applyAllCustomDimensions(customDimensions);
        if (trackLevelName)
            self.SetScreenName(GA_Settings.Instance.LevelPrefix + Manager.LoadedLevelName + GA_Settings.Instance.LevelPostfix);
        if (screenName != null)
        {
            self.SetScreenName(screenName);
        }

        if (!label.Equals(string.Empty))
            self.SetEventLabel(label);

        if (val != -1)
            self.SetEventValue(val);

        self.Send();
    }

    /// <summary>
    /// Sends the performance event.
    /// </summary>
    /// <param name="category">Category.</param>
    /// <param name="varName">Variable name.</param>
    /// <param name="measuredTimeInMS">Measured time in milliseconds.</param>
    /// <param name="varLabel">Variable label.</param>
    public static void SendPerformanceEvent(this Client self, string category, string varName, int measuredTimeInMS, string varLabel, Dictionary<int, string> customDimensions)
    {
        try
        {
            Client client = AnalyticsHelper.googleAnalytics;
            client.CreateHit(HitType.Timing);

            client.SetUserTimingCategory(category);
            client.SetUserTimingVariableName(varName);
            client.SetUserTimingTime(measuredTimeInMS);

            if (varLabel != null)
                client.SetUserTimingLabel(varLabel);

            applyAllCustomDimensions(customDimensions);

            client.Send();
        }
        catch (System.Exception e)
        {
            Log.e(e, null);
        }
    }

    /// <summary>
    /// Sends the screen hit.
    /// </summary>
    /// <param name="screenName">Screen name.</param>
    public static void SendScreenHit(this Client self, string screenName, Dictionary<int, string> customDimensions)
    {
        self.CreateHit(HitType.ScreenView);
        self.SetScreenName(screenName);
        applyAllCustomDimensions(customDimensions);
        self.Send();
    }

    /// <summary>
    /// Sends the exception hit.
    /// </summary>
    /// <param name="description">Description.</param>
    /// <param name="IsFatal">If set to <c>true</c> is fatal.</param>
    public static void SendExceptionHit(this Client self, string type, string description, bool IsFatal, Dictionary<int, string> customDimensions)
    {
        self.CreateHit(HitType.Exception);
        SetDataSource(self, type);
        self.SetExceptionDescription(description);
        if (IsFatal)
            self.SetIsFatalException(IsFatal);
        applyAllCustomDimensions(customDimensions);
        self.Send();
    }

    private static void applyAllCustomDimensions(Dictionary<int, string> customDimensions)
    {
        if (null != customDimensions)
        {
            foreach (KeyValuePair<int, string> pair in customDimensions)
            {
                UcGoogleAnalytics.AnalyticsHelper.googleAnalytics.SetCustomDimension(pair.Key, pair.Value);
            }
        }
    }

    public static void SetDataSource(this Client self, string ds)
    {
        self.AppendData("ds", ds, "Data Source", 500, new HitType[] { HitType.Event, HitType.Exception });
    }

    #endregion
}
