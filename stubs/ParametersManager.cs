// Working replacement for the frame's parameters manager: models loaded from XML, their configurations,
// groups, parameters and typed attributes, reached by id or by path "MDL#m|CFG#c|CFG#c2|PRM#p|ATB#a".
// In the XML each attribute of a <Parameter> is a parameter attribute: true/false gives a BooleanAttribute,
// digits a UInt16Attribute, any other text a StringAttribute. A <Group> holds its own parameters and
// those that its "parameters" list names in its "configuration".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Configurations;
using ParametersManager.Valorizations.Groups;
using ParametersManager.Valorizations.Model;
using ParametersManager.Valorizations.Parameters;

namespace ParametersManager.Valorizations.Attributes
{
    public interface IAttribute
    {
        string AsString();
        bool AsBoolean();
        bool ChangeFrom(object owner, object value);
    }

    public abstract class Attribute<T> : IAttribute
    {
        public T Value;

        public string AsString()
        {
            return Convert.ToString(this.Value, CultureInfo.InvariantCulture);
        }

        public bool AsBoolean()
        {
            return Convert.ToBoolean(this.Value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Converts value to the attribute's type; false, and no change, when it cannot.
        /// </summary>
        public bool ChangeFrom(object owner, object value)
        {
            try
            {
                this.Value = (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception e) when (e is FormatException || e is OverflowException || e is InvalidCastException)
            {
                return false;
            }
        }
    }

    public class StringAttribute : Attribute<string>
    {
        public bool ChangeFromString(object owner, string value)
        {
            return this.ChangeFrom(owner, value);
        }
    }

    public class BooleanAttribute : Attribute<bool>
    {
    }

    public class UInt16Attribute : Attribute<ushort>
    {
    }
}

namespace ParametersManager.Valorizations.Parameters
{
    public interface IParameter
    {
        IAttribute GetAttribute(string id);
    }

    public class Parameter : IParameter
    {
        private readonly Dictionary<string, IAttribute> attributes = new Dictionary<string, IAttribute>();

        public Parameter(XElement element)
        {
            foreach (XAttribute attribute in element.Attributes())
            {
                string text = attribute.Value;
                if (text == "true" || text == "false")
                {
                    this.attributes[attribute.Name.LocalName] = new BooleanAttribute { Value = text == "true" };
                }
                else if (Regex.IsMatch(text, "^[0-9]+$"))
                {
                    this.attributes[attribute.Name.LocalName] = new UInt16Attribute { Value = ushort.Parse(text) };
                }
                else
                {
                    this.attributes[attribute.Name.LocalName] = new StringAttribute { Value = text };
                }
            }
        }

        public IAttribute GetAttribute(string id)
        {
            IAttribute attribute;
            this.attributes.TryGetValue(id, out attribute);
            return attribute;
        }
    }
}

namespace ParametersManager.Valorizations.Configurations
{
    public interface IConfiguration
    {
        IParameter GetParameter(string id);
    }
}

namespace ParametersManager.Valorizations.Groups
{
    public interface IGroup
    {
        IParameter GetParameter(string id);
        IList<IParameter> GetParameters();
    }
}

namespace ParametersManager.Valorizations.Model
{
    public interface IModel
    {
        IConfiguration GetConfiguration(string id);
        IGroup GetGroup(string id);
    }

    /// <summary>
    /// A model, a configuration or a group: parameters, and the configurations and groups below it.
    /// </summary>
    public class ParameterNode : IModel, IConfiguration, IGroup
    {
        public readonly List<IParameter> Parameters = new List<IParameter>();
        public readonly Dictionary<string, ParameterNode> Configurations = new Dictionary<string, ParameterNode>();
        public readonly Dictionary<string, ParameterNode> Groups = new Dictionary<string, ParameterNode>();

        public ParameterNode(XElement element, ParameterNode model)
        {
            model = model ?? this;
            foreach (XElement child in element.Elements())
            {
                string id = (string)child.Attribute("id");
                if (child.Name == "Parameter")
                {
                    this.Parameters.Add(new Parameter(child));
                }
                else if (child.Name == "Configuration")
                {
                    this.Configurations[id] = new ParameterNode(child, model);
                }
                else
                {
                    ParameterNode group = new ParameterNode(child, model);
                    foreach (string parameterId in ((string)child.Attribute("parameters") ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        group.Parameters.Add(model.Configurations[(string)child.Attribute("configuration")].GetParameter(parameterId));
                    }
                    this.Groups[id] = group;
                }
            }
        }

        public IParameter GetParameter(string id)
        {
            return this.Parameters.Find(parameter => parameter.GetAttribute("id").AsString() == id);
        }

        public IList<IParameter> GetParameters()
        {
            return this.Parameters;
        }

        public IConfiguration GetConfiguration(string id)
        {
            ParameterNode configuration;
            this.Configurations.TryGetValue(id, out configuration);
            return configuration;
        }

        public IGroup GetGroup(string id)
        {
            ParameterNode group;
            this.Groups.TryGetValue(id, out group);
            return group;
        }
    }
}

namespace ParametersManager.Architecture
{
    public class ParameterManagerPort
    {
        public readonly Dictionary<string, ParameterNode> Models = new Dictionary<string, ParameterNode>();

        public IModel GetModel(string id)
        {
            ParameterNode model;
            this.Models.TryGetValue(id, out model);
            return model;
        }

        /// <summary>
        /// The model, configuration, parameter or attribute at path; null when a step is missing.
        /// </summary>
        public object GetElement(string path)
        {
            object element = null;
            foreach (string step in path.Split('|'))
            {
                string id = step.Substring(4);
                switch (step.Substring(0, 3))
                {
                    case "MDL":
                        element = this.GetModel(id);
                        break;
                    case "CFG":
                        element = (element as ParameterNode)?.GetConfiguration(id);
                        break;
                    case "PRM":
                        element = (element as ParameterNode)?.GetParameter(id);
                        break;
                    default:
                        element = (element as IParameter)?.GetAttribute(id);
                        break;
                }
            }
            return element;
        }
    }

    public class ParametersManagerBrick
    {
        public readonly ParameterManagerPort parameterManagerPort = new ParameterManagerPort();

        /// <summary>
        /// Loads the model of an XML file.
        /// </summary>
        public ParametersManagerBrick(string modelFile)
        {
            XElement root = XElement.Load(modelFile);
            this.parameterManagerPort.Models[(string)root.Attribute("id")] = new ParameterNode(root, null);
        }

        public IModel GetModel(string id)
        {
            return this.parameterManagerPort.GetModel(id);
        }

        public IAttribute GetAttribute(string path)
        {
            return this.parameterManagerPort.GetElement(path) as IAttribute;
        }
    }
}

namespace ATV32ParametersManager
{
    using ParametersManager.Architecture;

    /// <summary>
    /// The DeviceParameters brick: consistency switch and reset of RAM to the FAC values.
    /// </summary>
    public class ATV32ParametersManagerBrick : ParametersManagerBrick
    {
        private bool consistencyDisabled;

        public ATV32ParametersManagerBrick(string modelFile) : base(modelFile)
        {
        }

        /// <summary>
        /// false when consistency is already disabled.
        /// </summary>
        public bool DisableConsistency()
        {
            if (this.consistencyDisabled)
            {
                return false;
            }
            this.consistencyDisabled = true;
            return true;
        }

        public void EnableConsistency()
        {
            this.consistencyDisabled = false;
        }

        /// <summary>
        /// Every RAM parameter that FAC holds takes its FAC value.
        /// </summary>
        public void ResetToFactorySettings()
        {
            foreach (ParameterNode model in this.parameterManagerPort.Models.Values)
            {
                foreach (IParameter factory in model.Configurations["FAC"].Parameters)
                {
                    model.Configurations["RAM"].GetParameter(factory.GetAttribute("id").AsString())
                        .GetAttribute("Value").ChangeFrom(this, factory.GetAttribute("Value").AsString());
                }
            }
        }
    }
}
