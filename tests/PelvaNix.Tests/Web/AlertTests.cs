using PelvaNix.Bloxels.EduWebservice;
using TMPro;
using UnityEngine;
using Xunit;

namespace PelvaNix.Tests.Web
{
    public class AlertTests
    {
        [Fact]
        public void CheckForAlertsShowsAnUnseenGlobalAlertOnce()
        {
            using (var scene = new WebScene())
            {
                string alertId = scene.Server.AddAlert("all", "Maintenance", "The arcade is down at noon.");
                scene.InitializeServices();

                scene.Notifications.CheckForAlerts();
                scene.Settle();
                scene.Notifications.CheckForAlerts();
                scene.Settle();

                var shown = Object.FindObjectsOfType<GlobalNotification>();
                Assert.Single(shown);
                Assert.Contains(shown[0].GetComponentsInChildren<TextMeshProUGUI>(true), text => text.text == "Maintenance");
                Assert.True(PlayerPrefs.HasKey("alert_" + alertId));
            }
        }
    }
}
