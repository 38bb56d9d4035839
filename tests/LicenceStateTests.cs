/*
 * Builds apps from JSON through UpdateFromJson and checks what an app card shows: the GUIStatus
 * priority, the days left, the progress mode and icon, the tool tips, the subscription end dates,
 * what Clean resets and the logo URLs. Paid builds a subscription app whose end lies a chosen
 * number of days ahead, either as an active trial or as a licensed subscription. The assembly
 * attribute runs the test classes one at a time, because they share UserStatus.Status and the
 * static WebClient.LicensingHost that these tests set.
 */
using System;
using Brimeto.AuthAPI;
using Brimeto.AuthAPI.View;
using MaterialDesignThemes.Wpf;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Brimeto.AuthAPI.Tests
{
    /// <summary>
    /// The licence state of an app from the service's JSON.
    /// </summary>
    public class LicenceStateTests
    {
        /// <summary>
        /// A new app takes only its uuid, and every other field comes from UpdateFromJson;
        /// JObject.Parse accepts the relaxed JSON used here, with unquoted names and single quotes.
        /// </summary>
        internal static CMLApplication App(string json)
        {
            var jo = JObject.Parse(json);
            var app = new CMLApplication((string)jo["uuid"]);
            app.UpdateFromJson(jo);
            return app;
        }

        /// <summary>
        /// A paid app whose trial (or, with trial false, subscription) ends after the given days
        /// and twelve hours.
        /// </summary>
        private static CMLApplication Paid(double days, bool trial = true)
        {
            // The round-trip format keeps the local offset. The extra twelve hours keep the end
            // well inside the counted day, so the seconds that pass before an assertion cannot
            // change the count.
            string end = DateTime.Now.AddDays(days).AddHours(12).ToString("o");
            return App(trial
                ? $"{{uuid:'u',name:'Paid',pricing:{{scheme:'subscription'}},may_use:true,trial:{{active:true,expiry:'{end}'}}}}"
                : $"{{uuid:'u',name:'Paid',pricing:{{scheme:'subscription'}},may_use:true,licensed:true,subscriptions:{{subscriptions:[{{last:'{end}'}}]}}}}");
        }

        [Fact]
        public void GUIStatusFollowsItsPriorityOrder()
        {
            var free = App("{uuid:'f',name:'Free',pricing:{scheme:'free'},may_use:false}");
            Assert.Equal(ApplicationGUIStatus.FreeApp, free.GUIStatus);
            // A needed update outranks every other state, even that of a free app.
            free.AppNeedsUpdate = true;
            Assert.Equal(ApplicationGUIStatus.AppNeedsUpdate, free.GUIStatus);

            // may_use false outranks an active trial that ends far ahead, giving DaysLeft -1 and
            // Unlicensed.
            var refused = App("{uuid:'u',name:'Paid',pricing:{scheme:'subscription'},may_use:false,trial:{active:true,expiry:'2999-01-01'}}");
            Assert.Equal(-1, refused.DaysLeft);
            Assert.Equal(ApplicationGUIStatus.Unlicensed, refused.GUIStatus);
            // Two days left (plus twelve hours) shows GetInTouch, while ten shows Trial.
            Assert.Equal(ApplicationGUIStatus.GetInTouch, Paid(2).GUIStatus);
            Assert.Equal(ApplicationGUIStatus.Trial, Paid(10).GUIStatus);
            Assert.Equal(ApplicationGUIStatus.Licensed, Paid(100, trial: false).GUIStatus);
        }

        /// <summary>
        /// At 3 days or fewer the card shows a bell and a call to get in touch. From 4 to 12 days
        /// it shows a number icon capped at nine, so 12 shows Number9Circle. Longer spans show
        /// slices that shrink as days grow: 16 gives 7, 90 gives 4 and 200 gives 1.
        /// </summary>
        [Theory]
        [InlineData(3, LicenseProgressStatus.GetInTouch, PackIconKind.Bell)]
        [InlineData(4, LicenseProgressStatus.UseNumber, PackIconKind.Number4Circle)]
        [InlineData(12, LicenseProgressStatus.UseNumber, PackIconKind.Number9Circle)]
        [InlineData(16, LicenseProgressStatus.Slice, PackIconKind.CircleSlice7)]
        [InlineData(90, LicenseProgressStatus.Slice, PackIconKind.CircleSlice4)]
        [InlineData(200, LicenseProgressStatus.Slice, PackIconKind.CircleSlice1)]
        public void ProgressAndIconFollowTheDaysLeft(int days, LicenseProgressStatus progress, PackIconKind icon)
        {
            var app = Paid(days);
            Assert.Equal(days, app.DaysLeft);
            Assert.Equal(progress, app.Progress);
            Assert.Equal(icon, app.GUIStatusIcon);
        }

        [Fact]
        public void TrialToolTipNamesTheDaysLeft()
        {
            // A negative count reads as expired, 0 as today, 1 as tomorrow, and any other count
            // fills in the format, for example 5.
            Assert.Equal(Texts.LicenseStateTrialToolTipExpired, Paid(-2).LicenseStateTrialToolTip);
            Assert.Equal(Texts.LicenseStateTrialToolTipToday, Paid(0).LicenseStateTrialToolTip);
            Assert.Equal(Texts.LicenseStateTrialToolTipTomorrow, Paid(1).LicenseStateTrialToolTip);
            Assert.Equal(string.Format(Texts.LicenseStateTrialToolTip, 5), Paid(5).LicenseStateTrialToolTip);
        }

        [Fact]
        public void SubscriptionsGiveTheLatestEndOrOpenEnd()
        {
            // The ends are out of order. MayUseEnd takes the latest, 2991-02-03, and the tool tip
            // shows it in year-month-day form.
            var dated = App("{uuid:'u',name:'Paid',may_use:true,subscriptions:{subscriptions:[{last:'2990-05-01'},{last:'2991-02-03'},{last:'2990-12-31'}]}}");
            Assert.Equal(new DateTime(2991, 2, 3), dated.MayUseEnd);
            Assert.Equal(string.Format(Texts.LicenseStateLicensedToolTip, string.Format(Texts.LicenseStateLicensedToolTipConcreteDate, "2991-02-03")),
                dated.LicenseStateLicensedToolTip);

            // A single subscription whose last is false makes the whole set open-ended and
            // outweighs the dated one: DaysLeft becomes 999, the icon a plain Circle and the
            // status Licensed.
            var open = App("{uuid:'u',name:'Paid',may_use:true,subscriptions:{subscriptions:[{last:'2990-05-01'},{last:false}]}}");
            Assert.True(open.SubscriptionIsOpenEnd);
            Assert.Equal(999, open.DaysLeft);
            Assert.Equal(PackIconKind.Circle, open.GUIStatusIcon);
            Assert.Equal(ApplicationGUIStatus.Licensed, open.GUIStatus);
            Assert.Equal(string.Format(Texts.LicenseStateLicensedToolTip, Texts.LicenseStateLicensedToolTipOpenEnd), open.LicenseStateLicensedToolTip);
        }

        [Fact]
        public void CleanResetsAllButNameAndUuid()
        {
            var app = Paid(100, trial: false);
            // A second UpdateFromJson on the same object adds buying, a URL and an open end, so
            // Clean has more to reset.
            app.UpdateFromJson(JObject.Parse("{uuid:'u',name:'Paid',may_use:true,may_buy:true,licensed:true,urls:{icon:'https://cdn.example/p.png'},subscriptions:{subscriptions:[{last:false}]}}"));
            app.Clean();
            Assert.Equal("Paid", app.Name);
            Assert.False(app.IsLicensed || app.MayUse || app.MayBuy || app.SubscriptionIsOpenEnd);
            Assert.Null(app.MayUseEnd);
            Assert.Empty(app.Urls);
            // After Clean the app counts as Unlicensed, and the tool tip falls back to the
            // unknown-time text.
            Assert.Equal(ApplicationGUIStatus.Unlicensed, app.GUIStatus);
            Assert.Equal(string.Format(Texts.LicenseStateLicensedToolTip, Texts.LicenseStateLicensedToolTipUnknownTime), app.LicenseStateLicensedToolTip);
        }

        [Fact]
        public void FreeAppsAreNeverForSaleAndLogosResolveAgainstTheHost()
        {
            WebClient.LicensingHost = "licensing.test";
            // The free scheme forces MayBuy to false even when the JSON says may_buy true.
            var free = App("{uuid:'f',name:'Free',pricing:{scheme:'free'},may_buy:true,urls:{icon:'/static/f.png'}}");
            Assert.False(free.MayBuy);
            Assert.Equal("https://licensing.test/static/f.png", free.LogoUrl);
            Assert.True(App("{uuid:'u',name:'Paid',may_buy:true}").MayBuy);
            Assert.Equal("https://licensing.test/static/icons/Paid.png", App("{uuid:'u',name:'Paid'}").LogoUrl);
            Assert.Equal("https://cdn.example/p.png", App("{uuid:'u',name:'Paid',urls:{icon:'https://cdn.example/p.png'}}").LogoUrl);
        }
    }
}
