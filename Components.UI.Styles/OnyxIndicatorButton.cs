using System.Windows;

namespace Components.UI.Styles
{
    /// <summary>
    /// Represents the customized plain OnyxToggleButton.
    /// </summary>
    public class OnyxIndicatorButton : OnyxToggleButton
    {
        /// <summary>
        /// Identifies the Animate dependency property.
        /// </summary>
        public static readonly DependencyProperty AnimateProperty =
            DependencyProperty.Register("Animate", typeof(bool), typeof(OnyxIndicatorButton));
        /// <summary>
        /// Identifies the IsListening dependency property.
        /// </summary>
        public static readonly DependencyProperty IsListeningProperty =
            DependencyProperty.Register("IsListening", typeof(bool), typeof(OnyxIndicatorButton));
        /// <summary>
        /// Identifies the IsPlaying dependency property.
        /// </summary>
        public static readonly DependencyProperty IsPlayingProperty =
            DependencyProperty.Register("IsPlaying", typeof(bool), typeof(OnyxIndicatorButton));
        /// <summary>
        /// Identifies the IsRecording dependency property.
        /// </summary>
        public static readonly DependencyProperty IsRecordingProperty =
            DependencyProperty.Register("IsRecording", typeof(bool), typeof(OnyxIndicatorButton));

        /// <summary>
        /// Gets or sets the value indicating whether button has animation effect.
        /// </summary>
        public bool Animate
        {
            // Registered without metadata, so all four flags default to false. The wrappers only
            // forward to GetValue/SetValue. Bindings, styles and triggers set the dependency
            // property directly and skip these accessors, so logic added here would not run for
            // them.
            get { return (bool)GetValue(AnimateProperty); }
            set { SetValue(AnimateProperty, value); }
        }
        /// <summary>
        /// Gets or sets the value indicating the listening state.
        /// </summary>
        public bool IsListening
        {
            // IsListening, IsPlaying and IsRecording are independent flags. Nothing here keeps
            // them mutually exclusive, so several can be true at the same time.
            get { return (bool)GetValue(IsListeningProperty); }
            set { SetValue(IsListeningProperty, value); }
        }
        /// <summary>
        /// Gets or sets the value indicating the playing state.
        /// </summary>
        public bool IsPlaying
        {
            get { return (bool)GetValue(IsPlayingProperty); }
            set { SetValue(IsPlayingProperty, value); }
        }
        /// <summary>
        /// Gets or sets the value indicating the recording state.
        /// </summary>
        public bool IsRecording
        {
            get { return (bool)GetValue(IsRecordingProperty); }
            set { SetValue(IsRecordingProperty, value); }
        }
    }
}
