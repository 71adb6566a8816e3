namespace ApplicationSettings
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Ink;
	using System.Windows.Media;
	using System.Windows.Media.Animation;
	using System.Windows.Navigation;
	using Microsoft.Phone.Controls;
	using Microsoft.Phone.Shell;
	using ApplicationSettings.Resources;
	using System.Windows.Data;
	using System.Globalization;
	using Microsoft.Phone.Tasks;
	using System.ComponentModel;
	using System.Threading;
	using RPCLibrary;
	using System.Diagnostics;
	using System.Web;

	public partial class App : Application
	{
		/// <summary>
		/// Provides easy access to the root frame of the Phone Application.
		/// </summary>
		/// <returns>The root frame of the Phone Application.</returns>
		public PhoneApplicationFrame RootFrame { get; private set; }

		/// <summary>
		/// Constructor for the Application object.
		/// </summary>
		public App()
		{
			// Global handler for uncaught exceptions. 
			UnhandledException += Application_UnhandledException;

			// Standard XAML initialization
			InitializeComponent();

			// Phone-specific initialization
			InitializePhoneApplication();

			// Show graphics profiling information while debugging.
			if (Debugger.IsAttached)
			{
				// Display the current frame rate counters.
				Current.Host.Settings.EnableFrameRateCounter = true;

				// Prevent the screen from turning off while under the debugger by disabling
				// the application's idle detection.
				// Caution:- Use this under debug mode only. Application that disables user idle detection will continue to run
				// and consume battery power when the user is not using the phone.
				PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Disabled;
			}

		}

		// Code to execute when the application is launching (eg, from Start)
		// This code will not execute when the application is reactivated
		private void Application_Launching(object sender, LaunchingEventArgs e)
		{
		}

		// Code to execute when the application is activated (brought to foreground)
		// This code will not execute when the application is first launched
		private void Application_Activated(object sender, ActivatedEventArgs e)
		{
			// Called before the state refresh so the RPC server is running again after returning
			// from the background; an activation after a deactivation starts a fresh worker.
			SettingsService.Instance.ActivateRPC();

			// Re-reads every value from the connector because the IMS state may have changed while
			// the app was in the background, and raises IMSSettingsChangedEvent for the page.
			SettingsService.Instance.UpdateWFCStateValues();
		}

		// Code to execute when the application is deactivated (sent to background)
		// This code will not execute when the application is closing
		private void Application_Deactivated(object sender, DeactivatedEventArgs e)
		{
			// Blocks the UI thread for up to 2000 ms while the RPC server stops; a new worker is
			// created on the next activation.
			SettingsService.Instance.DeactivateRPC();
		}

		// Code to execute when the application is closing (eg, user hit Back)
		// This code will not execute when the application is deactivated
		private void Application_Closing(object sender, ClosingEventArgs e)
		{
			// Same shutdown as on deactivation, so the RPC server is stopped before the process
			// closes.
			SettingsService.Instance.DeactivateRPC();
		}

		// Code to execute if a navigation fails
		private void RootFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
		{
			if (Debugger.IsAttached)
			{
				// A navigation has failed; break into the debugger
				Debugger.Break();
			}
		}

		// Code to execute on Unhandled Exceptions
		private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
		{
			if (Debugger.IsAttached)
			{
				// An unhandled exception has occurred; break into the debugger
				Debugger.Break();
			}
		}

		#region Phone application initialization

		// Avoid double-initialization
		private bool phoneApplicationInitialized = false;

		// Do not add any additional code to this method
		private void InitializePhoneApplication()
		{
			if (phoneApplicationInitialized)
				return;

			// Create the frame but don't set it as RootVisual yet; this allows the splash
			// screen to remain active until the application is ready to render.
			RootFrame = new PhoneApplicationFrame();
			RootFrame.Navigated += CompleteInitializePhoneApplication;
			// Every incoming URI, including deep links and tiles, is sent to MainPage.
			RootFrame.UriMapper = new CustomUriMapper();


			// Handle navigation failures
			RootFrame.NavigationFailed += RootFrame_NavigationFailed;

			// Ensure we don't initialize again
			phoneApplicationInitialized = true;
		}

		// Do not add any additional code to this method
		private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e)
		{
			// Set the root visual to allow the application to render
			if (RootVisual != RootFrame)
				RootVisual = RootFrame;

			// Remove this handler since it is no longer needed
			RootFrame.Navigated -= CompleteInitializePhoneApplication;
		}

		#endregion
	}

	/// <summary>
	/// Maps every navigation request to the single page of the app.
	/// </summary>
	public class CustomUriMapper : UriMapperBase
	{

		string tempUri;

		public override Uri MapUri(Uri uri)
		{
			// The decoded text is only tested for "MainPage"; both branches return the same
			// target, so the result never depends on the input.
			tempUri = HttpUtility.UrlDecode(uri.ToString());
			if (tempUri.Contains("MainPage"))
				return new Uri("/MainPage.xaml", UriKind.Relative);
			else 
				return new Uri("/MainPage.xaml", UriKind.Relative);
		}
	}

	/// <summary>
	/// Only a boxed true gives Visible; null, false or a non-bool value gives Collapsed.
	/// </summary>
	public sealed class BooleanToVisibilityConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo cultureInfo)
		{
			return ((value is bool) && ((bool)value)) ? Visibility.Visible : Visibility.Collapsed;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo cultureInfo)
		{
			// Anything other than Visibility.Visible, including Hidden-like or non-Visibility
			// values, converts back to false.
			return (value is Visibility) && ((Visibility)value == Visibility.Visible);
		}
	}



	// Singleton
	public sealed class SettingsService
	{
		/// <summary>
		/// Created by the static initializer with no connector; the connector is attached lazily in
		/// Init on first use of Instance.
		/// </summary>
		private static readonly SettingsService instance = new SettingsService();	// only instance
		
		/// <summary>
		/// Must hold an entry for every WiFiCallingState the connector can report, or StateTitle
		/// and StateDescription throw KeyNotFoundException.
		/// </summary>
		private Dictionary<WiFiCallingState, Tuple<string, string>> stateTexts;

		/// <summary>
		/// Must hold an entry for every WiFiCallingErrorState the connector can report; only read
		/// while wfcState is Error.
		/// </summary>
		private Dictionary<WiFiCallingErrorState, Tuple<string, string>> errorStateTexts;

		/// <summary>
		/// Raised after every UpdateWFCStateValues, possibly from a background thread, so handlers
		/// must marshal to the UI thread themselves.
		/// </summary>
		public event EventHandler IMSSettingsChangedEvent;

		private IMSPhoneConnector m_Connector = null;

		/// <summary>
		/// The numeric values are not sent anywhere; Unknown only marks that no value has been read
		/// from the connector yet.
		/// </summary>
		public enum EnabledState
		{
			Unknown		= -1,	// Enabled state value wasn't read yet
			Disabled	= 0,	// Wi-Fi Calling is disabled
			Enabled		= 1		// Wi-Fi Calling is enabled
		}

		/// <summary>
		/// Cast directly to and from the connector's int, so the numbers 0, 1 and 2 must match what
		/// the connector uses.
		/// </summary>
		public enum WFCPreference
		{
			UnknownPreference = -1,
			WifiPrefered = 0,		// Wifi is the firs to be used
			CellularPreffered,		// Cellular is used, Wifi as backup
			NeveUseCellular			// Device will never use celular
		}

		/// <summary>
		/// Stays Unknown until the first valid read, which then clears settingsChangeInProgress.
		/// </summary>
		private EnabledState currentState = EnabledState.Unknown;

		private WFCPreference preference = WFCPreference.UnknownPreference;

		private WiFiCallingState wfcState = WiFiCallingState.UnknownState;
		/// <summary>
		/// Only refreshed while wfcState is Error; at other times it keeps its last value.
		/// </summary>
		private WiFiCallingErrorState wfcErrorState;

		private bool isWifiEnabled = false;

		/// <summary>
		/// Setting a different value sends it to the connector at once; assigning the current value
		/// sends nothing.
		/// </summary>
		public SettingsService.WFCPreference IMSPreference
		{
			get
			{
				return preference;
			}

			set
			{
				if (preference != value)
				{
					preference = value;

					// Throws if called before Init has attached the connector.
					m_Connector.setNewPreference((int)preference);
				}
			}
		}

		/// <summary>
		/// Tells if IMS is enabled
		/// </summary>
		/// <remarks>
		/// This returns the real current state of the setting
		/// No changes are needed, because the system does this automaticaly
		/// </remarks>
		public bool IMSEnabled
		{
			get
			{
				return this.currentState == EnabledState.Enabled;
			}

			set
			{
				// The local state is changed before the connector confirms, and the change is
				// flagged as in progress until UpdateWFCStateValues reads a matching value.
				bool lastStateEnabled = this.currentState == EnabledState.Enabled;

				if (value != lastStateEnabled)
				{
					this.currentState = value ? EnabledState.Enabled : EnabledState.Disabled;
					// Cleared only in UpdateWFCStateValues, once the connector reports the same
					// enabled state as currentState.
					this.settingsChangeInProgress = true;

					m_Connector.setIMSEnabled(value);
				}
			}
		}

		public bool HasValidValues
		{
			get
			{
				// False before Init and whenever the connector reports invalid data; callers fall
				// back to the error display in that case.
				return this.m_Connector != null && this.m_Connector.IsValid();
			}
		}

		// AutoResetEvent signalled when the RPC server has finished running
		private AutoResetEvent rpcDoneEvent = new AutoResetEvent(false);

		// Background worker used to host the RPC server
		private BackgroundWorker rpcWorker;

		// Flag that manages the state of the settings service
		private bool settingsChangeInProgress = true;

		
		public WiFiCallingState WFCCurrentState
		{
			get
			{
				return this.wfcState;
			}
		}

		public string StateTitle
		{
			get 
			{
				// The error title is the carrier code, for example "ER03", taken from
				// errorStateTexts rather than the generic "Error" entry.
				if (this.wfcState == WiFiCallingState.Error)
				{
					return this.errorStateTexts[this.wfcErrorState].Item1;
				}

				return this.stateTexts[this.wfcState].Item1;
			}
		}

		public string StateDescription
		{
			get
			{
				if (this.wfcState == WiFiCallingState.Error)
				{
					return this.errorStateTexts[this.wfcErrorState].Item2;
				}

				return this.stateTexts[this.wfcState].Item2;
			}
		}

		public bool IsWifiEnabled
		{
			get
			{
				return this.isWifiEnabled;
			}
		}

		public bool ChangeInPogress
		{
			get
			{
				return this.settingsChangeInProgress;
			}
		}

		/// <summary>
		/// Error is red, Enabled is green, and every other state, including Unknown and
		/// Initializing, is blue.
		/// </summary>
		public Color StatusColor
		{
			get
			{
				if (this.WFCCurrentState == WiFiCallingState.Error) // Error State
				{
					return Color.FromArgb(255, 229, 20, 0);
				}
				else if (this.WFCCurrentState == WiFiCallingState.Enabled) // Enabled
				{
					return Color.FromArgb(255, 0, 138, 0);
				}

				return Color.FromArgb(255, 25, 124, 192);
			}
		}

		private SettingsService()
		{
			stateTexts = new Dictionary<WiFiCallingState, Tuple<string, string>>();
			this.addStrings(WiFiCallingState.UnknownState, "Unknown state", "Unknown state");
			this.addStrings(WiFiCallingState.Initializing, "Initializing...", "Loading Wi-Fi calling preferences");
			this.addStrings(WiFiCallingState.Disabled, "Disabled", "Enable Wi-Fi Calling");
			this.addStrings(WiFiCallingState.Enabled, "Enabled", "Ready for calls over Wi-Fi");
			this.addStrings(WiFiCallingState.Enabling, "Enabling...", "Standby for Wi-Fi Calling to enable");
			this.addStrings(WiFiCallingState.WifiOff, "Wi-Fi Turned Off", "Turn on Wi-Fi to enable Wi-Fi Calling");
			this.addStrings(WiFiCallingState.WifiNotConnected, "Wi-Fi Not Connected", "Connect to a Wi-Fi network to enable Wi-Fi Calling");
			this.addStrings(WiFiCallingState.WifiWeakSignal, "Poor Wi-Fi Signal", "Wi-Fi signal too weak to enable Wi-Fi Calling");
			this.addStrings(WiFiCallingState.AirplaneMode, "Airplane Mode", "Airplane mode is enabled");
			this.addStrings(WiFiCallingState.CellularPrefEnabled, "Cellular Preferred Enabled", "Change your preferences to enable Wi-Fi calling!");
			this.addStrings(WiFiCallingState.Error, "Error", "Error");
			this.addStrings(WiFiCallingState.EmergencyCallbackMode, "Emergency Callback Mode", "Wi-Fi Calling is in emergency callback mode");
			// Keys and texts follow the connector's WiFiCallingState names exactly as they stand.
			this.addStrings(WiFiCallingState.CallMayCcxitDuringSetup, "Cellular Call In Progress", "Wi-Fi Calling is waiting for existing cellular call(s) to end");

			errorStateTexts = new Dictionary<WiFiCallingErrorState, Tuple<string, string>>();
			this.addStrings(WiFiCallingErrorState.Unknown, "Unknown error state", "Unknown error state");
			this.addStrings(WiFiCallingErrorState.InvalidCertificate, "ER01", "Invalid Certificate");
			this.addStrings(WiFiCallingErrorState.NoValidDNSResponse, "ER02", "DNS Error");
			this.addStrings(WiFiCallingErrorState.NoDNSResponse, "ER03", "DNS Error");
			this.addStrings(WiFiCallingErrorState.DNSTimeout, "ER04", "DNS Error");
			this.addStrings(WiFiCallingErrorState.NoSimCard, "ER05", "Invalid SIM card");
			this.addStrings(WiFiCallingErrorState.SimNotReady, "ER06", "SIM not ready");
			// Titles starting with REG are registration codes, and those starting with ER are
			// local or device codes; several codes share the same description.
			this.addStrings(WiFiCallingErrorState.NoEmergencyAddress, "REG09", "Missing 911 Address");
			this.addStrings(WiFiCallingErrorState.CommonConnectionFailure, "REG90", "Unable to Connect");
			this.addStrings(WiFiCallingErrorState.RequestTimeout, "REG91", "Unable to Connect");
			this.addStrings(WiFiCallingErrorState.ServerChallengerTimeout, "REG92", "Unable to Connect");
			this.addStrings(WiFiCallingErrorState.GeneralRegistrationFailure, "REG99", "Unable to Connect");
		}

		~SettingsService()
		{
		}

		public void DeactivateRPC()
		{
			// Throws a NullReferenceException if called before Instance has created the connector.
			m_Connector.RpcServerStop();
			// Wait for the RPC server to quit, with a timeout in case of failure.
			rpcDoneEvent.WaitOne(2000);

			// Background workers are single-use; a new one is created on the next activation
			rpcWorker = null;
		}

		public void ActivateRPC()
		{
			// A stopped worker is set to null by DeactivateRPC, so each activation gets a new one.
			// While a worker runs, as when Init has started it on a reactivation, nothing more is
			// started.
			if (rpcWorker == null)
			{
				rpcWorker = new BackgroundWorker();

				// rpcDoneEvent is set only after ExecuteRpcServer returns; DeactivateRPC waits for it.
				rpcWorker.DoWork += (o, args) => {m_Connector.ExecuteRpcServer(); rpcDoneEvent.Set();};
				rpcWorker.RunWorkerAsync();
			}
		}

		private void addStrings(WiFiCallingState state, string title, string description)
		{
			stateTexts[state] = new Tuple<string, string>(title, description);
		}

		private void addStrings(WiFiCallingErrorState state, string title, string description)
		{
			errorStateTexts[state] = new Tuple<string, string>(title, description);
		}


		/// <summary>
		/// Provides access to the Settings Service of the Application.
		/// </summary>
		/// <returns>A SettingsService for the application.</returns>
		public static SettingsService Instance
		{
			get
			{
				// Every access runs Init, but only the first call connects, because Init returns
				// early once m_Connector is set.
				instance.Init();
				return instance;
			}
		}

		/// <summary>
		/// Attaches the connector, subscribes to its state changes, reads the initial values and
		/// starts the RPC server, in that order, so the first event already sees valid fields.
		/// </summary>
		private void Init()
		{
			if (this.m_Connector == null)
			{
				this.m_Connector = IMSPhoneConnector.instance();
				this.m_Connector.ImsStateChangedEvent += this.IMSStateChangedHandler;

				this.UpdateWFCStateValues();
				this.ActivateRPC();
			}
		}

		private void IMSStateChangedHandler(object obj)
		{
			this.UpdateWFCStateValues();
		}

		/// <summary>
		/// Copies all connector values into the fields and then always raises
		/// IMSSettingsChangedEvent, even when nothing changed.
		/// </summary>
		public void UpdateWFCStateValues()
		{
			if (this.HasValidValues)
			{
				bool imsStateValue = this.m_Connector.getIMSEnabled();

				// first time when the get status is called, or no change of the user's is waiting
				if (this.currentState == EnabledState.Unknown || !this.settingsChangeInProgress)
				{
					this.currentState = imsStateValue ? EnabledState.Enabled : EnabledState.Disabled;
					this.settingsChangeInProgress = false;
				}
				else
				{
					bool lastStateEnabled = this.currentState == EnabledState.Enabled;
					// A mismatch means the connector has not applied the user's change yet, so the
					// in-progress flag stays set until a later notification.
					if (lastStateEnabled == imsStateValue)
					{
						this.settingsChangeInProgress = false;
					}
				}
				

				this.preference = (WFCPreference)this.m_Connector.getIMSPreference();
				this.wfcState = (WiFiCallingState)this.m_Connector.getWFCState();
				if (this.wfcState == WiFiCallingState.Error)
				{
					this.wfcErrorState = (WiFiCallingErrorState)this.m_Connector.getErrorState();
				}

				// With NoSimCard the Wi-Fi state is taken as on instead of asking the connector,
				// so the Wi-Fi settings button stays hidden.
				if (this.wfcState == WiFiCallingState.Error && this.wfcErrorState == WiFiCallingErrorState.NoSimCard)
				{
					// Simulator can't see the WiFi state
					// Patch it
					this.isWifiEnabled = true;
				}
				else
				{
					this.isWifiEnabled = this.m_Connector.getWiFiState();
				}
			}
			else
			{
				// If values are not valid, consider that the service is not enabled
				this.currentState = EnabledState.Disabled;
				// Invalid values are shown as error REG92 with Wi-Fi taken as on, so the page
				// shows an error without the Wi-Fi button.
				this.preference = WFCPreference.UnknownPreference;
				this.wfcState = WiFiCallingState.Error;
				this.wfcErrorState = WiFiCallingErrorState.ServerChallengerTimeout;
				this.isWifiEnabled = true;
				this.settingsChangeInProgress = false;
			}

			if (IMSSettingsChangedEvent != null)
			{
				IMSSettingsChangedEvent(this, null);
			}
		}
	}
}
