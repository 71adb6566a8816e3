/*
 * Settings page for Wi-Fi Calling. It loads SettingsService.Instance on a background worker and
 * then fills the enable toggle, preference radio buttons and status texts from it. User changes
 * are sent to the service, and the service's IMSSettingsChangedEvent is marshaled onto the UI
 * thread to refresh the page. While a change is pending, the page shows a progress indicator and
 * locks the toggle and preferences. The help pivot hosts swappable user controls that call back
 * into this page to switch between the help menu, tutorials and FAQ.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using ApplicationSettings.Resources;
using Microsoft.Phone.Tasks;
using System.ComponentModel;


namespace ApplicationSettings
{
    public partial class MainPage : WFCAppPage
    {
        /// <summary>
        /// Assigned on the background worker, so members that read it rely on that worker having
        /// finished.
        /// </summary>
        private SettingsService settingsService;

        public MainPage()
        {
            InitializeComponent();

            
            // Checked and Unchecked share one handler, which reads IsChecked to learn the new
            // value.
            this.enabledToggle.Checked += new EventHandler<RoutedEventArgs>(this.EnableToggleChanged);
            this.enabledToggle.Unchecked += new EventHandler<RoutedEventArgs>(this.EnableToggleChanged);

            // Until the service loads, the page shows as busy, with the toggle locked and the
            // status hidden; RunWorkerCompleted then refreshes everything.
            this.ShowProgressIndicator();
            this.enabledToggle.IsEnabled = false;
            this.SetControlsVisiblity(Visibility.Collapsed);

            
            // The first access to SettingsService.Instance connects, reads the state and starts
            // the RPC server, so it is kept off the UI thread.
            BackgroundWorker bgWorker = new BackgroundWorker();
            bgWorker.DoWork += (o, args) => { 
                if (settingsService == null)
                { 
                    settingsService = SettingsService.Instance;
                    settingsService.IMSSettingsChangedEvent += OnIMSStateChanged;
                }
            };

            // RunWorkerCompleted is raised on the thread that started the worker, here the UI
            // thread, so it may touch controls.
            bgWorker.RunWorkerCompleted += (o, ags) => { UpdateUIElements(); HideProgressIndicator(); };

            bgWorker.RunWorkerAsync();
        }

        private void onPrefRadioButonChecked(object sender, RoutedEventArgs e)
        {
            SettingsService.WFCPreference preference = settingsService.IMSPreference;
            // Any sender other than the two named buttons counts as the never-use-cellular choice.
            if (sender.Equals(PrefWifiPreferred))
            {
                preference = SettingsService.WFCPreference.WifiPrefered;
            }
            else if (sender.Equals(PrefCellPreferred))
            {
                preference = SettingsService.WFCPreference.CellularPreffered;
            }
            else
            {
                preference = SettingsService.WFCPreference.NeveUseCellular;
            }

            // The setter sends to the connector only when the value differs, so re-checking the
            // current button sends nothing.
            settingsService.IMSPreference = preference;
        }

        private void EnableToggleChanged(object sender, RoutedEventArgs e)
        {
            // An indeterminate (null) IsChecked counts as off.
            bool imsEnabled = (enabledToggle.IsChecked == null) ? false : enabledToggle.IsChecked.Value;
            settingsService.IMSEnabled = imsEnabled;

            // The IMSEnabled setter marks a change pending only when the value really changed; the
            // page then stays locked until a state update sees the connector report the requested
            // value. When UpdateUIElements sets IsChecked from the service, the value matches, so
            // nothing is sent and nothing locks.
            if (settingsService.ChangeInPogress)
            {
                this.ShowProgressIndicator();
                this.enabledToggle.IsEnabled = false;
                this.SetControlsVisiblity(Visibility.Collapsed);
            }
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
        }

        private void SetControlsVisiblity(Visibility visibility)
        {
            statusRectangle.Visibility = visibility;
            statusImage.Visibility = visibility;
            wifiStatusTitle.Visibility = visibility;
            wifiStatusDescription.Visibility = visibility;

            bool isContentEnabled = visibility == Visibility.Visible ? true : false;

            preferencesContainer.IsEnabled = isContentEnabled;
            preferencesContainer.Opacity = isContentEnabled ? 1 : 0.5;

            // The Wi-Fi settings button appears only when the content is shown and Wi-Fi is
            // reported off.
            if (isContentEnabled)
            {
                WiFiButton.Visibility = !settingsService.IsWifiEnabled ? Visibility.Visible : Visibility.Collapsed;
            }
            else
            {
                WiFiButton.Visibility = Visibility.Collapsed;
            }
        }

        private void UpdateUIElements()
        {
            // Without a valid connector the service reports an error state, so the status is shown
            // with its error texts while the toggle stays disabled from the constructor.
            if (!settingsService.HasValidValues)
            {
                WiFiButton.Visibility = Visibility.Collapsed;
                this.SetControlsVisiblity(Visibility.Visible);
            }
            else
            {
                this.enabledToggle.IsEnabled = !settingsService.ChangeInPogress;
                this.enabledToggle.IsChecked = settingsService.IMSEnabled;

                // Content shows only when enabled with no pending change; for example, enabled
                // with a change pending keeps it collapsed.
                bool isTotalEnabled = !settingsService.ChangeInPogress && settingsService.IMSEnabled;
                this.SetControlsVisiblity(isTotalEnabled ? Visibility.Visible : Visibility.Collapsed);



                RadioButton preferenceButon = null;
                // UnknownPreference matches no case, so every radio button is left as it was.
                switch (settingsService.IMSPreference)
                {
                    case SettingsService.WFCPreference.WifiPrefered:
                        preferenceButon = PrefWifiPreferred;
                        break;

                    case SettingsService.WFCPreference.CellularPreffered:
                        preferenceButon = PrefCellPreferred;
                        break;

                    case SettingsService.WFCPreference.NeveUseCellular:
                        preferenceButon = PrefCellDisabled;
                        break;
                }

                if (preferenceButon != null)
                {
                    preferenceButon.IsChecked = true;
                }
            }

            // Runs in both branches, so the error texts appear even without a valid connector.
            this.UpdateStatusTexts();
        }

        private void UpdateStatusTexts()
        {
            // StatusColor gives red for an error, green when enabled and blue for every other
            // state.
            this.statusRectangle.Fill = new SolidColorBrush(settingsService.StatusColor);
            this.wifiStatusTitle.Text = settingsService.StateTitle;
            this.wifiStatusDescription.Text = settingsService.StateDescription;
        }

        public void OnIMSStateChanged(object obj, EventArgs e)
        {
            // The event can come from a non-UI thread, so both calls are queued to the Dispatcher
            // and run there in this order.
            this.Dispatcher.BeginInvoke(HideProgressIndicator);
            this.Dispatcher.BeginInvoke(UpdateUIElements);
        }
             
        public void OnTutorialsClicked(object sender, ManipulationStartedEventArgs e)
        {
            Tutorial1 nextPage = new Tutorial1();
            helpPivot.Content = nextPage;
        }
             
             

        /// <summary>
        /// Each Load method builds a new control, gives it this page so its buttons can call back,
        /// and replaces the help pivot content.
        /// </summary>
        public void LoadTutorials1()
        {
            Tutorial1 nextPage = new Tutorial1();
            nextPage.mMainPage = this;
            helpPivot.Content = nextPage;
        }

        public void LoadTutorials2()
        {
            Tutorial2 nextPage = new Tutorial2();
            nextPage.mMainPage = this;
            helpPivot.Content = nextPage;
        }

        public void LoadFAQ()
        {
            FAQContent nextPage = new FAQContent();
            nextPage.mMainPage = this;
            helpPivot.Content = nextPage;
        }

        public void LoadMainPage()
        {
            MainHelp nextPage = new MainHelp();
            nextPage.mMainPage = this;
            helpPivot.Content = nextPage;
        }

        private void OnPivotItemLoaded(object sender, PivotItemEventArgs e)
        {
            // The help item is reset to the main help menu each time it loads.
            if (e.Item == helpPivot)
            {
                this.LoadMainPage();
            }
        }

        private void WiFiButton_Click(object sender, RoutedEventArgs e)
        {
            // Opens the system Wi-Fi settings; the page does not wait for a result and refreshes
            // only on the next state event.
            ConnectionSettingsTask task = new ConnectionSettingsTask();
            task.ConnectionSettingsType = ConnectionSettingsType.WiFi;
            task.Show();
        }
    }
}
