/*
 * Checks that the beta update channel is kept in the registry under the app's name, so another app
 * object with the same name sees it, and that going back to stable removes the stored value.
 */
using Brimeto.AuthAPI.View;
using Brimeto.Utils;
using Xunit;

namespace Brimeto.AuthAPI.Tests
{
    /// <summary>
    /// The update channel, stored per app name in the registry.
    /// </summary>
    public class UpdateChannelTests
    {
        [Fact]
        public void BetaChannelIsStoredPerAppAndClearedForStable()
        {
            var app = LicenceStateTests.App("{uuid:'c',name:'ChannelTestApp'}");
            var settings = new RegistryHelper("ChannelTestApp");
            app.OnBetaChannel = true;
            Assert.Equal("beta", settings.GetProductSetting("UpdateChannel"));
            // A second app object with a different uuid but the same name reads beta, so the
            // setting is shared by name.
            Assert.True(LicenceStateTests.App("{uuid:'c2',name:'ChannelTestApp'}").OnBetaChannel);
            Assert.Equal(Texts.OnBetaChannel, app.UpdateChannelToolTip);

            app.OnBetaChannel = false;
            // Stable leaves no UpdateChannel value at all rather than storing a word for it.
            Assert.Null(settings.GetProductSetting("UpdateChannel"));
            Assert.Equal(Texts.OnStableChannel, app.UpdateChannelToolTip);

            // An app with an empty name does not keep the beta choice.
            var nameless = new CMLApplication("") { OnBetaChannel = true };
            Assert.False(nameless.OnBetaChannel);
        }
    }
}
