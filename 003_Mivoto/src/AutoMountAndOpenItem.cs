/*
 * Opens an event item through the drive where its volume is mounted, or starts mounting that
 * volume and asks the user to try again. It takes the client's mount list, lets MountPointer
 * resolve the item against it, and then either launches the default application on the resolved
 * path or shows a message box over the given window.
 */
using Libafp2fuse;
using Libms2.Model;
using Item = Libms2.Model.EventEntries.Item;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace Mivoto
{
    /// <summary>
    /// 指定されたアイテムをデフォルトアプリケーションで開く。
    /// マウントされていなければマウントを開始し、マウント後に改めて開くよう案内する。
    /// </summary>
    class AutoMountAndOpenItem
    {
        public AutoMountAndOpenItem(MivotoClient client, IWin32Window form)
        {
            this.Client = client;
            this.Form = form;
        }

        public MivotoClient Client { get; private set; }
        public IWin32Window Form { get; private set; }

        /// <summary>
        /// 現在のマウント状況を確認し、指定されたアイテムをマウントポイント経由でデフォルトアプリケーションに渡す。
        /// マウントしていなければマウントを開始し、マウント後に再度開くよう案内する。
        /// </summary>
        /// <param name="eventItem"></param>
        /// <param name="openParentFolder"></param>
        public void openItem(Item eventItem, bool openParentFolder)
        {
            MivotoMount[] mounts = Client.GetMountList().ToArray();
            MountPointer mp = new MountPointer(eventItem, mounts, openParentFolder);
            if (mp.IsMounted)
            {
                // If the item is on a mounted drive that is not valid or not available, the call
                // does nothing and shows no message.
                if (mp.IsValidAndAvailable)
                {
                    try
                    {
                        // The \\?\ prefix passes the path to Windows without parsing, which lifts
                        // the usual MAX_PATH limit. A launch failure is shown as a warning and is
                        // not rethrown.
                        Win32Util.OpenFileWithApplication(@"\\?\" + mp.FullPath);
                    }
                    catch (Win32Exception e)
                    {
                        MessageBox.Show(Form, string.Format(Mivoto.strings.FileOpenFailed, e.Message),
                            "Mivoto", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }
            }
            else if (mp.CanMount)
            {
                // Mount gets no completion handler, so this method does not wait for the mount to
                // finish. The user is told to open the item again once it has.
                mp.Mounter.Mount(null);
                MessageBox.Show(Form, string.Format(Mivoto.strings.RetrySearchOpenAfterMount, mp.Mounter.UserDisp),
                    "Mivoto", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }
    }
}
