using System;
using System.IO;
using System.Xml.Linq;
using DD.SysDev.Architecture;
using ParametersManager.Architecture;
using ParametersManager.Valorizations.Configurations;
using ParametersManager.Valorizations.Model;
using ParametersManager.Valorizations.Parameters;

namespace Atv32FactorySettings
{
    /// <summary>
    /// Copies of parameter values between the configurations of the DeviceParameters model,
    /// as XMLFactorySettings.xml lists them.
    /// </summary>
    internal static class XMLFactorySettings
    {
        /// <summary>
        /// The copies, one line each in XMLFactorySettings.xml.
        /// </summary>
        internal enum FactorySettingsCopyMode
        {
            eFSSCopyFACtoMEM,
            eFSSCopyDriveConfFACtoMEM,
            eFSSCopyMotorControlFACtoMEM,
            eFSSCopyCommunicationFACtoMEM,
            eFSSCopyDisplayConfFACtoMEM,
            eFCSCopyFromFTPToHMI,
            eFCSCopyFromHMIToDrive,
            eFCSCustomCopyFromFTPToHMI,
            eFCSCustomCopyFromHMIToDrive
        }

        /// <summary>
        /// Copies the Value of each parameter of the mode's group from its source configuration to its target one.
        /// </summary>
        public static void ApplyFactorySettings(IDeviceBrick device, FactorySettingsCopyMode mode)
        {
            XElement copy = null;
            foreach (XElement line in XElement.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "XMLFactorySettings.xml")).Elements())
            {
                if ((string)line.Attribute("mode") == mode.ToString())
                {
                    copy = line;
                }
            }

            IModel model = device.Kernel.ElementsProvider.GetElement<ParametersManagerBrick>(
                "ATV32#DEV#Drive#DeviceModule.CD.ParameterModel").GetModel("DeviceParameters");
            IConfiguration source = model.GetConfiguration((string)copy.Attribute("source"));
            IConfiguration target = model.GetConfiguration((string)copy.Attribute("target"));

            foreach (IParameter parameter in model.GetGroup((string)copy.Attribute("group")).GetParameters())
            {
                string id = parameter.GetAttribute("id").AsString();
                target.GetParameter(id).GetAttribute("Value").ChangeFrom(device, source.GetParameter(id).GetAttribute("Value").AsString());
            }
        }
    }
}
