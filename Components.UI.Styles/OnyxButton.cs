using System.Windows;
using System.Windows.Controls;

namespace Components.UI.Styles
{
    /// <summary>
    /// The Onyx push button, styled by its own theme style.
    /// </summary>
    public class OnyxButton : Button
    {
        static OnyxButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(OnyxButton), new FrameworkPropertyMetadata(typeof(OnyxButton)));
        }
    }
}
