// Stand-in for the frame's protocols manager: the link to the drive, straight to its Modbus port or
// through a fieldbus card, with its lock and its communication services.
using DD.SysDev.Device;

namespace DD.ProtMgr.Architecture
{
    public enum ModbusMainCommands
    {
        eNonConsecutiveRead
    }

    public static class CommunicationUtilities
    {
        public enum FactorySettingsMode
        {
            MBSFactorySettings,
            LocalFactorySettings
        }
    }

    public interface IProtocolsManagerPort
    {
        bool Connected { get; }
        bool ThroughFieldbusCard { get; }
        bool LockProtocol();
        void ReleaseProtocolLock();
        object[] ExecuteCommunicationService(string service, object[] args);
    }

    public class ProtocolsManager : IProtocolsManagerPort
    {
        private readonly Drive drive;
        private bool locked;

        /// <param name="drive">The connected drive; null when offline.</param>
        public ProtocolsManager(Drive drive, bool throughFieldbusCard)
        {
            this.drive = drive;
            this.ThroughFieldbusCard = throughFieldbusCard;
        }

        public bool Connected
        {
            get { return this.drive != null; }
        }

        public bool ThroughFieldbusCard { get; private set; }

        /// <summary>
        /// false when no drive is connected or the lock is already held.
        /// </summary>
        public bool LockProtocol()
        {
            if (this.drive == null || this.locked)
            {
                return false;
            }
            this.locked = true;
            return true;
        }

        public void ReleaseProtocolLock()
        {
            this.locked = false;
        }

        /// <summary>
        /// Runs a service on the drive; null when not connected, or when the request cannot go over this link.
        /// </summary>
        public object[] ExecuteCommunicationService(string service, object[] args)
        {
            if (this.drive == null)
            {
                return null;
            }

            switch (service)
            {
                case "NonConsecutiveRead":
                    return this.drive.ReadNonConsecutive((ushort[])args[3]);
                case "WriteSynchronizedParameter":
                    return new object[] { this.drive.Write((ushort)args[0], (ushort)args[1]) };
                case "MBSFactorySettings" when !this.ThroughFieldbusCard:
                case "FieldbusCardFactorySettings" when this.ThroughFieldbusCard:
                    return this.drive.FactorySettings();
                default:
                    return null;
            }
        }
    }
}
