/*
 * Treats a form's direct UserControl children as pages, with one page shown at a time.
 */
using System.Linq;
using System.Windows.Forms;

namespace Mivoto.Extensions
{
    static class UserControlExtensions
    {
        public static UserControl GetActivePage(this Form form)
        {
            // SingleOrDefault returns null when no page is visible and throws when more than one
            // is visible.
            return form.Controls.OfType<UserControl>().Where(page => page.Visible).SingleOrDefault();
        }

        /// <summary>
        /// 指定したフォームのうち、指定したコントロールインスタンスのみビジブルにする。
        /// 同時にそこにある Button のうち、DialogResult == OK のものを content に AcceptButton として指定する。
        /// </summary>
        /// <param name="form"></param>
        /// <param name="yourOne"></param>
        public static void SetActivePage(this Form form, UserControl yourOne)
        {
            form.SuspendLayout();
            try
            {
                foreach (var page in form.Controls.OfType<UserControl>())
                {
                    var visible = page == yourOne;
                    // Only the chosen page sets AcceptButton: its first OK button at any depth, or
                    // null if it has none.
                    if (visible)
                        form.AcceptButton = page.Controls
                            .AllDescendants()
                            .OfType<Button>()
                            .FirstOrDefault(button => button.DialogResult == DialogResult.OK);
                    page.Visible = visible;
                    // Focus is called on every page, including the hidden ones.
                    page.Focus();
                }
            }
            finally
            {
                // ResumeLayout sits in finally so layout does not stay suspended if a step throws.
                form.ResumeLayout();
            }
        }
    }
}
