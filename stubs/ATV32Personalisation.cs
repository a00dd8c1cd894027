// Stand-in: the names and look-ups of the drive configuration tool's ATV32 personalisation module,
// which can't be had, with only the members that the encoder calls.
using ParametersManager;
using ParametersManager.Architecture;
using ParametersManager.Valorizations.Configurations;
using ParametersManager.Valorizations.Parameters;

namespace ATV32Personalisation
{
	public static class PersonalisationCte
	{
		public static string GetGroupMyMenu()
		{
			return "MyMenu";
		}

		public static string GetGroupTVMenuMyMenu()
		{
			return "TVMenuMyMenu";
		}

		public static string GetAttributeMyMenu()
		{
			return "MyMenuCode";
		}

		public static string GetConfigurationRAM()
		{
			return "RAM";
		}

		public static string GetConfigurationHMI()
		{
			return "HMI";
		}

		public static string GetAttributeValRank()
		{
			return "ValRank";
		}

		public static string GetAttributeParamId()
		{
			return "ParamId";
		}
	}

	public static class ParameterTool
	{
		private const string MODEL_PATH = "ATV32#DEV#Drive#DeviceModule.CD.ParameterModel";

		public static IConfiguration GetConfiguration(string configuration, Kernel kernel)
		{
			ParametersManagerBrick deviceModelManager = kernel.ElementsProvider.GetElement<ParametersManagerBrick>(ParameterTool.MODEL_PATH);
			return deviceModelManager.GetModel("DeviceParameters").GetConfiguration(configuration);
		}

		public static IParameter GetParameter(string configuration, string code, Kernel kernel)
		{
			return ParameterTool.GetConfiguration(configuration, kernel).GetParameter(code);
		}
	}
}
