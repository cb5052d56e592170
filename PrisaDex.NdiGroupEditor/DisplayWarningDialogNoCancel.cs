using Framework.UI;

namespace PrisaDex.NdiGroupEditor
{

    /// <summary>
    /// Warning dialog that offers only an OK button.
    /// </summary>
    public class DisplayWarningDialogNoCancel : DialogModel
    {
        /// <summary>
        /// Generic contructor.
        /// </summary>
        /// <param name="title"></param>
        /// <param name="message"></param>
        public DisplayWarningDialogNoCancel(string title, string message)
        {
            // Arguments come title first, then message; Clone passes them in that order.
            this.Message = message;
            this.Title = title;
        }

        /// <summary>
        /// Message presented to the user.
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Title of the dialog window
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// The label for the OK button
        /// </summary>
        public string OkLabel { get; set; } = "OK";

        /// <summary>
        /// Used to clone the current dialog.
        /// </summary>
        /// <returns></returns>
        public override object Clone()
        {
            // The copy keeps Title, Message and DialogResult; its OkLabel starts again at "OK".
            return new DisplayWarningDialogNoCancel(this.Title, this.Message) { DialogResult = this.DialogResult };
        }
    }
}
