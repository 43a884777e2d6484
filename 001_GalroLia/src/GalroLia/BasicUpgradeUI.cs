/*
 * Builds an "Upgrade Plan" screen for a project whose account has no active plan, using
 * factory-made widgets stacked in a vertical container. The panel shows the project name, an
 * explanation and a single contact button. That button logs an analytics event, opens a prefilled
 * mail to the support address and then cancels and closes the screen. A cancel handler attached to
 * the target object marks the project's upload status as an error. The class is marked obsolete as
 * an error in favour of its V2 counterpart.
 */
using System;
using UcGoogleAnalytics;
using UcHoloplayer.DataModel;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using UcHoloplayer;
using UnityEngine;

namespace GalroLia
{
	/// <summary>
	/// Passing true makes any reference to this type a compile error rather than a warning.
	/// </summary>
	[Obsolete("use V2", true)]
    public class BasicUpgradeUI : UiScreen
    {
        private Project project;

        public BasicUpgradeUI(Project project)
        {
            this.project = project;
        }

        public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
        {
            var root = f.newDefaultVerticalContainer(target);

            root.aEx_addChild(f.newActionbar("Upgrade Plan", f.usedColors.colorPrimary, ui));

            // The two numbers are layout values for the vertical panel, forwarded as-is to the
            // factory.
            var panel = root.aEx_addChild(f.newVerticalPanel(3, 25));
            panel.aEx_addChild(f.newTextCaption("Project name: " + project.name));

            panel.aEx_addChild(f.newPlaceholder(0.3f));
            panel.aEx_addChild(f.newText("Your account has no active plan at the moment. You need to upgrade your plan " +
                                         "to continue editing this project. \n\nPlease call us at +1 555 010 0199 to get a quote or " +
                                         "click below to send us e-mail:"));

            panel.aEx_addChild(f.newPlaceholder(0.3f));

            var buttonPanel = panel.aEx_addChild(f.newHorizontalPanel(10, 3));

            // Flexible placeholders on both sides of the button keep it centred in the horizontal
            // row.
            buttonPanel.aEx_addChild(f.newPlaceholder());
            // The analytics event is sent first, then the mail draft is opened, and only then is
            // the screen closed.
            var contactUsButton = f.newButton("CONTACT US", (a) => {
                AnalyticsHelper.TrackScreenEvent("BasicUpgradeUI", "upgrade", "BasicUpgradeUI");
                ShareHelper.sendMail(Constants.supportEmail, "Request for a quote",
                    "Please contact me so that I get a quote. Here are my details:");
                ui.cancelAndCloseScreen();
            });

            buttonPanel.aEx_addChild(contactUsButton);
            buttonPanel.aEx_addChild(f.newPlaceholder());

            // The handler lives on the target GameObject, so it is tied to this screen instance;
            // it records why the project cannot continue.
            target.AddComponent<OnCancelListener>().onCancel = () => {
                project.setStatusToUploadError("Account has no active plan. Please contact us to get a quote.");
                return true;
            };
        }
    }
}
