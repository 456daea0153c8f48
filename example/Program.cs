// The frame's part: builds the stand-in host, runs the factory settings function service with the device
// as owner, and prints the result and the values the run leaves.
using System;
using System.Collections.Generic;
using System.Linq;
using Atv32FactorySettings;
using FrameHost;
using ParametersManager.Valorizations.Groups;
using ParametersManager.Valorizations.Model;
using ParametersManager.Valorizations.Parameters;

namespace Example
{
    internal static class Program
    {
        /// <summary>
        /// Windows Forms windows, such as the panels in src, expect to run on a single-threaded
        /// apartment thread.
        /// </summary>
        [STAThread]
        private static int Main(string[] args)
        {
            List<string> arguments = new List<string>(args);
            // Switches count only when present. The two options take the argument that follows
            // them, for example "--cgty CUS" gives "CUS"; without them the defaults are "STD" and
            // "-1".
            Host host = new Host(arguments.Contains("--online"), arguments.Contains("--fieldbus"), arguments.Contains("--running"),
                arguments.Contains("--logic"), Option(arguments, "--cgty", "STD"), Option(arguments, "--mpts", "-1"));

            // The device is the service's owner, so the service reaches the kernel, the protocols
            // manager and the parameters through it.
            bool result = new ExecuteAtv32FactorySettingsService(host.Device).Run();

            Console.WriteLine("Run: " + result);
            IModel model = host.Parameters.GetModel("DeviceParameters");
            foreach (string configuration in new[] { "RAM", "HMI", "Drive" })
            {
                // The cast works because the configuration object that is returned also implements
                // IGroup, so Print can list its parameters.
                Print(configuration, (IGroup)model.GetConfiguration(configuration));
            }
            Print("PersonalizationParam0", model.GetGroup("PersonalizationParam0"));
            // Drive is only built when "--online" is given.
            if (host.Drive != null)
            {
                // Registers is a SortedDictionary, so the registers print in ascending address
                // order.
                Console.WriteLine("Drive registers: " + string.Join(" ", host.Drive.Registers.Select(r => r.Key + "=" + r.Value.Value)));
            }
            Console.WriteLine("ATV Logic program: " + host.AtvLogic.ProgramPresent);
            // A failed run gives exit code 1, so scripts can check the outcome.
            return result ? 0 : 1;
        }

        private static string Option(List<string> arguments, string name, string defaultValue)
        {
            int index = arguments.IndexOf(name);
            // Only the first occurrence of the name counts. For example, "--mpts 3" yields "3".
            return (index >= 0) ? arguments[index + 1] : defaultValue;
        }

        private static void Print(string name, IGroup parameters)
        {
            Console.WriteLine(name + ": " + string.Join(" ", parameters.GetParameters().Select(
                p => p.GetAttribute("id").AsString() + "=" + p.GetAttribute("Value").AsString())));
        }
    }
}
