using System;
using System.Windows;

namespace Framework.UI
{
    /// <summary>
    /// A model shown in a DialogWindow by the DataTemplate for its type.
    /// </summary>
    public abstract class DialogModel : ICloneable
    {
        /// <summary>The window showing this model, while it is shown.</summary>
        private Window m_Window;

        public bool? DialogResult { get; set; }

        public abstract object Clone();

        /// <summary>Closes the window showing the model, if any.</summary>
        public void Close()
        {
            m_Window?.Close();
        }

        /// <summary>
        /// Shows a copy of the model modally, owned by owner. Returns the edited copy with
        /// DialogResult true after OK; otherwise the model itself, unchanged, with DialogResult false.
        /// </summary>
        public static DialogModel OpenDialog(DialogModel model, Window owner)
        {
            var copy = (DialogModel)model.Clone();
            var window = new DialogWindow() { Content = copy, Owner = owner };

            copy.m_Window = window;
            bool? result;
            try
            {
                result = window.ShowDialog();
            }
            finally
            {
                copy.m_Window = null;
            }

            if (result == true)
            {
                copy.DialogResult = true;
                return copy;
            }
            model.DialogResult = false;
            return model;
        }
    }
}
