/*
 * Holds a question and title for DialogModel.OpenDialog; the clone it shows reports whether OK or
 * Cancel was chosen through DialogResult.
 */
using Framework.UI;

namespace Components.UI.WindowedControls
{
    /// <summary>A question with OK and Cancel buttons.</summary>
    public class OkCancelDialog : DialogModel
    {
        /// <summary>
        /// The message comes first and the title second, the reverse of MessageDialogModel's
        /// constructor.
        /// </summary>
        public OkCancelDialog(string message, string title)
        {
            Message = message;
            Title = title;
        }

        public string Message { get; set; }
        public string Title { get; set; }

        public override object Clone()
        {
            return new OkCancelDialog(Message, Title) { DialogResult = DialogResult };
        }
    }
}
