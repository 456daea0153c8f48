/*
 * Tests that run the factory-settings service against a simulated host and check what the user
 * sees and what ends up in the parameter model, the drive registers and the environment. Run
 * starts a WindowAnswers that clicks through each window in turn, so every answer list must match
 * the order the service opens its windows. Values, Registers and Environment turn the resulting
 * state into flat strings compared against expected text. The expected FRY values read as one bit
 * per ticked sector: All parameters 1, Drive configuration 2, Motor control 8, Communication 16.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Atv32FactorySettings;
using FrameHost;
using ParametersManager.Valorizations.Groups;
using ParametersManager.Valorizations.Model;
using Xunit;
using Resources = ATV32ExeFactorySettings.Properties.Resources;

namespace Tests
{
    public class FactorySettingsTests
    {
        /// <summary>
        /// RAM's leading entries when no sector is ticked. The read-back test prefixes this to its
        /// own parameters, so FRY stays 0 there.
        /// </summary>
        private const string ShippedRam = "CGTY=STD FRY=0 FCS=0 KEY=1234 CNFS=0 ";
        /// <summary>
        /// What a personalization group holds after a reset; compared against groups 14 and 0.
        /// </summary>
        private const string ResetPersonalization = "ParamAddress=0 Multiplier=1 Divider=1 Offset=0 CustomizedPrmLabel= CustomizedPrmUint= UnitCfg=0";

        /// <summary>
        /// Runs the service as the frame does, its windows answered in turn; seen gets the windows it opened.
        /// </summary>
        private static bool Run(Host host, out List<string> seen, params string[] answers)
        {
            // Disposing stops the answering timer once Run returns, so a later test's windows are
            // not answered by this one's leftover queue.
            using (WindowAnswers windows = new WindowAnswers(answers))
            {
                // The answers come from a Windows Forms timer on this thread, so they arrive while
                // Run is waiting on a window it opened.
                bool result = new ExecuteAtv32FactorySettingsService(host.Device).Run();
                // Seen is copied out before the using block disposes the answerer.
                seen = windows.Seen;
                return result;
            }
        }

        /// <summary>
        /// "id=Value ..." of a configuration or group of the DeviceParameters model.
        /// </summary>
        private static string Values(Host host, string configurationOrGroup)
        {
            IModel model = host.Parameters.GetModel("DeviceParameters");
            // GetGroup gives null for a name that is not a group, and the name is then looked up
            // as a configuration.
            IGroup parameters = model.GetGroup(configurationOrGroup) ?? (IGroup)model.GetConfiguration(configurationOrGroup);
            return string.Join(" ", parameters.GetParameters().Select(
                p => p.GetAttribute("id").AsString() + "=" + p.GetAttribute("Value").AsString()));
        }

        private static string Registers(Host host)
        {
            // Entries follow the order in which Registers enumerates them, so expected strings
            // list them in that order.
            return string.Join(" ", host.Drive.Registers.Select(r => r.Key + "=" + r.Value.Value));
        }

        private static string Environment(Host host, string path)
        {
            return host.Environment.GetAttribute("MDL#Environment|CFG#" + path).AsString();
        }

        /// <summary>
        /// Offline: the sector choice ends up in the model's RAM and Drive values, not in any
        /// drive.
        /// </summary>
        [Fact]
        public void OfflineResetsTheChosenSectorsAndCopiesTheCommandsToTheDrive()
        {
            Host host = new Host(false, false, false, false, "STD", "-1");
            List<string> seen;

            // Answers: accept the safety screen, tick two sectors and confirm, then close the
            // result message.
            Assert.True(Run(host, out seen, "Continue", "Drive configuration+Motor control+OK", "OK"));

            Assert.Equal(new[] { "SafetyScreenId: Standard", Resources.FACTORY_SETTINGS_DIALOG_TITLE, Resources.ErrorNoError }, seen);
            // FRY=10 is Drive configuration 2 plus Motor control 8.
            Assert.Equal("CGTY=STD FRY=10 FCS=0 KEY=1234 CNFS=0 ACC=30 DEC=30 HSP=500 UNS=400 FRS=50 ADD=12 TBR=4 LNG=3 CON=70", Values(host, "RAM"));
            Assert.Equal("FRY=10 FCS=0 KEY=1234 CGTY=STD", Values(host, "Drive"));
            // The status bar areas are left holding a single space after the run.
            Assert.Equal(" ", Environment(host, "DTMStatusBar|PRM#WarningMessage_Area|ATB#label.Text"));
            Assert.Equal(" ", Environment(host, "DTMStatusBar|PRM#CurrentOperation_Area|ATB#label.Text"));
            Assert.Equal("False", Environment(host, "States|CFG#AdditionnalStates|CFG#FCSStates|PRM#suspendDuringFCS|ATB#value"));
        }

        [Fact]
        public void OnlineResetsTheDriveSectorsAndReadsTheDriveValuesBack()
        {
            Host host = new Host(true, false, false, false, "STD", "-1");
            // Register 9201 is changed on the drive before the run, so that ADD=7 in RAM can only
            // have come from reading the drive back.
            host.Drive.Registers[9201].Value = 7;
            List<string> seen;

            Assert.True(Run(host, out seen, "Continue", "Drive configuration+OK", "OK"));

            // Only the Drive configuration registers 9001 to 9003 are reset, while 9101 and 9102
            // keep 380 and 60, and RAM then shows UNS=380 and FRS=60 read from them instead of the
            // offline 400 and 50.
            Assert.Equal("8001=2 9001=30 9002=30 9003=500 9101=380 9102=60 9201=7 9202=4 9301=3 9302=70", Registers(host));
            Assert.Equal("CGTY=STD FRY=2 FCS=0 KEY=1234 CNFS=0 ACC=30 DEC=30 HSP=500 UNS=380 FRS=60 ADD=7 TBR=4 LNG=3 CON=70", Values(host, "RAM"));
            Assert.Equal(Resources.ErrorNoError, seen.Last());
        }

        [Fact]
        public void OnlineThroughAFieldbusCardSendsTheFieldbusRequest()
        {
            Host host = new Host(true, true, false, false, "STD", "-1");
            List<string> seen;

            Assert.True(Run(host, out seen, "Continue", "Communication+OK", "OK"));

            // FRY=16 is Communication alone; 9201 and 9202 change, and 9001 to 9003 keep 50, 45
            // and 600.
            Assert.Equal("8001=16 9001=50 9002=45 9003=600 9101=380 9102=60 9201=0 9202=2 9301=3 9302=70", Registers(host));
        }

        [Fact]
        public void ARunningDriveRefusesAndNothingIsResetOffline()
        {
            Host host = new Host(true, false, true, false, "STD", "-1");
            List<string> seen;

            Assert.False(Run(host, out seen, "Continue", "Drive configuration+OK", "Continue"));

            Assert.Equal("ErrorMessageDisplayPanel: Error1029", seen.Last());
            // FRY=2 reaches register 8001 and RAM, yet 9001 to 9003 keep 50, 45 and 600, and HMI
            // still shows FRY=0.
            Assert.Equal("8001=2 9001=50 9002=45 9003=600 9101=380 9102=60 9201=12 9202=4 9301=3 9302=70", Registers(host));
            Assert.Equal("CGTY=STD FRY=2 FCS=0 KEY=1234 CNFS=0 ACC=50 DEC=45 HSP=600 UNS=380 FRS=60 ADD=12 TBR=4 LNG=3 CON=70", Values(host, "RAM"));
            Assert.Equal("FRY=0 FCS=0 KEY=1234 CGTY=STD", Values(host, "HMI"));
        }

        [Fact]
        public void ACustomizedDriveWithAnAtvLogicProgramGoesBackToFactoryOnYes()
        {
            Host host = new Host(false, false, false, true, "CUS", "-1");
            List<string> seen;

            // The third window is the ATV Logic warning, and answering Yes lets the reset go
            // ahead.
            Assert.True(Run(host, out seen, "Continue", "All parameters+OK", "Yes", "OK"));

            Assert.Equal(Resources.WARN_ON_ATVLOGIC_PROGRAM_FOUND, seen[2]);
            Assert.Equal("CGTY=CUS FRY=1 FCS=64 KEY=0 CNFS=0 ACC=30 DEC=30 HSP=500 UNS=400 FRS=50 ADD=0 TBR=2 LNG=0 CON=50", Values(host, "RAM"));
            Assert.Equal("FRY=1 FCS=64 KEY=0 CGTY=CUS", Values(host, "Drive"));
            Assert.Equal(ResetPersonalization, Values(host, "PersonalizationParam14"));
            Assert.False(host.AtvLogic.ProgramPresent);
        }

        [Fact]
        public void ACustomizedDriveWhoseResetFailsGetsTheErrorMessage()
        {
            // FAC holds a parameter that RAM lacks, so the brick's reset to factory settings throws.
            XElement model = XElement.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DeviceParameters.xml"));
            model.Elements("Configuration").Single(c => (string)c.Attribute("id") == "FAC")
                .Add(new XElement("Parameter", new XAttribute("id", "OLD"), new XAttribute("Value", 1)));
            // The changed model is saved to a temporary file that Host loads in place of the
            // default model.
            string file = Path.GetTempFileName();
            model.Save(file);
            Host host = new Host(false, false, false, false, "CUS", "-1", file);
            List<string> seen;

            Assert.False(Run(host, out seen, "Continue", "All parameters+OK", "OK"));

            // The run returns false, and the last window shown is the ErrorZallanex message.
            Assert.Equal(Resources.ErrorZallanex, seen.Last());
        }

        [Fact]
        public void AnOemDriveGetsItsFcsAndLosesItsPersonalization()
        {
            Host host = new Host(false, false, false, false, "OEM", "-1");
            List<string> seen;

            Assert.True(Run(host, out seen, "Continue", "Motor control+OK", "OK"));

            // An OEM drive comes back with CGTY=STD and FCS=71, and FRY=8 is Motor control alone.
            Assert.Equal("FRY=8 FCS=71 KEY=1234 CGTY=STD", Values(host, "Drive"));
            Assert.Equal(ResetPersonalization, Values(host, "PersonalizationParam0"));
        }

        /// <summary>
        /// A Cancel at either window returns true; a No to the ATV Logic warning returns false.
        /// Mpts "2" shows the Bundle safety screen; "-1" and "0" show the Standard one.
        /// </summary>
        [Theory]
        [InlineData("-1", "STD", true, "SafetyScreenId: Standard", "Cancel")]
        [InlineData("2", "STD", true, "SafetyScreenId: Bundle", "Cancel")]
        [InlineData("0", "STD", true, "SafetyScreenId: Standard", "Continue", "Cancel")]
        [InlineData("-1", "CUS", false, "SafetyScreenId: Standard", "Continue", "All parameters+OK", "No")]
        public void ACancelOrANoWritesNothing(string mpts, string cgty, bool expected, string safetyScreen, params string[] answers)
        {
            Host host = new Host(false, false, false, true, cgty, mpts);
            // Snapshot of every place a reset could write, compared again after the run.
            string before = Values(host, "RAM") + Values(host, "HMI") + Values(host, "Drive") + Values(host, "PersonalizationParam0");
            List<string> seen;

            Assert.Equal(expected, Run(host, out seen, answers));

            // Each answer went to exactly one window, so no further window opened after the Cancel
            // or No.
            Assert.Equal(answers.Length, seen.Count);
            Assert.Equal(safetyScreen, seen[0]);
            Assert.Equal(before, Values(host, "RAM") + Values(host, "HMI") + Values(host, "Drive") + Values(host, "PersonalizationParam0"));
            Assert.True(host.AtvLogic.ProgramPresent);
        }

        [Fact]
        public void TheReadBackGoesInPacketsOf24AndSparesAParameterBeingEdited()
        {
            XElement model = XElement.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DeviceParameters.xml"));
            // Thirty entries are more than one packet of 24, so the read-back needs a full packet
            // and a partial one; the assertion checks only the values.
            for (int i = 0; i < 30; i++)
            {
                model.Element("Configuration").Add(new XElement("Parameter", new XAttribute("id", "P" + i), new XAttribute("Value", i),
                    new XAttribute("mbAddress", 5000 + i), new XAttribute("editing", i == 29 ? "true" : "false")));
            }
            model.Elements("Group").Single(g => (string)g.Attribute("id") == "ParameterValuesToUpdateFromDrive")
                .SetAttributeValue("parameters", string.Join(" ", Enumerable.Range(0, 30).Select(i => "P" + i)));
            string file = Path.GetTempFileName();
            model.Save(file);
            Host host = new Host(true, false, false, false, "STD", "-1", file);
            for (int i = 0; i < 30; i++)
            {
                // Each drive register holds 100 more than its parameter's model value, so a
                // read-back value is easy to tell apart from the original.
                host.Drive.Registers[(ushort)(5000 + i)].Value = (ushort)(100 + i);
            }
            List<string> seen;

            Assert.True(Run(host, out seen, "Continue", "OK", "OK"));

            // The fixed parameters are cut out of RAM, which leaves P0 to P28 at 100 to 128 and
            // the edited P29 still at 29.
            Assert.Equal(ShippedRam + string.Join(" ", Enumerable.Range(0, 30).Select(i => "P" + i + "=" + (i == 29 ? 29 : 100 + i))),
                Values(host, "RAM").Replace("ACC=50 DEC=45 HSP=600 UNS=380 FRS=60 ADD=12 TBR=4 LNG=3 CON=70 ", ""));
        }

        [Fact]
        public void KeyIsClearedOnlyWhenAllParametersIsTheOnlySector()
        {
            Host host = new Host(false, false, false, false, "CUS", "-1");
            List<string> seen;

            Assert.True(Run(host, out seen, "Continue", "All parameters+Communication+OK", "OK"));

            // FRY=17 is All parameters 1 plus Communication 16, and KEY keeps 1234, whereas All
            // parameters alone clears it to 0.
            Assert.Equal("FRY=17 FCS=64 KEY=1234 CGTY=CUS", Values(host, "Drive"));
        }
    }
}
