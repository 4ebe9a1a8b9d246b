/*
 * Defines a SQLite table row for a registered device that also reports its own changes, so it can
 * serve as a binding source. Each property setter stores the value in its private field and then
 * raises PropertyChanged with that property's name. The event is raised even when the new value
 * equals the old one.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using SQLite;

namespace Dalvotra
{
    /// <summary>
    /// Database table for devices that are registered with Dalvotra Connect
    /// </summary>
    [Table("DalvotraProduct")]
    public class DalvotraProduct : INotifyPropertyChanged
    {
        private int _id;
        private string _serialNumber;
        private string _adminPassword;
        private string _modelImageFileName;
        private string _nickname;
        private bool _isBLE;
        private bool _isTrav;

        /// <summary>
        /// With AutoIncrement, SQLite assigns the key when the row is inserted, so a new object can
        /// leave Id at zero.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id
        {
            get => _id;
            set
            {
                _id = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// NotNull makes SQLite reject a row whose serial number is null; the two columns below
        /// carry the same rule.
        /// </summary>
        [NotNull]
        public string SerialNumber
        {
            get => _serialNumber;
            set
            {
                _serialNumber = value;
                OnPropertyChanged();
            }
        }

        [NotNull]
        public string AdminPassword
        {
            get => _adminPassword;
            set
            {
                _adminPassword = value;
                OnPropertyChanged();
            }
        }

        [NotNull]
        public string ModelImageFileName
        {
            get => _modelImageFileName;
            set
            {
                _modelImageFileName = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The lower-case names nickname, isBLE and isTrav are used as they stand, both as column
        /// names and as the names reported in PropertyChanged.
        /// </summary>
        public string nickname
        {
            get => _nickname;
            set
            {
                _nickname = value;
                OnPropertyChanged();
            }
        }

        public bool isBLE
        {
            get => _isBLE;
            set
            {
                _isBLE = value;
                OnPropertyChanged();
            }
        }

        public bool isTrav
        {
            get => _isTrav;
            set
            {
                _isTrav = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills propertyName with the calling setter's property name, and the
        /// null-conditional call does nothing when there are no subscribers.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

}
