using DD.SysDev.Architecture;
using ParametersManager.Architecture;
using ParametersManager.Valorizations.Attributes;

namespace Atv32FactorySettings
{
    /// <summary>
    /// Writes the FRY mask, the sectors to reset, into the connected drive.
    /// </summary>
    internal class ATV32FRYMask
    {
        private const string FRY_ADDRESS_PATH = "MDL#DeviceParameters|CFG#RAM|PRM#FRY|ATB#mbAddress";

        private readonly DeviceBrick device;

        public ATV32FRYMask(DeviceBrick device)
        {
            this.device = device;
        }

        /// <summary>
        /// Writes value into the drive's FRY register.
        /// </summary>
        /// <returns>true when the drive accepted it</returns>
        public bool WriteFRYOnLine(ushort value)
        {
            UInt16Attribute address = this.device.Kernel.ElementsProvider.GetElement<ParametersManagerBrick>(
                "ATV32#DEV#Drive#DeviceModule.CD.ParameterModel").parameterManagerPort.GetElement(FRY_ADDRESS_PATH) as UInt16Attribute;

            if (!this.device.ProtocolsManager.LockProtocol())
            {
                return false;
            }

            try
            {
                object[] answer = this.device.ProtocolsManager.ExecuteCommunicationService("WriteSynchronizedParameter",
                    new object[] { address.Value, value });
                return (answer != null) && (bool)answer[0];
            }
            finally
            {
                this.device.ProtocolsManager.ReleaseProtocolLock();
            }
        }
    }
}
