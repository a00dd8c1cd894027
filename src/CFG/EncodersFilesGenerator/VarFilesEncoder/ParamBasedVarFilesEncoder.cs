/*
 * Maps a flat byte file to named fields: each member value of TBytePosition is a field's offset,
 * and the same-named member of TByteSize gives its length. The file is as long as the furthest
 * field end. EncodeContent copies each field's Value bytes into a zeroed buffer, cut to the
 * field's length, and WriteInFile copies each slice back as a fresh full-length array. Initialize
 * only stores the kernel for derived encoders.
 */
using System;
using ParametersManager.Architecture;
using ParametersManager.Valorizations.Files;
using ParametersManager.Valorizations.Files.EncodingStrategy.Encoding;
using ParametersManager.Valorizations.Files.EncodingStrategy.Sizer;
using ParametersManager.Valorizations.Parameters;

namespace VarFilesEncoder
{
	/// <summary>
	/// Encodes a file whose fields are the parameters of the file content: TBytePosition gives each field's
	/// byte position and TByteSize, under the same names, its size in bytes.
	/// </summary>
	public abstract class ParamBasedVarFilesEncoder<TBytePosition, TByteSize> : IFileEncoder, IFileSizer
		where TBytePosition : struct, Enum
		where TByteSize : struct, Enum
	{
		private const string VALUE_ATTRIBUTE = "Value";
		protected Kernel kernel;

		public void Initialize(Kernel kernel)
		{
			this.kernel = kernel;
		}

		public int GetFileSize()
		{
			int fileSize = 0;
			foreach (string name in Enum.GetNames<TBytePosition>())
			{
				fileSize = Math.Max(fileSize, this.GetPosition(name) + this.GetSize(name));
			}

			return fileSize;
		}

		public virtual Byte[] EncodeContent(IFileContent fileToEncode)
		{
			Byte[] fileData = new Byte[this.GetFileSize()];
			foreach (string name in Enum.GetNames<TBytePosition>())
			{
				IParameter parameter = fileToEncode.GetParameter(name);
				// A missing parameter, or the unused tail of a short value, stays zero; a long
				// value is cut, so "Volts" in a three-byte field keeps "Vol".
				if (parameter != null)
				{
					Byte[] value = parameter.GetAttribute(ParamBasedVarFilesEncoder<TBytePosition, TByteSize>.VALUE_ATTRIBUTE).AsBytes();
					Array.Copy(value, 0, fileData, this.GetPosition(name), Math.Min(value.Length, this.GetSize(name)));
				}
			}

			return fileData;
		}

		public virtual void WriteInFile(IFileContent fileToEncode, Byte[] fileData)
		{
			foreach (string name in Enum.GetNames<TBytePosition>())
			{
				Byte[] value = new Byte[this.GetSize(name)];
				// fileData must reach GetFileSize or Array.Copy throws, and every field name needs
				// a parameter in the content.
				Array.Copy(fileData, this.GetPosition(name), value, 0, value.Length);
				fileToEncode.GetParameter(name).GetAttribute(ParamBasedVarFilesEncoder<TBytePosition, TByteSize>.VALUE_ATTRIBUTE).ChangeFrom(this, value);
			}
		}

		private int GetPosition(string name)
		{
			// Enum.Parse throws if TByteSize lacks a name that TBytePosition has.
			return Convert.ToInt32(Enum.Parse<TBytePosition>(name));
		}

		private int GetSize(string name)
		{
			return Convert.ToInt32(Enum.Parse<TByteSize>(name));
		}
	}
}
