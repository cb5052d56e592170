/*
 * A menu item with a second string header, Header2, for its own style to show next to the usual
 * Header.
 */
using System.Windows;
using System.Windows.Controls;

namespace Components.UI.Styles
{
    public class TwoHeaderMenuItem : MenuItem
    {
        public static readonly DependencyProperty Header2Property;

        static TwoHeaderMenuItem()
        {
            // The empty default means Header2 reads as "" rather than null until it is set.
            Header2Property = DependencyProperty.Register("Header2", typeof(string), typeof(TwoHeaderMenuItem), new UIPropertyMetadata(""));
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TwoHeaderMenuItem), new FrameworkPropertyMetadata(typeof(TwoHeaderMenuItem)));
        }

        public string Header2
        {
            get { return (string)GetValue(Header2Property); }
            set { SetValue(Header2Property, value); }
        }
    }
}
