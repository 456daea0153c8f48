// Stand-in for the ATV32 drive at the other end of the link: its registers, their factory values and
// sectors, and its factory settings, which it refuses while running.
using System.Collections.Generic;

namespace DD.SysDev.Device
{
    public class Drive
    {
        /// <summary>
        /// Most addresses that one non-consecutive read may ask for.
        /// </summary>
        private const int NON_CONSECUTIVE_READ_MAX = 24;

        public class Register
        {
            public ushort Value;
            public ushort FactoryValue;

            /// <summary>
            /// The bit of the register's sector in FRY (0x02, 0x08, 0x10 or 0x80); 0 for no sector.
            /// </summary>
            public int Sector;
        }

        public readonly SortedDictionary<ushort, Register> Registers = new SortedDictionary<ushort, Register>();
        public readonly ushort FryAddress;
        public bool Running;

        public Drive(ushort fryAddress)
        {
            this.FryAddress = fryAddress;
            this.Registers[fryAddress] = new Register();
        }

        /// <summary>
        /// { true, { { true, value } or { false, null } per address } }; { false } for too many addresses.
        /// </summary>
        public object[] ReadNonConsecutive(ushort[] addresses)
        {
            if (addresses.Length > NON_CONSECUTIVE_READ_MAX)
            {
                return new object[] { false };
            }

            object[] values = new object[addresses.Length];
            for (int i = 0; i < addresses.Length; i++)
            {
                Register register;
                values[i] = this.Registers.TryGetValue(addresses[i], out register)
                    ? new object[] { true, register.Value } : new object[] { false, null };
            }
            return new object[] { true, values };
        }

        public bool Write(ushort address, ushort value)
        {
            if (!this.Registers.ContainsKey(address))
            {
                return false;
            }
            this.Registers[address].Value = value;
            return true;
        }

        /// <summary>
        /// Resets every register of a sector whose bit is set in FRY (0x01: every sector); { false } while running.
        /// </summary>
        public object[] FactorySettings()
        {
            if (this.Running)
            {
                return new object[] { false };
            }

            int fry = this.Registers[this.FryAddress].Value;
            foreach (Register register in this.Registers.Values)
            {
                if (register.Sector != 0 && (fry & (register.Sector | 0x01)) != 0)
                {
                    register.Value = register.FactoryValue;
                }
            }
            return new object[] { true };
        }
    }
}
