/*
 * Drives the whole app through the text-driven Phone harness: each test launches App, sends
 * commands such as taps, swipes and simulated phone changes, and checks the rendered screen for
 * expected lines. The screen has one line per control, written as type, name, quoted text and then
 * states such as on, checked or disabled. The shared connector singleton plays the phone's side,
 * so tests set its Wi-Fi, network and preference and read back what the app wrote to it. Start
 * brings the connector to a known state, and the tests that stop the settings service's RPC server
 * start it again before they end.
 */
using System;
using System.Linq;
using System.Threading;
using Microsoft.Phone.Shell;
using RPCLibrary;
using Xunit;

namespace ApplicationSettings.Tests
{
    /// <summary>
    /// The app as the phone runs it; the settings service and the connector are process-wide, so
    /// each test sets the phone's conditions it needs.
    /// </summary>
    public class PhoneTests
    {
        /// <summary>
        /// The same connector instance serves every test and the app, so values set here are the
        /// ones the app reads and writes.
        /// </summary>
        private readonly IMSPhoneConnector connector = IMSPhoneConnector.instance();

        // Launches the app with Wi-Fi on, the network enabled, Wi-Fi preferred and the connector
        // answering, then turns Wi-Fi Calling on or off with its toggle.
        private Phone Start(bool wifiCallingOn)
        {
            connector.Answering = true;
            connector.WiFiOn = true;
            connector.SetNetwork(WiFiCallingState.Enabled, WiFiCallingErrorState.Unknown);
            connector.setNewPreference(0);
            var phone = new Phone();
            // Tap only when the toggle's state on the launch screen differs from the wanted one.
            // For example, with wifiCallingOn false and the toggle shown on, Contains gives true,
            // which differs from false, so the toggle is tapped once.
            if (Lines(phone.Launch(() => new App())).Contains("ToggleSwitch enabledToggle \"Wi-Fi Calling\" on") != wifiCallingOn)
                phone.Command("tap Wi-Fi Calling");
            return phone;
        }

        /// <summary>
        /// Trimming each line lets assertions compare whole lines exactly, whatever leading or
        /// trailing whitespace the screen puts around them.
        /// </summary>
        private static string[] Lines(string screen)
        {
            return screen.Split('\n').Select(line => line.Trim()).ToArray();
        }

        // Outside the test's synchronization context, which would wait for the RPC server to end.
        private static void OnAnotherThread(Action action)
        {
            // Join blocks until the action has finished, so the next command already sees its
            // effect.
            var thread = new Thread(() => action());
            thread.Start();
            thread.Join();
        }

        [Fact]
        public void StartShowsTheConnectorsValues()
        {
            Start(true);
            // A fresh Phone launched after Start shows only what the new App reads from the
            // connector, not state left on the first Phone.
            string[] lines = Lines(new Phone().Launch(() => new App()));
            Assert.Contains("Pivot PivotContainer \"WI-FI CALLING\" [settings] preferences help", lines);
            Assert.Contains("ToggleSwitch enabledToggle \"Wi-Fi Calling\" on", lines);
            Assert.Contains("Rectangle statusRectangle #FF008A00", lines);
            Assert.Contains("TextBlock wifiStatusTitle \"Enabled\"", lines);
            Assert.Contains("TextBlock wifiStatusDescription \"Ready for calls over Wi-Fi\"", lines);
            // The [progress] line appears while a toggle change waits for the connector, so it
            // must be absent right after launch.
            Assert.DoesNotContain("[progress]", lines);
        }

        [Fact]
        public void StatusShowsStatesErrorCodesAndAnUnreachableConnector()
        {
            Phone phone = Start(true);
            // Each network command sets the connector's state, and the returned screen already
            // shows the new status colour, title and description.
            string[] lines = Lines(phone.Command("network WifiWeakSignal"));
            Assert.Contains("Rectangle statusRectangle #FF197CC0", lines);
            Assert.Contains("TextBlock wifiStatusTitle \"Poor Wi-Fi Signal\"", lines);
            lines = Lines(phone.Command("network Error NoDNSResponse"));
            Assert.Contains("Rectangle statusRectangle #FFE51400", lines);
            Assert.Contains("TextBlock wifiStatusTitle \"ER03\"", lines);
            Assert.Contains("TextBlock wifiStatusDescription \"DNS Error\"", lines);
            // With the connector unreachable the status shows a code of its own; after "ims up"
            // the toggle is still on, so the outage did not change it.
            lines = Lines(phone.Command("ims down"));
            Assert.Contains("TextBlock wifiStatusTitle \"REG92\"", lines);
            Assert.Contains("TextBlock wifiStatusDescription \"Unable to Connect\"", lines);
            Assert.Contains("ToggleSwitch enabledToggle \"Wi-Fi Calling\" on", Lines(phone.Command("ims up")));
        }

        [Fact]
        public void ToggleLocksTheControlsUntilTheConnectorConfirms()
        {
            Phone phone = Start(false);
            // With the server stopped, the tap still reaches the connector (it reports enabled)
            // but the page gets no confirmation, so the toggle shows on but disabled, with
            // progress.
            SettingsService.Instance.DeactivateRPC();
            string[] lines = Lines(phone.Command("tap Wi-Fi Calling"));
            Assert.True(connector.getIMSEnabled());
            Assert.Contains("[progress]", lines);
            Assert.Contains("ToggleSwitch enabledToggle \"Wi-Fi Calling\" on disabled", lines);
            OnAnotherThread(() => { SettingsService.Instance.ActivateRPC(); SettingsService.Instance.UpdateWFCStateValues(); });
            // An empty command only re-renders the screen, picking up the state pushed on the
            // other thread.
            lines = Lines(phone.Command(""));
            Assert.DoesNotContain("[progress]", lines);
            Assert.Contains("ToggleSwitch enabledToggle \"Wi-Fi Calling\" on", lines);
            Assert.Contains("TextBlock wifiStatusTitle \"Enabled\"", lines);
            lines = Lines(phone.Command("tap Wi-Fi Calling"));
            Assert.False(connector.getIMSEnabled());
            Assert.Contains("ToggleSwitch enabledToggle \"Wi-Fi Calling\" off", lines);
        }

