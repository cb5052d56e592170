using Framework.UI;

using System.ComponentModel;

namespace PrisaDex.NdiGroupEditor
{

    /// <summary>
    /// Used to maintain consistency across each dialog window.
    /// </summary>
    public abstract class BaseModel : DialogModel, INotifyPropertyChanged
    {
        /// <summary>
        /// To be modified per implementation.
        /// </summary>
        public abstract string DialogTitle { get; }

        /// <summary>
        /// Raised with whatever name is passed, so a mistyped name refreshes no binding.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Used to apply changes to the UI.
        /// </summary>
        /// <param name="info"></param>
        protected void NotifyPropertyChanged(string info)
        {
            // The null check covers a model that no view has subscribed to.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
        }
    }
}
