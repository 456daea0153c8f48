using System;

namespace Atv32FactorySettings
{
    /// <summary>
    /// The sectors of parameters that a factory settings run resets.
    /// </summary>
    internal class Atv32FactorySettingOption
    {
        /// <summary>
        /// One bit a sector.
        /// </summary>
        [Flags]
        internal enum eConcernedParameters
        {
            cpAllParameters = 0x01,
            cpDriveConf = 0x02,
            cpMotorControl = 0x04,
            cpCommunication = 0x08,
            cpDisplayConf = 0x10
        }

        /// <summary>
        /// The sectors chosen in the main panel.
        /// </summary>
        public eConcernedParameters CpConcernedParameters { get; set; }
    }

    /// <summary>
    /// Kind of message shown by the result screen.
    /// </summary>
    internal enum DialogMessageType
    {
        MESSAGE_NO_ERROR,
        MESSAGE_ERROR
    }
}
