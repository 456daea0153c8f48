// Stand-in for the device frame that loads the plug-in: builds the kernel, the device with its parameter
// managers, functions manager, protocols manager and drive, and the ATV Logic function, as the example and
// the tests use them.
using System;
using System.IO;
using ArchitectureLayer.Architecture;
using ATV32ParametersManager;
using AtvLogic;
using DD.ProtMgr.Architecture;
using DD.SysDev.Architecture;
using DD.SysDev.Device;
using FunctionsManager.Architecture;
using ParametersManager.Architecture;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Configurations;
using ParametersManager.Valorizations.Model;
using ParametersManager.Valorizations.Parameters;

namespace FrameHost
{
    public class Host
    {
        public readonly Kernel Kernel = new Kernel();
        public readonly DeviceBrick Device;
        public readonly ATV32ParametersManagerBrick Parameters;
        public readonly ParametersManagerBrick Environment;
        public readonly Drive Drive;
        public readonly AtvLogicFunction AtvLogic;

        /// <param name="online">A drive is connected.</param>
        /// <param name="fieldbus">The link goes through a fieldbus card.</param>
        /// <param name="running">The drive is running.</param>
        /// <param name="logic">An ATV Logic program is on the device.</param>
        /// <param name="cgty">The RAM value of CGTY: STD, CUS or OEM.</param>
        /// <param name="mpts">The MPTS value of the Environment.</param>
        /// <param name="modelFile">The DeviceParameters model; null for the shipped one.</param>
        public Host(bool online, bool fieldbus, bool running, bool logic, string cgty, string mpts, string modelFile = null)
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            this.Parameters = new ATV32ParametersManagerBrick(modelFile ?? Path.Combine(folder, "DeviceParameters.xml"));
            this.Environment = new ParametersManagerBrick(Path.Combine(folder, "Environment.xml"));
            this.Parameters.GetAttribute("MDL#DeviceParameters|CFG#RAM|PRM#CGTY|ATB#Value").ChangeFrom(this, cgty);
            this.Environment.GetAttribute("MDL#Environment|CFG#MotorReferenceMapping|PRM#MPTS|ATB#value").ChangeFrom(this, mpts);

            if (online)
            {
                this.Drive = MakeDrive(this.Parameters.GetModel("DeviceParameters"));
                this.Drive.Running = running;
            }

            FunctionsManagerBrick functions = new FunctionsManagerBrick();
            this.Device = new DeviceBrick();
            this.Device.Kernel = this.Kernel;
            this.Device.extraDataParametersManager = this.Environment;
            this.Device.FunctionManager = functions;
            this.Device.ProtocolsManager = new ProtocolsManager(this.Drive, fieldbus);
            this.Kernel.ElementsProvider.Elements["ATV32#FunctionModule#FunctionModule.DD.UserFunctions"] = functions;
            this.Kernel.ElementsProvider.Elements["ATV32#DEV#Drive#DeviceModule.CD.ParameterModel"] = this.Parameters;
            this.AtvLogic = new AtvLogicFunction(this.Kernel, logic);
        }

        /// <summary>
        /// The drive's registers: FRY, and each parameter read back from the drive with its RAM value,
        /// FAC value and sector.
        /// </summary>
        private static Drive MakeDrive(IModel model)
        {
            IConfiguration ram = model.GetConfiguration("RAM");
            IConfiguration fac = model.GetConfiguration("FAC");
            Drive drive = new Drive(((UInt16Attribute)ram.GetParameter("FRY").GetAttribute("mbAddress")).Value);
            string[] sectors = { "DriveConf", "MotorControl", "Communication", "DisplayConf" };
            int[] sectorBits = { 0x02, 0x08, 0x10, 0x80 };

            foreach (IParameter parameter in model.GetGroup("ParameterValuesToUpdateFromDrive").GetParameters())
            {
                Drive.Register register = new Drive.Register();
                register.Value = ((UInt16Attribute)parameter.GetAttribute("Value")).Value;
                IParameter factory = fac.GetParameter(parameter.GetAttribute("id").AsString());
                register.FactoryValue = (factory == null) ? register.Value : ((UInt16Attribute)factory.GetAttribute("Value")).Value;
                for (int i = 0; i < sectors.Length; i++)
                {
                    if (model.GetGroup(sectors[i]).GetParameters().Contains(parameter))
                    {
                        register.Sector = sectorBits[i];
                    }
                }
                drive.Registers[((UInt16Attribute)parameter.GetAttribute("mbAddress")).Value] = register;
            }
            return drive;
        }
    }
}
