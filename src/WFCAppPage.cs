/*
 * Base page that shows or hides an indeterminate progress indicator in the system tray.
 */
using RPCLibrary;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace ApplicationSettings
{
    public partial class WFCAppPage : PhoneApplicationPage
    {
        private ProgressIndicator prog = null;

        public void ShowProgressIndicator()
        {
            SystemTray.SetIsVisible(this, true);

            // Each call creates a new indicator, replacing any earlier one on this page.
            prog = new ProgressIndicator();
            prog.IsIndeterminate = true;
            prog.IsVisible = true;
            SystemTray.SetProgressIndicator(this, prog);
        }

        public void HideProgressIndicator()
        {
            // Acts on the system tray's indicator rather than on prog; the tray itself stays
            // visible.
            SystemTray.ProgressIndicator.IsVisible = false;
                    
        }
    }
}
