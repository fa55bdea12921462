// Buying on Home: the login intro's buy button opens the web shop, and the in-app purchase, which
// the store stand-in answers unpaid, shows its failure and leaves nothing owned.
using System.Linq;
using PelvaNix.Bloxels;
using PelvaNix.Bloxels.Login;
using TMPro;
using UnityEngine;
using UnityEngine.Analytics;
using Xunit;
using static PelvaNix.Tests.Accounts.HomeScene;

namespace PelvaNix.Tests.Accounts
{
    public sealed class PurchaseTests : HomeFixture
    {
        static string AlertMessage()
        {
            var alert = Object.FindObjectOfType<UINotificationAlert>();
            return alert == null ? null : Get<TextMeshProUGUI>(alert, "_messageComponent").text;
        }

        [Fact]
        public void TheBuyButtonOpensTheShopAndAnInAppPurchaseFailsUnpaid()
        {
            PrefsManager.Set_HasSeenPopupForVersion(AppStateManager.VersionAsNumber.ToString(), true);
            var home = OpenHome();

            Click(home.Intro, "_buyButton");
            Assert.Equal("https://shop.example/?jumpTo=buy", Application.lastOpenedURL);
            Assert.Equal(PurchaseButtonType.HomeScreen, Analytics.events.Last(e => e.name == "store_opened").data["purchase_button_type"]);

            // Buying in the app is off as written (IAPManager's buy flag is false), and nothing on
            // Home opens its panel: it is opened as the controller's own method does. The store is
            // not there, which the panel reports at once, its message taking the panel's place.
            home.Controller.InstantiateIapPanel(home.Controller.IapInterstitialPrefab, home.Controller.OverlayContainer);
            Assert.Contains("difficulty contacting the app store", AlertMessage());
            Click(Object.FindObjectOfType<UINotificationAlert>(), "_interactable");
            Assert.True(RunUntil(() => AlertMessage() == null && Object.FindObjectOfType<IAPInterstitial>() == null));

            // What the panel's purchase button calls.
            home.Controller.OnIapPurchaseClicked();
            Assert.Equal("Unable to process your purchase at this time.\nPlease try again later.", AlertMessage());
            Assert.Equal("store_item_click", Analytics.events.Last().name);
            Assert.Null(home.Iap.StoreController);
            Assert.False(UserSessionPrefs.ShouldCompleteTransaction());
            Assert.Null(UserSessionPrefs.ActiveUser);
        }
    }
}
