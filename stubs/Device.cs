// Stand-in for the device frame's device brick: the device that owns the function, with its kernel,
// protocols manager, Environment parameters and functions manager.
using ArchitectureLayer.Architecture;
using DD.ProtMgr.Architecture;
using FunctionsManager.Architecture;
using ParametersManager.Architecture;

namespace DD.SysDev.Architecture
{
    public interface IDeviceBrick : IArchitectureElement
    {
        IDeviceBrick ParentDevice { get; }
        IProtocolsManagerPort ProtocolsManager { get; }
        ParametersManagerBrick ExtraDataParametersManager { get; }
    }

    public class DeviceBrick : IDeviceBrick
    {
        public ParametersManagerBrick extraDataParametersManager;
        public FunctionsManagerBrick FunctionManager;

        public IDeviceBrick ParentDevice { get; set; }
        public IProtocolsManagerPort ProtocolsManager { get; set; }
        public Kernel Kernel { get; set; }

        public ParametersManagerBrick ExtraDataParametersManager
        {
            get { return this.extraDataParametersManager; }
        }
    }
}
