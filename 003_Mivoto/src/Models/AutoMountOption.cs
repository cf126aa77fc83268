using System.ComponentModel;

namespace Mivoto.Models
{
    /// <summary>
    /// How one project is connected when the program starts: whether at all, and on which drive
    /// letter (bare, e.g. "E"; null until one is picked). MountForm binds its checkbox and drive
    /// button to these, so a change is announced to the bindings.
    /// </summary>
    public class AutoMountOption : INotifyPropertyChanged
    {
        private bool autoConnect;
        private string driveLetter;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool AutoConnect
        {
            get => autoConnect;
            set { autoConnect = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(AutoConnect))); }
        }

        public string DriveLetter
        {
            get => driveLetter;
            set { driveLetter = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DriveLetter))); }
        }
    }
}
