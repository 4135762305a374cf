/*
 * Drives the booted game through App command strings to check the in-app store: shown prices,
 * purchases the store answers as unpaid or paid, the receipt check that refuses paid ones, the
 * coin rounding for offer discounts, the offer-window scheduler and the offers file. Menu boots
 * the game fresh and hooks counters onto the store manager's events. The tests then compare those
 * counters, StandardPurchasingModule.Confirmed, captured console output and the screen text with
 * what each click should produce.
 */
using System;
using System.IO;
using System.Linq;
using ELBELIA;
using ELBELIA.TimeManagerSingleton;
using UnityEngine.Purchasing;
using Xunit;

namespace Game.Tests
{
    public class ShopTests
    {
        /// <summary>
        /// Counters bumped by the handlers Menu attaches; xUnit builds a new ShopTests for each
        /// test, so each test starts them at zero.
        /// </summary>
        int hides, unhides, failed, bought;

        // Boots to the menu and counts the store's answers as the screen sees them.
        InAppManager Menu()
        {
            App.Fresh();
            App.Run("wait 6");
            // The instance is read only after the wait, so the handlers attach to the manager the
            // running menu uses.
            InAppManager iap = InAppManager.instance;
            iap.OnNeedToHideScreen += () => hides++;
            iap.OnNeedToUnHideScreen += () => unhides++;
            iap.OnPurchaseFailedAction += () => failed++;
            // The three grant events are reached through the type and all feed the one bought
            // counter, so a grant of coins, an offer or ad removal makes it nonzero.
            InAppManager.OnBoughtCoins += n => bought++;
            InAppManager.OnBoughtOffer += (c, d, b) => bought++;
            InAppManager.OnBoughtAds += () => bought++;
            return iap;
        }

        [Fact]
        public void CoinShopShowsStorePricesAndUnpaidPurchasesGrantNothing()
        {
            Menu();
            string shop = App.Run("click StartCanvasController.OpenCoins");
            Assert.Contains("text shopCoinsCostText_0: 0.99 USD", shop);
            Assert.Contains("text shopCoinsCostText_1: 1.99 USD", shop);
            Assert.Contains("text shopCoinsCostText_2: 2.99 USD", shop);
            Assert.Contains("text shopCoinsCostText_3: 3.99 USD", shop);

            // Five requests: three coin buys, ad removal and restore. Each hides and then unhides
            // the screen once, which gives 5 and 5. Only the four purchases report a failure,
            // which gives 4.
            App.Run("click StartCanvasController.BuyCoins 0", "click StartCanvasController.BuyCoins 1",
                "click StartCanvasController.BuyCoins 2", "click StartCanvasController.BuyAdsRemove",
                "click StartCanvasController.RestorePurcases", "wait 1");
            Assert.Equal(5, hides);
            Assert.Equal(5, unhides);
            Assert.Equal(4, failed);
            Assert.Equal(0, bought);
            Assert.Empty(StandardPurchasingModule.Confirmed);
            // The trailing space keeps a longer balance such as 100000 from matching.
            Assert.Contains("coins 10000 ", App.Screen());
        }

        [Fact]
        public void PaidPurchaseReachesTheCheckWhichRefusesItAndGrantsNothing()
        {
            Menu();
            // The strength the game stores (cloud config default) is a receipt check, not DontVerify.
            Assert.Equal((int)InAppVerifier.VerificationStrenght.ReceiptVerify, DataManager.instance.IAPCheckStrengthDroid);

            // Console output is captured to count the verifier's log lines; the finally block
            // restores it, so later tests do not write into this StringWriter.
            TextWriter console = Console.Out;
            var log = new StringWriter();
            Console.SetOut(log);
            // TestPaid is static, so it is switched off in finally even when a click throws.
            StandardPurchasingModule.TestPaid = true;
            try
            {
                App.Run("click StartCanvasController.OpenCoins", "click StartCanvasController.BuyCoins 2",
                    "click StartCanvasController.BuyAdsRemove", "wait 10");
            }
            finally
            {
                StandardPurchasingModule.TestPaid = false;
                Console.SetOut(console);
            }
            string lines = log.ToString();
            // One local validation failure per paid purchase. Both product ids still appear in
            // Confirmed in click order, while bought stays 0.
            Assert.Equal(2, lines.Split('\n').Count(l => l.Contains("Verifyer: Local validation failed")));
            Assert.DoesNotContain("Validation disabled", lines);
            Assert.Equal(new[] { "com.ralnolor.tg.iap.coins2", "com.ralnolor.tg.iap.noads" }, StandardPurchasingModule.Confirmed);
            Assert.Equal(0, bought);
            Assert.Equal(0, failed);
            // A refused receipt ends with an unhide but is not reported through the
            // purchase-failed event.
            Assert.Equal(2, unhides);
            Assert.Contains("coins 10000 ", App.Screen());
        }

