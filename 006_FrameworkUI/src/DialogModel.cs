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
        /// Shows the model modally, owned by owner. Returns the model itself with DialogResult true
        /// after OK; otherwise a clone taken before it was shown, with DialogResult false.
        /// </summary>
        public static DialogModel OpenDialog(DialogModel model, Window owner)
        {
            var original = (DialogModel)model.Clone();
            var window = new DialogWindow() { Content = model, Owner = owner };

            model.m_Window = window;
            bool? result;
            try
            {
                result = window.ShowDialog();
            }
            finally
            {
                model.m_Window = null;
            }

            if (result == true)
            {
                model.DialogResult = true;
                return model;
            }
            original.DialogResult = false;
            return original;
        }
    }
}
