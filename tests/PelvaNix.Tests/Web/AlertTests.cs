// Global alerts through the host's GameInit scene against the server stand-in: an alert is shown
// once per device, remembered in PlayerPrefs across starts.
using PelvaNix.Bloxels;
using PelvaNix.Bloxels.EduWebservice;
using PelvaNix.Tests.Start;
using TMPro;
using UnityEngine;
using Xunit;

namespace PelvaNix.Tests.Web
{
    public sealed class AlertTests : GameInitFixture
    {
        [Fact]
        public void CheckForAlertsShowsAnUnseenGlobalAlertOnce()
        {
            string alertId = StartServer().AddAlert("all", "Maintenance", "The arcade is down at noon.");
            Open();
            Assert.True(RunUntilScene(SceneName.Home));

            NotificationCenter.Instance.CheckForAlerts();
            Assert.True(RunUntil(() => Object.FindObjectsOfType<GlobalNotification>().Length > 0));
            var shown = Object.FindObjectsOfType<GlobalNotification>();
            Assert.Single(shown);
            Assert.Contains(shown[0].GetComponentsInChildren<TextMeshProUGUI>(true), text => text.text == "Maintenance");
            Assert.True(PlayerPrefs.HasKey("alert_" + alertId));

            // The next start asks again; the device has seen this alert.
            Engine.Reset();
            Open();
            Assert.True(RunUntilScene(SceneName.Home));
            NotificationCenter.Instance.CheckForAlerts();
            Settle();

            Assert.Empty(Object.FindObjectsOfType<GlobalNotification>());
        }

        /// <summary>Steps frames until every request queued so far has been answered.</summary>
        static void Settle()
        {
            bool answered = false;
            ServicesManager.Instance.OnlineService.HealthPing(response => answered = true, error => answered = true);
            Assert.True(RunUntil(() => answered));
        }
    }
}
