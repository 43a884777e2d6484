/*
 * Sets up the SentrySdk component to report errors, but does nothing in edit mode or in the Unity
 * editor. Reports are sent only after an internet check passes. When an "InternetNowAvailable"
 * event arrives, any reports that are still pending are sent.
 */
using RenraVo.SimpleUi.Util;

public class ErrorTrackingViaSentrySetup {
	
	public const string ENV_PRODUCTION = "Production";
	public const string ENV_EDITOR = "Editor";

	public static void setupSentry(string sentryDns) {

		if(SystemHelper.isExecutingScriptInEditMode(true) || SystemHelper.isRunningInUnityEditor()) {
			return;
		}
		
		SentrySdk sentry = IoC.injectComp<SentrySdk>();
		sentry.Dsn = sentryDns;
		sentry.environment = SystemHelper.isRunningInUnityEditor() ? ENV_EDITOR: ENV_PRODUCTION;
		sentry.doHasInternetCheck = hasInetCallback => {
			JalmeRia.InternetConnectionHelper.hasInternet(hasInetCallback);
		};
		
		EventBus.AddEventListener(sentry, "InternetNowAvailable", ()=> sentry.sendAllPendingErrorsToServer());
	}
	
}
