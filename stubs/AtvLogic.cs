// Stand-in for the ATV Logic function of the frame: whether a program is on the device, and its removal,
// served as the kernel's synchronous services.
using ArchitectureLayer.Architecture;

namespace AtvLogic
{
    public class AtvLogicFunction
    {
        public bool ProgramPresent;

        public AtvLogicFunction(Kernel kernel, bool programPresent)
        {
            this.ProgramPresent = programPresent;
            kernel.ServicesManager.Services["AtvLogicCheckIfProgramExistsService"] = args => new object[] { this.ProgramPresent };
            kernel.ServicesManager.Services["AtvLogicRemoveAll"] = args =>
            {
                this.ProgramPresent = false;
                return new object[] { true };
            };
        }
    }
}
