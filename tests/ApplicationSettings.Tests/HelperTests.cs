/*
 * Unit tests for two shared helpers: the boolean-to-visibility converter, checked in both
 * directions, and BindableBase.SetProperty, exercised through a small Model whose Name setter goes
 * through it.
 */
using System.Collections.Generic;
using System.Windows;
using ApplicationSettings.Common;
using Xunit;

namespace ApplicationSettings.Tests
{
    public class HelperTests
    {
        /// <summary>
        /// Minimal subclass so that SetProperty can be driven through an ordinary property setter
        /// and its PropertyChanged events observed.
        /// </summary>
        private class Model : BindableBase
        {
            private string name;

            public string Name
            {
                get { return name; }
                set { SetProperty(ref name, value); }
            }
        }

        [Fact]
        public void BooleanToVisibilityConverterTakesOnlyTrueAsVisible()
        {
            var converter = new BooleanToVisibilityConverter();
            Assert.Equal(Visibility.Visible, converter.Convert(true, typeof(Visibility), null, null));
            Assert.Equal(Visibility.Collapsed, converter.Convert(false, typeof(Visibility), null, null));
            Assert.Equal(Visibility.Collapsed, converter.Convert(null, typeof(Visibility), null, null));
            // The string "True" is not a bool, so it maps to Collapsed just as null does; likewise
            // ConvertBack gives false for anything other than Visibility.Visible, including the
            // bool true.
            Assert.Equal(Visibility.Collapsed, converter.Convert("True", typeof(Visibility), null, null));
            Assert.Equal(true, converter.ConvertBack(Visibility.Visible, typeof(bool), null, null));
            Assert.Equal(false, converter.ConvertBack(Visibility.Collapsed, typeof(bool), null, null));
            Assert.Equal(false, converter.ConvertBack(true, typeof(bool), null, null));
        }

        [Fact]
        public void SetPropertyNotifiesOnlyOnAChange()
        {
            var model = new Model();
            var changed = new List<string>();
            model.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);
            // Assigning null over the null default, and then "a" a second time, must raise
            // nothing, so the one recorded name comes from the change to "a".
            model.Name = null;
            model.Name = "a";
            model.Name = "a";
            Assert.Equal(new[] { "Name" }, changed);
        }
    }
}
