/*
 * Shows a message box owned by a form only while that form is alive, and returns Cancel instead of
 * failing when the owner is null or disposed.
 */
using System;
using System.Windows.Forms;

namespace Mivoto.Extensions
{
	static class MessageBoxExtension
	{
		public static DialogResult TryShowMessageBox(
			this Form owner,
			string text,
			string caption = null,
			MessageBoxButtons buttons = MessageBoxButtons.OK,
			MessageBoxIcon icon = MessageBoxIcon.Asterisk,
			MessageBoxDefaultButton defaultButton = MessageBoxDefaultButton.Button1)
		{
			if (owner != null && !owner.IsDisposed)
			{
				try
				{
					// A null caption falls back to the product name.
					return MessageBox.Show(owner, text, caption ?? Application.ProductName, buttons, icon, defaultButton);
				}
				catch (ObjectDisposedException)
				{
					return DialogResult.Cancel;
				}
			}
			else
				return DialogResult.Cancel;
		}
	}
}