        [Fact]
        public void PreferenceGoesToTheConnectorAndThePageShowsItsCurrentOne()
        {
            Phone phone = Start(true);
            phone.Command("swipe preferences");
            string[] lines = Lines(phone.Command("tap Cellular network preferred"));
            // Preference values as seen here: 0 is Wi-Fi preferred, 1 is cellular preferred and 2
            // is never use cellular.
            Assert.Equal(1, connector.getIMSPreference());
            Assert.Contains("RadioButton PrefCellPreferred \"Cellular network preferred\" checked", lines);
            Assert.Contains("RadioButton PrefWifiPreferred \"Wi-Fi preferred\" unchecked", lines);
            Assert.Contains("TextBlock wifiStatusTitle \"Cellular Preferred Enabled\"", Lines(phone.Command("swipe settings")));
            // A change made on the connector side appears on the next visit to the preferences
            // page, so the page reads the current value each time.
            connector.setNewPreference(2);
            Assert.Contains("RadioButton PrefCellDisabled \"Never use cellular network\" checked", Lines(phone.Command("swipe preferences")));
        }

        [Fact]
        public void PhoneChangesReachThePageWhileTheServerRuns()
        {
            Phone phone = Start(true);
            string[] lines = Lines(phone.Command("wifi off"));
            Assert.Contains("TextBlock wifiStatusTitle \"Wi-Fi Turned Off\"", lines);
            Assert.Contains("Button WiFiButton \"Wi-Fi settings\"", lines);
            // An error state replaces the Wi-Fi-off status and hides the settings button, although
            // Wi-Fi is still off.
            lines = Lines(phone.Command("network Error NoSimCard"));
            Assert.Contains("TextBlock wifiStatusTitle \"ER05\"", lines);
            Assert.DoesNotContain("Button WiFiButton \"Wi-Fi settings\"", lines);
        }

        [Fact]
        public void BackgroundStopsTheServerAndActivationStartsItAndReadsAgain()
        {
            Phone phone = Start(true);
            phone.Command("deactivate");
            phone.Command("wifi off");
            // While the app is deactivated the Wi-Fi change does not reach the service, whose
            // state stays Enabled until activation reads the connector again.
            Assert.Equal(WiFiCallingState.Enabled, SettingsService.Instance.WFCCurrentState);
            Assert.Contains("TextBlock wifiStatusTitle \"Wi-Fi Turned Off\"", Lines(phone.Command("activate")));
            // As on a reactivation after tombstoning, where Init has already started the server.
            Assert.Null(Record.Exception(SettingsService.Instance.ActivateRPC));
            Assert.Contains("TextBlock wifiStatusTitle \"Enabled\"", Lines(phone.Command("wifi on")));

            int changes = 0;
            EventHandler count = (sender, e) => changes++;
            SettingsService.Instance.IMSSettingsChangedEvent += count;
            try
            {
                phone.Command("close");
                connector.WiFiOn = false;
                // Waiting gives a running server time to report the change; no events in that time
                // shows that closing stopped updates.
                Thread.Sleep(300);
                Assert.Equal(0, changes);
            }
            finally
            {
                // The handler is removed and the server restarted even when an assertion fails, so
                // that later tests neither bump this counter nor find the server stopped.
                SettingsService.Instance.IMSSettingsChangedEvent -= count;
                OnAnotherThread(SettingsService.Instance.ActivateRPC);
            }
        }

        [Fact]
        public void HelpOpensEachViewAndComesBackToTheList()
        {
            Phone phone = Start(false);
            Assert.Contains("MainHelp", Lines(phone.Command("swipe help")));
            // Each help item must open its own view, and Back must return to the list before the
            // next item is tried.
            foreach (var (item, view) in new[] { ("Tutorial 1", "Tutorial1"), ("Tutorial 2", "Tutorial2"), ("Frequently asked questions", "FAQContent") })
            {
                Assert.Contains(view, Lines(phone.Command("tap " + item)));
                Assert.Contains("MainHelp", Lines(phone.Command("tap Back")));
            }
            // Leaving help while a tutorial is open and then coming back shows the list again
            // rather than the tutorial.
            phone.Command("tap Tutorial 1");
            phone.Command("swipe settings");
            Assert.Contains("MainHelp", Lines(phone.Command("swipe help")));
        }

        [Fact]
        public void WiFiSettingsButtonShowsWhileWiFiIsOffAndLeavesForThePhonesSettings()
        {
            Phone phone = Start(true);
            Assert.DoesNotContain("Button WiFiButton \"Wi-Fi settings\"", Lines(phone.Screen()));
            phone.Command("wifi off");
            // Tapping the button leaves the app, so the whole screen is only the phone's Wi-Fi
            // settings page.
            Assert.Equal(new[] { "Settings: WiFi", "Wi-Fi off" }, Lines(phone.Command("tap Wi-Fi settings")));
            phone.Command("wifi on");
            // Activation after returning reads the connector again; with Wi-Fi back on the status
            // is Enabled and the button is hidden.
            string[] lines = Lines(phone.Command("activate"));
            Assert.Contains("TextBlock wifiStatusTitle \"Enabled\"", lines);
            Assert.DoesNotContain("Button WiFiButton \"Wi-Fi settings\"", lines);
        }
    }
}
