// Stand-in for the pieces of WPF's PresentationFramework that 003 calls: the taskbar jump list
// (System.Windows.Shell.JumpList, JumpTask) and System.Windows.MessageBox. WPF is not on Mono.
// MessageBox shows the WinForms message box with the same buttons and icon. A jump list has no
// taskbar to go to here: Apply registers nothing.
using System.Collections.Generic;
using WinForms = System.Windows.Forms;

namespace System.Windows
{
    public enum MessageBoxButton
    {
        OK = 0,
        OKCancel = 1,
        YesNoCancel = 3,
        YesNo = 4,
    }

    public enum MessageBoxImage
    {
        None = 0,
        Error = 16,
        Question = 32,
        Warning = 48,
        Information = 64,
    }

    public enum MessageBoxResult
    {
        None = 0,
        OK = 1,
        Cancel = 2,
        Yes = 6,
        No = 7,
    }

    public static class MessageBox
    {
        /// <summary>The values of the three enums are those of their WinForms counterparts.</summary>
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            return (MessageBoxResult)WinForms.MessageBox.Show(messageBoxText, caption, (WinForms.MessageBoxButtons)button, (WinForms.MessageBoxIcon)icon);
        }
    }
}

namespace System.Windows.Shell
{
    public class JumpTask
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public string Arguments { get; set; }
    }

    public class JumpList
    {
        public List<JumpTask> JumpItems { get; } = new List<JumpTask>();

        /// <summary>On Windows this hands the items to the taskbar; there is none under Mono.</summary>
        public void Apply()
        {
        }
    }
}
