/*
 * Shows a fixed dialog with one check box for each sector, checked at first from the option's flag
 * bits, and on OK writes the checked boxes back into the option. ShowModal builds the panel, shows
 * it modally, and reads the boxes after ShowDialog returns but before the using block disposes the
 * form. Check box i stands for bit 1 << i, so the label order must follow the bit order of
 * eConcernedParameters (0x01 up to 0x10).
 */
using System.Drawing;
using System.Windows.Forms;
using ArchitectureLayer.Architecture;

namespace Atv32FactorySettings
{
    /// <summary>
    /// Main panel of the factory settings: the user chooses the sectors to reset.
    /// </summary>
    internal class ATV32FactorySettingsMainPanel : Form
    {
        /// <summary>
        /// How the panel was closed.
        /// </summary>
        internal enum ModalResult
        {
            mrOk,
            mrCancel
        }

        /// <summary>
        /// Labels of the sector check boxes, in the order of the bits of eConcernedParameters.
        /// </summary>
        private static readonly string[] sectorLabels =
            { "All parameters", "Drive configuration", "Motor control", "Communication", "Display configuration" };

        /// <summary>
        /// Sized from sectorLabels, so adding a label also adds a box and the next bit.
        /// </summary>
        private readonly CheckBox[] sectorCheckBoxes = new CheckBox[sectorLabels.Length];

        private ATV32FactorySettingsMainPanel(Atv32FactorySettingOption option)
        {
            this.Text = ATV32ExeFactorySettings.Properties.Resources.FACTORY_SETTINGS_DIALOG_TITLE;
            this.ClientSize = new Size(300, 230);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;

            for (int i = 0; i < sectorLabels.Length; i++)
            {
                this.sectorCheckBoxes[i] = new CheckBox();
                this.sectorCheckBoxes[i].Text = sectorLabels[i];
                // Example: CpConcernedParameters = cpDriveConf | cpMotorControl = 0x06 sets bits 1
                // and 2, so "Drive configuration" and "Motor control" start checked.
                this.sectorCheckBoxes[i].Checked = ((int)option.CpConcernedParameters & (1 << i)) != 0;
                // Each box sits 30 pixels below the one before it (y = 15, 45, 75, 105, 135),
                // which leaves room for the buttons at y = 190.
                this.sectorCheckBoxes[i].SetBounds(20, 15 + 30 * i, 260, 24);
                this.Controls.Add(this.sectorCheckBoxes[i]);
            }

            Button okButton = new Button();
            okButton.Text = "OK";
            // A button with a DialogResult closes the modal form with that result. AcceptButton
            // and CancelButton below bind Enter and Escape to these two buttons.
            okButton.DialogResult = DialogResult.OK;
            okButton.SetBounds(110, 190, 80, 28);
            Button cancelButton = new Button();
            cancelButton.Text = "Cancel";
            cancelButton.DialogResult = DialogResult.Cancel;
            cancelButton.SetBounds(200, 190, 80, 28);
            this.Controls.Add(okButton);
            this.Controls.Add(cancelButton);
            this.AcceptButton = okButton;
            this.CancelButton = cancelButton;
        }

        /// <summary>
        /// Shows the panel. OK writes the checked sectors into the option; Cancel leaves it as it was.
        /// </summary>
        public static ModalResult ShowModal(Kernel kernel, Atv32FactorySettingOption option)
        {
            using (ATV32FactorySettingsMainPanel panel = new ATV32FactorySettingsMainPanel(option))
            {
                // Closing the window from its title bar also gives a result other than OK, so it
                // counts as a cancel.
                if (panel.ShowDialog() != DialogResult.OK)
                {
                    return ModalResult.mrCancel;
                }

                // The mask is rebuilt from zero, so an unchecked box clears its bit. If every box
                // is unchecked, the stored value is 0, which no enum member names.
                int sectors = 0;
                for (int i = 0; i < sectorLabels.Length; i++)
                {
                    if (panel.sectorCheckBoxes[i].Checked)
                    {
                        sectors |= 1 << i;
                    }
                }
                option.CpConcernedParameters = (Atv32FactorySettingOption.eConcernedParameters)sectors;
                return ModalResult.mrOk;
            }
        }
    }
}
