// Stand-in for the device frame's kernel: elements registered by path, synchronous services by name,
// and the function service base class that the frame runs.
using System;
using System.Collections.Generic;

namespace ArchitectureLayer.Architecture
{
    public interface IArchitectureElement
    {
        Kernel Kernel { get; }
    }

    public class ElementsProvider
    {
        public readonly Dictionary<string, object> Elements = new Dictionary<string, object>();

        public T GetElement<T>(string path) where T : class
        {
            object element;
            this.Elements.TryGetValue(path, out element);
            return element as T;
        }
    }

    public class Kernel
    {
        public readonly ElementsProvider ElementsProvider = new ElementsProvider();
        public readonly ArchitectureLayer.Services.ServicesManager ServicesManager = new ArchitectureLayer.Services.ServicesManager();
    }
}

namespace ArchitectureLayer.Services
{
    using ArchitectureLayer.Architecture;

    public class ServicesManager
    {
        public readonly Dictionary<string, Func<object[], object>> Services = new Dictionary<string, Func<object[], object>>();

        public bool SynchronousServiceRegistered(string name)
        {
            return this.Services.ContainsKey(name);
        }

        public object ExecuteInternalService(string name, params object[] args)
        {
            return this.Services[name](args);
        }
    }

    public abstract class FunctionService
    {
        protected Kernel kernel;
        protected string functionModelId;

        protected FunctionService(string serviceId, string functionalModelId, IArchitectureElement owner)
        {
            this.kernel = owner.Kernel;
            this.functionModelId = functionalModelId;
        }

        public virtual bool BeforeRun(params object[] arguments)
        {
            return true;
        }

        protected abstract bool ExecuteFunction();

        /// <summary>
        /// The frame's entry: BeforeRun, then the function.
        /// </summary>
        public bool Run(params object[] args)
        {
            return this.BeforeRun(args) && this.ExecuteFunction();
        }
    }
}
