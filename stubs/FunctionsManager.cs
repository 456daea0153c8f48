// Stand-in for the device frame's functions manager and GUI library: its dialog boxes (real windows),
// the "please wait" window and the safety messages.
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DD.FM;
using DD.SysDev.Architecture;
using ParametersManager.Valorizations.Model;

namespace DD.FM
{
    public enum MsgIco
    {
        MSG_WARN
    }

    public enum MsgStyle
    {
        BT_YESNO
    }

    public enum MsgBt
    {
        MSG_YES,
        MSG_NO
    }

    public class MsgConf
    {
        public string title;
        public MsgIco iconType;
        public MsgStyle buttonsList;
    }
}

namespace FunctionsManager.Architecture
{
    public class FunctionsManagerBrick
    {
        /// <summary>
        /// A borderless modal window naming id and args, with Continue and Cancel.
        /// </summary>
        /// <returns>{ "1" } for Continue, { "0" } otherwise</returns>
        public object[] DisplayComplexDialogBoxNoBorder(string id, object[] args)
        {
            int clicked = ShowDialog(id, string.Join(" ", args), FormBorderStyle.None, null, "Continue", "Cancel");
            return new object[] { clicked == 0 ? "1" : "0" };
        }

        /// <summary>
        /// A message box with the title, a warning icon and Yes and No.
        /// </summary>
        public MsgBt DisplayMessageDialogBox(MsgConf conf, List<string> msgs)
        {
            int clicked = ShowDialog(conf.title, string.Join("\n", msgs), FormBorderStyle.FixedDialog, SystemIcons.Warning, "Yes", "No");
            return clicked == 0 ? MsgBt.MSG_YES : MsgBt.MSG_NO;
        }

        /// <summary>
        /// Shows a modal window with the text and the buttons.
        /// </summary>
        /// <returns>The index of the button clicked; -1 when the window was closed otherwise.</returns>
        internal static int ShowDialog(string title, string text, FormBorderStyle border, Icon icon, params string[] buttons)
        {
            using (Form form = new Form())
            {
                form.Text = title;
                form.FormBorderStyle = border;
                form.StartPosition = FormStartPosition.CenterScreen;
                form.ClientSize = new Size(420, 130);
                Label label = new Label();
                label.Text = (border == FormBorderStyle.None) ? title + ": " + text : text;
                label.SetBounds(icon == null ? 15 : 60, 20, 345, 60);
                form.Controls.Add(label);
                if (icon != null)
                {
                    PictureBox image = new PictureBox();
                    image.Image = icon.ToBitmap();
                    image.SetBounds(15, 20, 32, 32);
                    form.Controls.Add(image);
                }

                int clicked = -1;
                for (int i = 0; i < buttons.Length; i++)
                {
                    int index = i;
                    Button button = new Button();
                    button.Text = buttons[i];
                    button.SetBounds(235 + 90 * i, 90, 80, 28);
                    button.Click += (sender, e) => { clicked = index; form.Close(); };
                    form.Controls.Add(button);
                }
                form.ShowDialog();
                return clicked;
            }
        }
    }
}

namespace ATV32FunctionsTools
{
    public class PleaseDialogBoxManager
    {
        private Form waitForm;

        public PleaseDialogBoxManager(DeviceBrick device)
        {
        }

        /// <summary>
        /// Shows the "please wait" window; it stays until CloseWaitDialogBox.
        /// </summary>
        public void LaunchWaitDialogBox()
        {
            this.waitForm = new Form();
            this.waitForm.Text = "Please wait";
            this.waitForm.StartPosition = FormStartPosition.CenterScreen;
            this.waitForm.ClientSize = new Size(300, 60);
            Label label = new Label();
            label.Text = "Please wait...";
            label.SetBounds(15, 20, 270, 24);
            this.waitForm.Controls.Add(label);
            this.waitForm.Show();
            Application.DoEvents();
        }

        public void CloseWaitDialogBox()
        {
            this.waitForm.Close();
        }
    }
}

namespace GUIDeviceLibrary.SafetyPopup
{
    public class SafetyMessages
    {
        /// <summary>
        /// Fills the safety texts from the model; the factory settings' safety screen brings its own texts, so nothing is read.
        /// </summary>
        public void FillSafetyDictionaries(IModel model)
        {
        }
    }
}
