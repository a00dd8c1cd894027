// Stand-in: a small in-memory replacement for the drive configuration tool's ParametersManager
// parameter-model framework, which can't be had. It holds only the members that the encoder,
// its base class and the example call.
using System;
using System.Collections.Generic;
using System.Text;
using ParametersManager.Architecture;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Configurations;
using ParametersManager.Valorizations.Files;
using ParametersManager.Valorizations.Groups;
using ParametersManager.Valorizations.Model;
using ParametersManager.Valorizations.Parameters;

namespace ParametersManager.Architecture
{
	public class Kernel
	{
		public ElementsProvider ElementsProvider { get; } = new ElementsProvider();
	}

	public class ElementsProvider
	{
		private readonly Dictionary<string, object> elements = new Dictionary<string, object>();

		public void Register(string path, object element)
		{
			this.elements[path] = element;
		}

		public T GetElement<T>(string path) where T : class
		{
			return this.elements.GetValueOrDefault(path) as T;
		}
	}
}

namespace ParametersManager
{
	public class ParametersManagerBrick
	{
		private readonly Dictionary<string, IModel> models = new Dictionary<string, IModel>();

		public void AddModel(string name, IModel model)
		{
			this.models[name] = model;
		}

		public IModel GetModel(string name)
		{
			return this.models.GetValueOrDefault(name);
		}
	}
}

namespace ParametersManager.Valorizations.Model
{
	public interface IModel
	{
		IConfiguration GetConfiguration(string name);
		IGroup GetGroup(string name);
	}

	public class Model : IModel
	{
		private readonly Dictionary<string, IConfiguration> configurations = new Dictionary<string, IConfiguration>();
		private readonly Dictionary<string, IGroup> groups = new Dictionary<string, IGroup>();

		public void AddConfiguration(string name, IConfiguration configuration)
		{
			this.configurations[name] = configuration;
		}

		public void AddGroup(string name, IGroup group)
		{
			this.groups[name] = group;
		}

		public IConfiguration GetConfiguration(string name)
		{
			return this.configurations.GetValueOrDefault(name);
		}

		public IGroup GetGroup(string name)
		{
			return this.groups.GetValueOrDefault(name);
		}
	}
}

namespace ParametersManager.Valorizations.Configurations
{
	public interface IConfiguration
	{
		IAttribute GetAttribute(string name);
		IParameter GetParameter(string code);
		IList<IParameter> GetParameters();
	}

	public class Configuration : IConfiguration, IFileContent
	{
		private readonly Dictionary<string, IAttribute> attributes = new Dictionary<string, IAttribute>();
		private readonly List<IParameter> parameters = new List<IParameter>();
		private readonly Dictionary<string, IParameter> parametersByCode = new Dictionary<string, IParameter>();

		public void AddAttribute(string name, IAttribute attribute)
		{
			this.attributes[name] = attribute;
		}

		public void AddParameter(Parameter parameter)
		{
			this.parameters.Add(parameter);
			this.parametersByCode[parameter.Code] = parameter;
		}

		public IAttribute GetAttribute(string name)
		{
			return this.attributes.GetValueOrDefault(name);
		}

		public IParameter GetParameter(string code)
		{
			return this.parametersByCode.GetValueOrDefault(code);
		}

		public IList<IParameter> GetParameters()
		{
			return this.parameters;
		}
	}
}

namespace ParametersManager.Valorizations.Groups
{
	public interface IGroup
	{
		IList<IParameter> GetParameters();
		void Clear();
		void AddParameter(IParameter parameter, string code);
	}

	public class Group : IGroup
	{
		private readonly List<IParameter> parameters = new List<IParameter>();

		public IList<IParameter> GetParameters()
		{
			return this.parameters;
		}

		public void Clear()
		{
			this.parameters.Clear();
		}

		// The code names the parameter in the host's views; the group keeps only the parameter.
		public void AddParameter(IParameter parameter, string code)
		{
			this.parameters.Add(parameter);
		}
	}
}

namespace ParametersManager.Valorizations.Parameters
{
	public interface IParameter
	{
		IExtendedAttribute GetAttribute(string name);
	}

	public class Parameter : IParameter
	{
		private readonly Dictionary<string, IExtendedAttribute> attributes = new Dictionary<string, IExtendedAttribute>();

		public Parameter(string code)
		{
			this.Code = code;
		}

		public string Code { get; }

		public Parameter AddAttribute(string name, object value)
		{
			this.attributes[name] = new ExtendedAttribute(value);
			return this;
		}

		public IExtendedAttribute GetAttribute(string name)
		{
			return this.attributes.GetValueOrDefault(name);
		}
	}
}

namespace ParametersManager.Valorizations.Attributes
{
	public interface IAttribute
	{
		object AsObject();
		string AsString();
		byte[] AsBytes();
		void ChangeFrom(object source, object value);
		void ChangeFromString(object source, string value);
	}

	public interface IExtendedAttribute : IAttribute
	{
	}

	public class ExtendedAttribute : IExtendedAttribute
	{
		private object value;

		public ExtendedAttribute(object value)
		{
			this.value = value;
		}

		public object AsObject()
		{
			return this.value;
		}

		public string AsString()
		{
			return Convert.ToString(this.value);
		}

		public byte[] AsBytes()
		{
			switch (this.value)
			{
				case UInt16 number:
					return BitConverter.GetBytes(number);
				case string text:
					return Encoding.ASCII.GetBytes(text);
				default:
					return (byte[])this.value;
			}
		}

		public void ChangeFrom(object source, object value)
		{
			this.value = value;
		}

		public void ChangeFromString(object source, string value)
		{
			this.value = value;
		}
	}
}

namespace ParametersManager.Valorizations.Files
{
	public interface IFileContent
	{
		IParameter GetParameter(string name);
	}
}

namespace ParametersManager.Valorizations.Files.EncodingStrategy.Encoding
{
	public interface IFileEncoder
	{
		void Initialize(Kernel kernel);
		byte[] EncodeContent(IFileContent fileToEncode);
		void WriteInFile(IFileContent fileToEncode, byte[] fileData);
	}
}

namespace ParametersManager.Valorizations.Files.EncodingStrategy.Sizer
{
	public interface IFileSizer
	{
		int GetFileSize();
	}
}
