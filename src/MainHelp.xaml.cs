/*
 * Help menu shown in the help pivot; each handler forwards to the owning MainPage, which replaces
 * the pivot content with a tutorial or the FAQ.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;

namespace ApplicationSettings
{
    public partial class MainHelp : UserControl
    {
        public MainHelp()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Bound to a manipulation start rather than a tap, so it fires as soon as a touch begins.
        /// </summary>
        private void LoadTutorials2(object sender, ManipulationStartedEventArgs e)
        {
            mMainPage.LoadTutorials2();
        }

        private void LoadTutorials1(object sender, System.Windows.Input.GestureEventArgs e)
        {
            mMainPage.LoadTutorials1();
        }

        private void LoadFAQContent(object sender, System.Windows.Input.GestureEventArgs e)
        {
            mMainPage.LoadFAQ();
        }

        /// <summary>
        /// Set by MainPage.LoadMainPage right after construction; every handler calls through it.
        /// </summary>
        public MainPage mMainPage;
    }
}
