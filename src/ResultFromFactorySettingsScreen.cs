/*
 * Shows a fixed-size modal window with the message and a system icon, Error for MESSAGE_ERROR and
 * Information for anything else, plus a single OK button. ShowModal creates the window, blocks
 * until the user closes it and then disposes it.
 */
using System.Drawing;
using System.Windows.Forms;
using ArchitectureLayer.Architecture;

namespace Atv32FactorySettings
{
    /// <summary>
    /// Screen that shows the outcome of a factory settings run.
    /// </summary>
    internal class ResultFromFactorySettingsScreen : Form
    {
        private ResultFromFactorySettingsScreen(string message, DialogMessageType type)
        {
            this.Text = ATV32ExeFactorySettings.Properties.Resources.FACTORY_SETTINGS_DIALOG_TITLE;
            this.ClientSize = new Size(420, 130);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;

            PictureBox image = new PictureBox();
            // ToBitmap copies the shared system icon into an image the PictureBox can show.
            image.Image = (type == DialogMessageType.MESSAGE_ERROR ? SystemIcons.Error : SystemIcons.Information).ToBitmap();
            image.SetBounds(15, 20, 32, 32);

            Label messageLabel = new Label();
            messageLabel.Text = message;
            // The label has a fixed 345 by 60 area, so the message has to fit that space.
            messageLabel.SetBounds(60, 20, 345, 60);

            Button okButton = new Button();
            okButton.Text = "OK";
            okButton.DialogResult = DialogResult.OK;
            okButton.SetBounds(325, 90, 80, 28);

            this.Controls.Add(image);
            this.Controls.Add(messageLabel);
            this.Controls.Add(okButton);
            // Enter presses OK. No CancelButton is set, so the user closes the window with OK or
            // the title bar.
            this.AcceptButton = okButton;
        }

        /// <summary>
        /// Shows the message with an information image, or an error image for MESSAGE_ERROR.
        /// </summary>
        public static void ShowModal(Kernel kernel, string message, DialogMessageType type)
        {
            using (ResultFromFactorySettingsScreen screen = new ResultFromFactorySettingsScreen(message, type))
            {
                // The dialog result is not used: every way of closing ends the same.
                screen.ShowDialog();
            }
        }
    }
}
