/*
 * Holds a title and message to show with an OK button through DialogModel.OpenDialog, which shows
 * a clone of this model.
 */
namespace Framework.UI
{
    /// <summary>A message with an OK button.</summary>
    public class MessageDialogModel : DialogModel
    {
        public MessageDialogModel(string title, string message)
        {
            Title = title;
            Message = message;
        }

        public string Title { get; set; }
        public string Message { get; set; }

        public override object Clone()
        {
            // Copies DialogResult along with the text, so OpenDialog can edit the clone while the
            // original stays unchanged on cancel.
            return new MessageDialogModel(Title, Message) { DialogResult = DialogResult };
        }
    }
}
