/*
 * User control in the help pivot whose button tap asks the owning MainPage to put the main help
 * menu back into that pivot.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;

namespace ApplicationSettings
{
    public partial class FAQContent : UserControl
    {
        /// <summary>
        /// Must be set before any tap, as LoadFAQ does; the tap handler calls through it.
        /// </summary>
        public MainPage mMainPage;

        public FAQContent()
        {
            InitializeComponent();
        }

        private void Button_Tap_1(object sender, System.Windows.Input.GestureEventArgs e)
        {
            mMainPage.LoadMainPage();
        }
    }
}
