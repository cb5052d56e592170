using System.Windows;
using System.Windows.Controls;
using Framework.UI;

using Framework.UI.Localization;

using static System.Windows.MessageBoxButton;

namespace PrisaDex.NdiGroupEditor
{
    /// <summary>
    /// Group Model class. Inheriting from BaseModel allows
    /// us to enforce some base level functionality.
    /// </summary>
    public class GroupModel : BaseModel
    {

        /// <summary>
        /// Type of group we are editing, backs the property GroupType.
        /// </summary>
        protected GroupType _GroupType;

        /// <summary>
        /// Backs the Memo field.
        /// </summary>
        private string _Memo = string.Empty;

        /// <summary>
        /// Name of the Group we are editing. Backs the Name field.
        /// </summary>
        private string _Name = string.Empty;

        /// <summary>
        /// Assigning the same text raises no PropertyChanged; a null is stored as null.
        /// </summary>
        public string Memo
        {
            get
            {
                return this._Memo;
            }
            set
            {
                if (value == this._Memo)
                {
                    return;
                }
                this._Memo = value;
                NotifyPropertyChanged("Memo");
            }
        }

        /// <summary>
        /// Use to set the name of the group.
        /// </summary>
        public string Name
        {
            get
            {
                return this._Name;
            }
            set
            {
                // Commas are stripped first, so "A,B" becomes "AB". A null value throws here,
                // including from the constructor.
                value = value.Replace(",", "");
                // Compared after stripping, so setting "A,B" while Name is "AB" raises nothing.
                if (value == this._Name)
                {
                    return;
                }
                this._Name = value;
                NotifyPropertyChanged("Name");
            }
        }

        /// <summary>
        /// A property used to unlock/lock the editable Name field.
        /// This property prevents changes to the Public Group name.
        /// </summary>
        public bool HasEditableName
        {
            get
            {
                // Exact, case-sensitive match: only "Public" is locked, while "public" stays
                // editable.
                return Name != "Public";
            }
        }

        /// <summary>
        /// The GroupType of the current GroupDialog.
        /// </summary>
        public GroupType GroupType
        {
            get
            {
                return this._GroupType;
            }
        }

        /// <summary>
        /// Overides the base DialogTitle.
        /// </summary>
        public override string DialogTitle
        {
            get
            {
                // Any GroupType other than Receive gets the output title.
                if (this.GroupType == GroupType.Receive)
                    return LocalizedString.GetStringResource("ConfigureNDIReceiveGroup");
                else
                    return LocalizedString.GetStringResource("ConfigureNDIOutputGroup");
            }
        }

        /// <summary>
        /// Constructor used for initializing the groupType only.
        /// </summary>
        /// <param name="groupType"></param>
        public GroupModel(GroupType groupType)
        {
            // Name and Memo stay empty strings, not null.
            this._GroupType = groupType;
        }

        /// <summary>
        /// Constructor used for initializing the name, memo and groupType.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="memo"></param>
        /// <param name="groupType"></param>
        public GroupModel(string name, string memo, GroupType groupType)
        {
            // Goes through the setters, so commas are stripped and name must not be null.
            this.Name = name;
            this.Memo = memo;
            this._GroupType = groupType;
        }

        /// <summary>
        /// Only Name, Memo and GroupType are copied; DialogResult and PropertyChanged subscribers
        /// are not.
        /// </summary>
        public override object Clone()
        {
            return new GroupModel(this.Name, this.Memo, this.GroupType);
        }
    }
}