        [Fact]
        public void CoinsForSpecialOfferDiscountRoundUpToFivesAndTens()
        {
            // Expected values follow count / (1 - discount), rounded up to a whole number and then
            // up to a multiple of five. With discount 0 only the second step acts, so 55 stays 55
            // and 56 becomes 60.
            InAppManager iap = Menu();
            Assert.Equal(200, iap.CalcCoinsNumberBySpecialOfferDiscount(100, 0.5f));  // 200: kept
            Assert.Equal(145, iap.CalcCoinsNumberBySpecialOfferDiscount(100, 0.3f));  // 142.9 -> 143 -> 145
            Assert.Equal(170, iap.CalcCoinsNumberBySpecialOfferDiscount(100, 0.4f));  // 166.7 -> 167 -> 170
            Assert.Equal(55, iap.CalcCoinsNumberBySpecialOfferDiscount(55, 0f));
            Assert.Equal(60, iap.CalcCoinsNumberBySpecialOfferDiscount(56, 0f));
            Assert.Equal(1430, iap.CalcCoinsNumberBySpecialOfferDiscount(1000, 0.3f)); // 1428.6 -> 1429 -> 1430
        }

        [Fact]
        public void CheckOfferPicksTheFirstLiveWindowRemoveOfferEndsItAndAnEndedSeasonResets()
        {
            Menu();
            DataManager dm = DataManager.instance;
            TimeManager tm = Singleton<TimeManager>.Instance;
            Assert.True(tm.IsReady());
            // A window is live while 0 < time left < OfferDuration (50 s).
            tm.ResetTimeStampForKey(DefaultSettings.KEY_NONGAME_SPECIAL_OFFER_1_TIME, 100);  // not started
            tm.ResetTimeStampForKey(DefaultSettings.KEY_NONGAME_SPECIAL_OFFER_2_TIME, -10);  // 40 s left
            tm.ResetTimeStampForKey(DefaultSettings.KEY_NONGAME_SPECIAL_OFFER_3_TIME, -20);  // 30 s left
            tm.ResetTimeStampForKey(DefaultSettings.KEY_NONGAME_SPECIAL_OFFER_4_TIME, 500);  // not started
            // CheckOffer walks these entries in order and takes the first whose window is live, so
            // offer 2 wins over offer 3.
            dm.OfferArray = new[] { "1-100", "2-350", "3-600", "4-850" };

            dm.CheckOffer();
            Assert.Equal(2, dm.curOfferIndex);
            // The range allows for time passing between the reset and the read.
            Assert.InRange(dm.GetOfferTime(), 39, 40);

            // RemoveOffer ends the current window, so the next CheckOffer passes over offer 2 and
            // takes offer 3.
            dm.RemoveOffer();
            dm.CheckOffer();
            Assert.Equal(3, dm.curOfferIndex);
            Assert.InRange(dm.GetOfferTime(), 29, 30);

            // Once the last window has run out, CheckOffer resets the index to 0, the time to
            // -1000 and the array to a single "0".
            tm.ResetTimeStampForKey(DefaultSettings.KEY_NONGAME_SPECIAL_OFFER_4_TIME, -60);  // season over
            dm.CheckOffer();
            Assert.Equal(0, dm.curOfferIndex);
            Assert.Equal(-1000, dm.GetOfferTime());
            Assert.Equal(new[] { "0" }, dm.OfferArray);
        }

        [Fact]
        public void OffersFileGivesEachOfferLevelItsContent()
        {
            // Each read offer is indexed by key. Levels come back 1 to 4 in file order, and each
            // OfferStr holds parts joined by '|'.
            var offers = SpecialOffers.readOffers();
            Assert.Equal(new[] { 1, 2, 3, 4 }, offers.Select(o => (int)o["OfferLvl"]));
            Assert.Equal(new[] { "coin-1000|box-1", "coin-2500|box-2", "coin-5000|box-3", "coin-10000|box-5" },
                offers.Select(o => (string)o["OfferStr"]));
        }
    }
}
