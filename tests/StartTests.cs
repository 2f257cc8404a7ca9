/*
 * Starts the app with each shipped data file and checks that the start menu offers, in order,
 * exactly the buttons that are both visible and available; ait.json leaves out Umlagerung.
 */
using System.Linq;
using DalsaVia.ViewModels;
using Xunit;

namespace DalsaVia.Tests
{
    public class StartTests
    {
        [Theory]
        [InlineData("ait2.json", "Stichtagsinventur,Permanente Inventur,Umlagerung,Sichtkontrolle & NRL,Wareneingang")]
        [InlineData("ait.json", "Stichtagsinventur,Permanente Inventur,Sichtkontrolle & NRL,Wareneingang")]
        public void StartMenuShowsTheButtonsOfTheServersModeAndFlags(string data, string buttons)
        {
            using var run = new AppRun(data);
            string screen = WifiTests.SetUp(run);
            Assert.Contains(run.Server.State.Apotheke.ApothekenName, screen);
            // The rendered screen must agree with the view model on whether Umlagerung appears.
            Assert.Equal(buttons.Contains("Umlagerung"), screen.Contains("Umlagerung"));
            // Shown and enabled (IsAvailable) as the feature flags say.
            Assert.Equal(buttons, AndroidStandIn.Host.Run(() => string.Join(",",
                ((StartPageViewModel)AndroidStandIn.Host.CurrentPage.BindingContext).MainMenuButtons.Where(b => b.IsVisible && b.IsAvailable).Select(b => b.Text))));
        }
    }
}
