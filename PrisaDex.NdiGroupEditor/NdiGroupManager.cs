/*
 * Holds the editor's state. Every property is get-only and created with the manager, so the
 * collections and the multicast model stay the same instances and change only through their
 * contents.
 */
using System.Collections.ObjectModel;

namespace PrisaDex.NdiGroupEditor
{
    /// <summary>
    /// What the main window edits and binds to.
    /// </summary>
    public class NdiGroupManager
    {
        public ObservableCollection<GroupModel> ReceiveList { get; } = new ObservableCollection<GroupModel>();
        public ObservableCollection<GroupModel> OutputList { get; } = new ObservableCollection<GroupModel>();
        public ObservableCollection<NetworkModel> NetworkList { get; } = new ObservableCollection<NetworkModel>();
        public MulticastModel MulticastData { get; } = new MulticastModel();
    }
}
