/*
 * Encodes the user-menu entries and the PAN words of the device parameter model into fixed offsets
 * of a variable file's bytes, and reads them back again. On encoding, EncodeContent lets the base
 * encoder build the buffer, then UpdateBytes overwrites the menu count, the table of 2-byte menu
 * codes and the PAN block. On writing, WriteInFile first runs UpdateParameters, which decodes the
 * same regions back into the MyMenu codes, the TV menu group, the PAN temporary parameters and the
 * device name. Only then does it call the base write. Both directions share the offset constants
 * below, so a change to one side must be matched on the other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using VarFilesEncoder;
using ParametersManager;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Files;
using ParametersManager.Valorizations.Files.EncodingStrategy.Sizer;
using ParametersManager.Valorizations.Files.EncodingStrategy.Encoding;
using ParametersManager.Valorizations.Model;
using ParametersManager.Valorizations.Groups;
using ParametersManager.Architecture;
using ATV32Personalisation;
using ParametersManager.Valorizations.Parameters;
using ParametersManager.Valorizations.Configurations;
using System.Collections;
using CfgHmiParamUserMenuCustomVar;

namespace HmiParamUserMenuCustomVarEncoder.src
{
	public class HmiParamUserMenuCustomVarEncoder : ParamBasedVarFilesEncoder<CfgHmiParamUserMenuCustomVarBytePosition, CfgHmiParamUserMenuCustomVarByteSize>
	{
		#region Membres
		private const string MODEL_PATH = "ATV32#DEV#Drive#DeviceModule.CD.ParameterModel";
		private const string EXTRADATA_MODEL_PATH = "ATV32#SystemDeviceModule#SystemDeviceModule.CD.ExtraData.ParameterModel";
		/// <summary>
		/// Byte offset where the user-menu code table starts; entry at MenuPosition p occupies
		/// bytes 49+2p and 50+2p.
		/// </summary>
		private const int UserMenuElementsIndex = 49;
		/// <summary>
		/// Single byte holding how many menu codes are non-zero, so a count above 255 wraps.
		/// </summary>
		private const int UserMenuElementsCountIndex = 48;
		/// <summary>
		/// Start of the PAN block: PANCounter two-byte words, bytes 100 to 115.
		/// </summary>
		private const int PANIndex = 100;
		private const int PANCounter = 8;
		private const string HmiMenuPosition = "MenuPosition";
		/// <summary>
		/// Kept as a field because UpdateParameters sets it only when the extra-data model exists,
		/// and a value from an earlier call is otherwise reused.
		/// </summary>
		private IAttribute deviceNameAttribute;
		#endregion Membres

		#region Méthodes surchargées
		public override Byte[] EncodeContent(IFileContent fileToEncode)
		{
			Byte[] bytes = base.EncodeContent(fileToEncode);
			// The patch runs after the base encoding so these regions replace whatever the base
			// layout wrote there.
			bytes = this.UpdateBytes(bytes);

			return bytes;
		}

		private byte[] UpdateBytes(byte[] fileData)
		{
			ParametersManagerBrick deviceModelManager = this.kernel.ElementsProvider.GetElement<ParametersManagerBrick>(HmiParamUserMenuCustomVarEncoder.MODEL_PATH);

			ParametersManagerBrick deviceExtraDataModelManager = this.kernel.ElementsProvider.GetElement<ParametersManagerBrick>(HmiParamUserMenuCustomVarEncoder.EXTRADATA_MODEL_PATH);
			if (deviceExtraDataModelManager != null)
			{
				IAttribute attribute = deviceExtraDataModelManager.GetModel("Environment").GetConfiguration("ProjectInformation").GetAttribute("DeviceName");
			}

			IModel deviceParametersModel = deviceModelManager.GetModel("DeviceParameters");
			if (deviceParametersModel != null)
			{
				IGroup myMenuGroup = deviceParametersModel.GetGroup(PersonalisationCte.GetGroupMyMenu());
				if (myMenuGroup != null)
				{
					IList<IParameter> myMenuparametersList = myMenuGroup.GetParameters();
					if (myMenuparametersList != null)
					{
						// Sized for two bytes per MyMenu parameter, so each MenuPosition must be
						// below the parameter count or CopyTo throws.
						byte[] userMenuElementsContent = new Byte[myMenuparametersList.Count * 2]; //* sizeof(int16)
						byte numberOfElementsInUserMenu = 0;
						foreach (IParameter userMenuParameter in myMenuparametersList)
						{
							IAttribute codeAttr = userMenuParameter.GetAttribute(PersonalisationCte.GetAttributeMyMenu());
							IExtendedAttribute menuPositionAttr = userMenuParameter.GetAttribute(HmiMenuPosition);

							string codeAttrValue = (string)codeAttr.AsObject();
							if (string.IsNullOrEmpty(codeAttrValue))
							{
								// An empty code is encoded as 0, which writes a zero entry and is
								// not counted.
								codeAttrValue = "0";
							}

							ushort code = ushort.Parse(codeAttrValue);
							if (code > 0)
							{
								numberOfElementsInUserMenu++;
							}

							// BitConverter uses the platform's byte order; UpdateParameters reads
							// with BitConverter.ToUInt16, so both sides agree on the same machine.
							byte[] codeBytes = BitConverter.GetBytes(code);
							UInt16 menuPosition = (UInt16)menuPositionAttr.AsObject();
							if (codeBytes.Length > 0)
							{
								// Entries are placed by MenuPosition, not by list order, so a gap
								// in positions leaves zero bytes in the table.
								codeBytes.CopyTo(userMenuElementsContent, menuPosition * 2);
							}
						}
						//Number of elements in the user menu
						// Ecrit le nombre d'element du menu utilisateur
						if (UserMenuElementsCountIndex < fileData.Length)
						{
							fileData[UserMenuElementsCountIndex] = numberOfElementsInUserMenu;
						}
						// Ecrit la table des Elements du menu utilisateur
						if (fileData.Length > UserMenuElementsIndex + userMenuElementsContent.Length)
						{
							userMenuElementsContent.CopyTo(fileData, UserMenuElementsIndex);
						}
					}
				}
				IConfiguration ramConfig = deviceParametersModel.GetConfiguration("RAM");
				if (ramConfig != null)
				{
					int pointer = PANIndex;
					byte[] pan = new byte[2 * HmiParamUserMenuCustomVarEncoder.PANCounter];
					int position = 0;
					for (int i = 0; i < HmiParamUserMenuCustomVarEncoder.PANCounter; i ++)
					{
						byte[] bytes = ramConfig.GetParameter("PAN" + i.ToString()).GetAttribute("Value").AsBytes();
						// Each PAN value's bytes are written in reverse, so a value whose bytes
						// are {a, b} lands in the file as b then a.
						for (int j = bytes.Length - 1; j >= 0; j--)
						{
							pan[position] = bytes[j];
							position++;
						}
					}
					for (int i = 0; i < pan.Length; i++)
					{
						fileData[pointer] = pan[i];
						pointer++;
					}
				}
			}

			return fileData;
		}

		public override void WriteInFile(IFileContent fileToEncode, Byte[] fileData)
		{
			this.UpdateParameters(fileData);
			base.WriteInFile(fileToEncode, fileData);
		}

		/// <summary>
		/// Decodes menu codes and PAN words from fileData into the model; the byte layout matches
		/// UpdateBytes.
		/// </summary>
		private void UpdateParameters(byte[] fileData)
		{
			ParametersManagerBrick deviceModelManager = this.kernel.ElementsProvider.GetElement<ParametersManagerBrick>(HmiParamUserMenuCustomVarEncoder.MODEL_PATH);
			IModel deviceParametersModel = deviceModelManager.GetModel("DeviceParameters");

			ParametersManagerBrick deviceExtraDataModelManager = this.kernel.ElementsProvider.GetElement<ParametersManagerBrick>(HmiParamUserMenuCustomVarEncoder.EXTRADATA_MODEL_PATH);
			if (deviceExtraDataModelManager != null)
			{
				deviceNameAttribute = deviceExtraDataModelManager.GetModel("Environment").GetConfiguration("ProjectInformation").GetAttribute("DeviceName");
			}

			if (deviceParametersModel != null)
			{
				UInt16 numberOfElements = 0;
				if (UserMenuElementsCountIndex < fileData.Length)
				{
					// Only entries whose position is below this count are read back, so it must
					// match the non-zero codes written at positions 0 upward.
					numberOfElements = fileData[UserMenuElementsCountIndex];
				}

				IGroup tvmenuGroup = deviceParametersModel.GetGroup(PersonalisationCte.GetGroupTVMenuMyMenu());
				if (tvmenuGroup != null)
				{
					// The TV menu group is emptied and then rebuilt from scratch below.
					tvmenuGroup.Clear();
				}
				IGroup myMenuGroup = deviceParametersModel.GetGroup(PersonalisationCte.GetGroupMyMenu());
				// Mise a jour des valeurs = ecriture dans le model
				if (myMenuGroup != null)
				{
					IList<IParameter> myMenuparametersList = myMenuGroup.GetParameters();
					if (myMenuparametersList != null)
					{
						SortedDictionary<int, int> codeByPosition = new SortedDictionary<int, int>();
						foreach (IParameter myMenuParameter in myMenuparametersList)
						{
							IAttribute codeAttr = myMenuParameter.GetAttribute(PersonalisationCte.GetAttributeMyMenu());
							IExtendedAttribute menuPositionAttr = myMenuParameter.GetAttribute(HmiMenuPosition);

							UInt16 paramPosition = (UInt16)menuPositionAttr.AsObject();
							if (paramPosition < numberOfElements)
							{
								byte[] codeBytes = new byte[2];
								int pointer = HmiParamUserMenuCustomVarEncoder.UserMenuElementsIndex + paramPosition * 2;
								for (int i = 0; i < 2; i ++)
								{
									codeBytes[i] = fileData[pointer]; // Code stocke sur 2 bytes
									pointer++;
								}
								UInt16 code = BitConverter.ToUInt16(codeBytes, 0);

								codeAttr.ChangeFrom(this, code.ToString());

								// SortedDictionary.Add throws if two parameters share the same
								// MenuPosition.
								codeByPosition.Add(paramPosition, code);
							}
							else
							{
								// Parameters at or beyond the count get an empty code, matching
								// how UpdateBytes treats empty codes as 0.
								codeAttr.ChangeFrom(this, "");
							}
						}
						// Ajout des parametres dans le group TVMenuMyMenu
						// Il est necessaire de le faire dans l'ordre pour eviter les bizarreries dans le HMI
						foreach (KeyValuePair<int, int> keyValue in codeByPosition)
						{
							String sParamCode = this.GetCodeFromRank(keyValue.Value);
							// The stored code is a rank; GetCodeFromRank maps it to a parameter
							// id, which is then resolved in the RAM configuration.
							tvmenuGroup.AddParameter(ParameterTool.GetParameter(PersonalisationCte.GetConfigurationRAM(), sParamCode, this.kernel), sParamCode);
						}
					}
				}

				IConfiguration ethernetConfig = deviceParametersModel.GetConfiguration("EthernetIPParameters");
				if (ethernetConfig != null)
				{
					StringBuilder logicalDeviceNameBuilder = new StringBuilder();
					int pointer = HmiParamUserMenuCustomVarEncoder.PANIndex;
					bool stringFound = false;
					for (int i = 0; i < HmiParamUserMenuCustomVarEncoder.PANCounter; i ++)
					{
						IParameter param = ethernetConfig.GetParameter("PAN" + i.ToString() + "_Temp");
						byte[] pan = new byte[2];
						if (stringFound)
						{
							pointer += 2;
						}
						else
						{
							// Bytes are read in reverse into pan (first file byte to pan[1]),
							// undoing the reversal done in UpdateBytes.
							for (int j = 1; j>=0; j--)
							{
								if (fileData[pointer] == 0)
								{
									// A zero byte ends the name: pointer skips the rest of the
									// pair (2 if it was the first byte, 1 if the second) and later
									// pairs are skipped with pan left zero.
									pointer += j + 1;
									stringFound = true;
									break;
								}

								pan[j] = fileData[pointer]; // Code stocke sur 2 bytes
								pointer++;
							}
						}
						// Example: file bytes 'A','B' give pan = {'B','A'}; the string "BA" is
						// appended reversed as "AB", restoring file order for the name.
						UInt16 val = BitConverter.ToUInt16(pan, 0);
						String logicalDeviceName = Encoding.ASCII.GetString(pan);
						for (int j = logicalDeviceName.Length - 1; j > -1; j--)
						{
							logicalDeviceNameBuilder.Append(logicalDeviceName[j]);
						}
						param.GetAttribute("Value").ChangeFrom(this, val);
					}
					// Ecriture du nom de l'appareil dans l'attribut
					if (deviceNameAttribute != null)
					{
						// Trailing NUL characters, from pairs after the terminator or a
						// half-filled pair, are trimmed before storing the name.
						deviceNameAttribute.ChangeFromString(this, logicalDeviceNameBuilder.ToString().TrimEnd('\0'));
					}
				}
			}
		}

		/// <summary>
		/// Searches the HMI configuration for the first parameter whose ValRank attribute equals
		/// iValRank and returns its ParamId. It returns an empty string when the configuration is
		/// missing or no rank matches, and int.Parse throws if a rank attribute is not numeric.
		/// </summary>
		private string GetCodeFromRank(int iValRank)
		{
			String sParamCode = String.Empty;
			IConfiguration config = ParameterTool.GetConfiguration(PersonalisationCte.GetConfigurationHMI(), this.kernel);
			if (config != null)
			{
				IAttribute valRankAttribute = null;
				IList<IParameter> lstParams = config.GetParameters();
				for (int i = 0; i < lstParams.Count; i ++)
				{
					valRankAttribute = lstParams[i].GetAttribute(PersonalisationCte.GetAttributeValRank());
					if (valRankAttribute != null && int.Parse(valRankAttribute.AsString()) == iValRank)
					{
						sParamCode = lstParams[i].GetAttribute(PersonalisationCte.GetAttributeParamId()).AsString();
						break;
					}
				}
			}

			return sParamCode;
		}

		#endregion Methodes surchargees
	}
}
