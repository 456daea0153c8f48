using ArchitectureLayer.Architecture;
using DD.ProtMgr.Architecture;
using DD.SysDev.Architecture;

namespace Atv32FactorySettings
{
    /// <summary>
    /// Factory settings of the connected drive.
    /// </summary>
    internal class FactorySettingsOnline
    {
        /// <summary>
        /// The drive's factory settings request to send.
        /// </summary>
        internal enum FactorySettingsOnlineMode
        {
            eMBSParam2,
            eFieldbusCardParam
        }

        private readonly IProtocolsManagerPort protocolsManager;

        public FactorySettingsOnline(Kernel kernel, IDeviceBrick device)
        {
            this.protocolsManager = device.ProtocolsManager;
        }

        /// <summary>
        /// True when a drive is connected.
        /// </summary>
        public bool IsOnline()
        {
            return this.protocolsManager.Connected;
        }

        /// <summary>
        /// The Modbus request when the link goes straight to the drive, the local one through a fieldbus card.
        /// </summary>
        public CommunicationUtilities.FactorySettingsMode GetFactorySettingsMode()
        {
            if (this.protocolsManager.ThroughFieldbusCard)
            {
                return CommunicationUtilities.FactorySettingsMode.LocalFactorySettings;
            }
            return CommunicationUtilities.FactorySettingsMode.MBSFactorySettings;
        }

        /// <summary>
        /// Sends the factory settings request of the mode to the drive.
        /// </summary>
        /// <returns>The drive's answer, { bool ok }; null when the protocol cannot be locked.</returns>
        public object[] ExecuteFactorySettingsService(FactorySettingsOnlineMode mode)
        {
            if (!this.protocolsManager.LockProtocol())
            {
                return null;
            }

            try
            {
                string service = (mode == FactorySettingsOnlineMode.eMBSParam2) ? "MBSFactorySettings" : "FieldbusCardFactorySettings";
                return this.protocolsManager.ExecuteCommunicationService(service, new object[0]);
            }
            finally
            {
                this.protocolsManager.ReleaseProtocolLock();
            }
        }
    }
}
