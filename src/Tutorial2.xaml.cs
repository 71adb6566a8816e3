/*
 * A user control whose button tap calls LoadMainPage on mMainPage, so mMainPage must be set before
 * any tap.
 */
using System.Windows;
using System.Windows.Controls;

namespace ApplicationSettings
{
    public partial class Tutorial2 : UserControl
    {
        public MainPage mMainPage;

        public Tutorial2()
        {
            InitializeComponent();
        }

        private void Button_Tap_1(object sender, System.Windows.Input.GestureEventArgs e)
        {
            mMainPage.LoadMainPage();
        }
    }
}
