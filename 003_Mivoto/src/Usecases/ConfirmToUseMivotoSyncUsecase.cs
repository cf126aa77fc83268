/*
 * Gets one yes-or-no answer about using MivotoSync and hands it to a callback. A remembered
 * setting answers at once; otherwise a non-modal dialog is shown, and the callback runs when the
 * user clicks yes or no or closes it, so Confirm returns before the answer arrives.
 */
using Mivoto.Forms;
using Mivoto.Properties;
using System;
using System.Windows.Forms;

namespace Mivoto.Usecases
{
    /// <summary>
    /// MivotoSync を利用するかユーザに確認する
    /// </summary>
    public class ConfirmToUseMivotoSyncUsecase
    {
        private const int ConfirmToUseMivotoSync_AlwaysAllow = 6;
        private const int ConfirmToUseMivotoSync_AlwaysDeny = 7;

        private readonly Func<ConfirmToUseMivotoSyncForm> _newConfirmToUseMivotoSyncForm;
        public ConfirmToUseMivotoSyncUsecase(Func<ConfirmToUseMivotoSyncForm> newConfirmToUseMivotoSyncForm)
        {
            _newConfirmToUseMivotoSyncForm = newConfirmToUseMivotoSyncForm;
        }

        /// <summary>
        /// MivotoSync を利用するかユーザに確認する
        /// </summary>
        /// <param name="sayIsYes">確認結果</param>
        public void Confirm(Action<bool> sayIsYes)
        {
            // ダイアログを表示せず確認できる場合
            switch (Settings.Default.ConfirmToUseMivotoSync)
            {
                case ConfirmToUseMivotoSync_AlwaysAllow:
                    JustSayIsYes(true);
                    return;
                case ConfirmToUseMivotoSync_AlwaysDeny:
                    JustSayIsYes(false);
                    return;
            }

            // ダイアログを作る
            var form = _newConfirmToUseMivotoSyncForm();
            // Closing the dialog without a button counts as no and is not remembered; after a
            // button click this handler finds the callback already cleared.
            form.FormClosed += (a, b) => JustSayIsYes(false);
            form._yes.Click += (a, b) =>
            {
                JustSayIsYes(true, form._remember.Checked);
                form.Close();
            };
            form._no.Click += (a, b) =>
            {
                JustSayIsYes(false, form._remember.Checked);
                form.Close();
            };
            form.Show();

            // 利用するか確認する
            void JustSayIsYes(bool yn, bool remember = false)
            {
                if (remember)
                {
                    // Only a button press with the remember box checked stores the choice, so
                    // later calls skip the dialog.
                    Settings.Default.ConfirmToUseMivotoSync = yn ? ConfirmToUseMivotoSync_AlwaysAllow : ConfirmToUseMivotoSync_AlwaysDeny;
                    Settings.Default.Save();
                }
                sayIsYes?.Invoke(yn);
                // Clearing the callback makes it run at most once, since a button click is
                // followed by Close and its FormClosed handler.
                sayIsYes = null;
            }
        }
    }
}
