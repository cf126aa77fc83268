using System.Drawing;
using System.Windows.Forms;

namespace Mivoto.Pages
{
    /// <summary>
    /// LoginForm's page while a device request is sent or checked.
    /// </summary>
    public class LoadingPage : UserControl
    {
        public LoadingPage()
        {
            lMessage = new Label
            {
                Name = "lMessage",
                Text = "お待ちください...",
                TextAlign = ContentAlignment.MiddleCenter,
                Dock = DockStyle.Fill,
            };
            Controls.Add(lMessage);
            Name = "LoadingPage";
        }

        private readonly Label lMessage;
    }
}
