/*
 * Gives the encoder an in-memory host and runs it from the command line. BuildHost registers two
 * parameter models in the kernel under fixed paths. The first is a drive model with a 25-entry
 * MyMenu group, an empty TVMenuMyMenu group, and RAM, HMI and EthernetIPParameters configurations.
 * The second is an extra-data model holding a DeviceName attribute. BuildHost returns file content
 * with a byte-array parameter for each field name of the position enum. Run must get that same
 * kernel and content: encode puts the device name, menu codes and field values into them and
 * writes what the encoder makes of them, while decode hands a file's bytes to the encoder and then
 * prints the models and fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ATV32Personalisation;
using CfgHmiParamUserMenuCustomVar;
using ParametersManager;
using ParametersManager.Architecture;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Configurations;
using ParametersManager.Valorizations.Files.EncodingStrategy.Encoding;
using ParametersManager.Valorizations.Groups;
using ParametersManager.Valorizations.Model;
using ParametersManager.Valorizations.Parameters;

namespace Example
{
	/// <summary>
	/// Does the host's part for the encoder: builds the drive's models, creates the encoder and runs
	/// either job from the command line.
	/// </summary>
	public static class Program
	{
		/// <summary>
		/// ParameterTool keeps its own copy of this path, and Run's encode reaches PAN0..PAN7
		/// through it, so the two must stay equal or that look-up gives null.
		/// </summary>
		public const string MODEL_PATH = "ATV32#DEV#Drive#DeviceModule.CD.ParameterModel";
		public const string EXTRADATA_MODEL_PATH = "ATV32#SystemDeviceModule#SystemDeviceModule.CD.ExtraData.ParameterModel";
		private const string USAGE = "usage: Example encode FILE DEVICENAME [CODES] [FIELD=VALUE ...] | Example decode FILE";
		/// <summary>
		/// Their order sets each one's HMI ValRank, from ACC at 1 to STA at 8; the tests decode
		/// menu codes 3,1,7 and expect LSP, ACC, FLG, the parameters of those ranks.
		/// </summary>
		private static readonly string[] DriveParameters = { "ACC", "DEC", "LSP", "HSP", "ITH", "UFR", "FLG", "STA" };

		public static int Main(string[] args)
		{
			Kernel kernel = new Kernel();
			Configuration fileContent = Program.BuildHost(kernel);
			return Program.Run(args, kernel, fileContent);
		}

		/// <summary>Registers the drive's models in the kernel and gives the file content, a parameter for each field.</summary>
		public static Configuration BuildHost(Kernel kernel)
		{
			Model deviceParameters = new Model();
			Group myMenu = new Group();
			// Positions 0 to 24 become entries MyMenu0..MyMenu24, kept in that order; each starts
			// with an empty menu code and its position as a UInt16 MenuPosition.
			for (UInt16 position = 0; position < 25; position++)
			{
				Parameter entry = new Parameter("MyMenu" + position).AddAttribute(PersonalisationCte.GetAttributeMyMenu(), "").AddAttribute("MenuPosition", position);
				myMenu.AddParameter(entry, entry.Code);
			}
			deviceParameters.AddGroup(PersonalisationCte.GetGroupMyMenu(), myMenu);
			deviceParameters.AddGroup(PersonalisationCte.GetGroupTVMenuMyMenu(), new Group());
			Configuration ram = new Configuration();
			Configuration hmi = new Configuration();
			Configuration ethernet = new Configuration();
			// RAM's PAN0..PAN7 take the device name on encode, and the EthernetIPParameters words
			// PAN0_Temp..PAN7_Temp are what decode prints; all start as UInt16 zero, which
			// decode's cast to UInt16 relies on.
			for (int i = 0; i < 8; i++)
			{
				ram.AddParameter(new Parameter("PAN" + i).AddAttribute("Value", (UInt16)0));
				ethernet.AddParameter(new Parameter("PAN" + i + "_Temp").AddAttribute("Value", (UInt16)0));
			}
			for (int i = 0; i < Program.DriveParameters.Length; i++)
			{
				ram.AddParameter(new Parameter(Program.DriveParameters[i]));
				// The RAM copy has no attributes; the HMI copy carries its rank as a string, "1"
				// for ACC, and its own code as ParamId.
				hmi.AddParameter(new Parameter(Program.DriveParameters[i]).AddAttribute(PersonalisationCte.GetAttributeValRank(), (i + 1).ToString()).AddAttribute(PersonalisationCte.GetAttributeParamId(), Program.DriveParameters[i]));
			}
			deviceParameters.AddConfiguration(PersonalisationCte.GetConfigurationRAM(), ram);
			deviceParameters.AddConfiguration(PersonalisationCte.GetConfigurationHMI(), hmi);
			deviceParameters.AddConfiguration("EthernetIPParameters", ethernet);
			ParametersManagerBrick deviceModelManager = new ParametersManagerBrick();
			deviceModelManager.AddModel("DeviceParameters", deviceParameters);
			kernel.ElementsProvider.Register(Program.MODEL_PATH, deviceModelManager);

			Configuration projectInformation = new Configuration();
			projectInformation.AddAttribute("DeviceName", new ExtendedAttribute(""));
			Model environment = new Model();
			environment.AddConfiguration("ProjectInformation", projectInformation);
			ParametersManagerBrick extraDataModelManager = new ParametersManagerBrick();
			extraDataModelManager.AddModel("Environment", environment);
			kernel.ElementsProvider.Register(Program.EXTRADATA_MODEL_PATH, extraDataModelManager);

			Configuration fileContent = new Configuration();
			// The base encoder's WriteInFile looks up a parameter for every name of the position
			// enum without a null check, so each must exist here; in the base EncodeContent the
			// empty array copies nothing, leaving that field zero.
			foreach (string field in Enum.GetNames<CfgHmiParamUserMenuCustomVarBytePosition>())
			{
				fileContent.AddParameter(new Parameter(field).AddAttribute("Value", new Byte[0]));
			}

			return fileContent;
		}

		/// <summary>Runs the job that args name on the models that BuildHost made; gives the exit code.</summary>
		public static int Run(string[] args, Kernel kernel, Configuration fileContent)
		{
			// The base class's Initialize stores the kernel, so it must come before either job.
			IFileEncoder encoder = new HmiParamUserMenuCustomVarEncoder.src.HmiParamUserMenuCustomVarEncoder();
			encoder.Initialize(kernel);
			// Throws a NullReferenceException if BuildHost did not register the models in this
			// kernel, since the look-ups give null for unknown paths.
			IModel deviceParameters = kernel.ElementsProvider.GetElement<ParametersManagerBrick>(Program.MODEL_PATH).GetModel("DeviceParameters");
			IList<IParameter> myMenu = deviceParameters.GetGroup(PersonalisationCte.GetGroupMyMenu()).GetParameters();
			if (args.Length >= 3 && args[0] == "encode")
			{
				// The drive keeps the name in PAN0..PAN7, two ASCII characters a word, the first in the high byte.
				string deviceName = args[2].PadRight(16, '\0');
				for (int i = 0; i < 8; i++)
				{
					ParameterTool.GetParameter("RAM", "PAN" + i, kernel).GetAttribute("Value").ChangeFrom(null, (UInt16)(deviceName[2 * i] << 8 | deviceName[2 * i + 1]));
				}
				int firstField = 3;
				// A fourth argument without '=' is the comma-separated code list; otherwise it is
				// already the first field assignment. "3,1,7" sets positions 0, 1 and 2; ",5"
				// gives position 0 an empty code and position 1 "5"; more than 25 codes index past
				// the list.
				if (args.Length > 3 && !args[3].Contains('='))
				{
					string[] codes = args[3].Split(',');
					for (int position = 0; position < codes.Length; position++)
					{
						// Entries past the last given code keep whatever code they had.
						myMenu[position].GetAttribute(PersonalisationCte.GetAttributeMyMenu()).ChangeFromString(null, codes[position]);
					}
					firstField = 4;
				}
				foreach (string assignment in args.Skip(firstField))
				{
					// The limit of 2 keeps any later '=' inside the value; an argument with no '='
					// has no second element, and an unknown field name gives a null parameter,
					// both ending in an exception.
					string[] fieldAndValue = assignment.Split('=', 2);
					UInt16 number;
					// Text that parses as a UInt16 is stored as a number, so "SUP=1500" later
					// gives the bytes DC 05; anything else, such as "Speed" or "70000", stays a
					// string.
					object value = UInt16.TryParse(fieldAndValue[1], out number) ? number : fieldAndValue[1];
					fileContent.GetParameter(fieldAndValue[0]).GetAttribute("Value").ChangeFrom(null, value);
				}
				File.WriteAllBytes(args[1], encoder.EncodeContent(fileContent));
				return 0;
			}
			// Decode takes exactly one file argument; any other count falls through to the usage
			// line.
			if (args.Length == 2 && args[0] == "decode")
			{
				encoder.WriteInFile(fileContent, File.ReadAllBytes(args[1]));
				IConfiguration ethernet = deviceParameters.GetConfiguration("EthernetIPParameters");
				IAttribute deviceName = kernel.ElementsProvider.GetElement<ParametersManagerBrick>(Program.EXTRADATA_MODEL_PATH).GetModel("Environment").GetConfiguration("ProjectInformation").GetAttribute("DeviceName");
				Console.WriteLine("MyMenu: " + string.Join(",", myMenu.Select(entry => entry.GetAttribute(PersonalisationCte.GetAttributeMyMenu()).AsString())));
				Console.WriteLine("TVMenuMyMenu: " + string.Join(",", deviceParameters.GetGroup(PersonalisationCte.GetGroupTVMenuMyMenu()).GetParameters().Select(parameter => (parameter as Parameter)?.Code)));
				// Each word prints as four hex digits, for example 5055 for "PU".
				Console.WriteLine("PAN0_Temp..PAN7_Temp: " + string.Join(" ", Enumerable.Range(0, 8).Select(i => ((UInt16)ethernet.GetParameter("PAN" + i + "_Temp").GetAttribute("Value").AsObject()).ToString("X4"))));
				Console.WriteLine("DeviceName: " + deviceName.AsString());
				foreach (string field in Enum.GetNames<CfgHmiParamUserMenuCustomVarBytePosition>())
				{
					Byte[] bytes = fileContent.GetParameter(field).GetAttribute("Value").AsBytes();
					// All-zero fields are skipped. On a little-endian machine SUP's bytes DC 05
					// print as SUP=1500, and a text field drops only its trailing zero bytes.
					if (bytes.Any(value => value != 0))
					{
						// A field of one or two bytes holds a number, a longer one text.
						string text = bytes.Length > 2 ? Encoding.ASCII.GetString(bytes).TrimEnd('\0') : (bytes.Length == 2 ? BitConverter.ToUInt16(bytes, 0) : bytes[0]).ToString();
						Console.WriteLine(field + "=" + text);
					}
				}
				return 0;
			}
			// Any other argument shape, including encode with fewer than three arguments, prints
			// the usage and exits with 1.
			Console.Error.WriteLine(Program.USAGE);
			return 1;
		}
	}
}
