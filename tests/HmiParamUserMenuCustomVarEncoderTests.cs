/*
 * Checks the encoder end to end through Program.Run, writing and reading a real temporary file.
 * xUnit builds a new instance for each test, so each test starts from a fresh kernel and file
 * content made by BuildHost, and Dispose deletes the file. The tests expect a 618-byte file with
 * the menu code count at offset 48, 16-bit little-endian codes from 49, the device name at 100,
 * SUP at 2, CPL01 at 252 and CPU01 at 265.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ATV32Personalisation;
using Example;
using ParametersManager;
using ParametersManager.Architecture;
using ParametersManager.Valorizations.Configurations;
using ParametersManager.Valorizations.Model;
using ParametersManager.Valorizations.Parameters;
using Xunit;

namespace Tests
{
	public class HmiParamUserMenuCustomVarEncoderTests : IDisposable
	{
		private readonly Kernel kernel = new Kernel();
		private readonly Configuration fileContent;
		private readonly string file = Path.GetTempFileName();

		public HmiParamUserMenuCustomVarEncoderTests()
		{
			this.fileContent = Program.BuildHost(this.kernel);
		}

		public void Dispose()
		{
			File.Delete(this.file);
		}

		[Fact]
		public void EncodeWritesTheCountTheCodesTheDeviceNameAndTheFields()
		{
			Byte[] bytes = this.Encode("PUMP01", "3,1,7", "SUP=1500", "CPL01=Speed");

			Assert.Equal(618, bytes.Length);
			// Three codes give a count of 3; the fourth code word stays zero, and the name is
			// padded with zero bytes.
			Assert.Equal(3, bytes[48]);
			Assert.Equal(new Byte[] { 3, 0, 1, 0, 7, 0, 0, 0 }, bytes[49..57]);
			Assert.Equal("PUMP01\0\0", Encoding.ASCII.GetString(bytes, 100, 8));
			Assert.Equal(1500, BitConverter.ToUInt16(bytes, 2));
			Assert.Equal("Speed\0", Encoding.ASCII.GetString(bytes, 252, 6));
		}

		[Fact]
		public void EncodeWritesAnEmptyCodeAsAnUncountedZeroAndCutsTextAtItsField()
		{
			// The empty first code is written as zero but not counted, so the count is 1 though
			// position 1 holds 5; CPU01 holds three bytes, so bytes 268 and 269 stay zero.
			Byte[] bytes = this.Encode("X", ",5", "CPU01=Volts");

			Assert.Equal(1, bytes[48]);
			Assert.Equal(new Byte[] { 0, 0, 5, 0 }, bytes[49..53]);
			Assert.Equal("Vol\0\0", Encoding.ASCII.GetString(bytes, 265, 5));
		}

		[Fact]
		public void LoadWritesTheBytesBackIntoTheModel()
		{
			Byte[] bytes = new Byte[618];
			bytes[48] = 3;
			// Position 3 is past the count: its code is not read.
			new Byte[] { 3, 0, 1, 0, 7, 0, 8, 0 }.CopyTo(bytes, 49);
			Encoding.ASCII.GetBytes("PUMP01").CopyTo(bytes, 100);
			BitConverter.GetBytes((UInt16)1500).CopyTo(bytes, 2);
			Encoding.ASCII.GetBytes("Speed").CopyTo(bytes, 252);
			// Position 4 gets a code before decoding and must come back empty, which shows that
			// decode clears entries past the count.
			this.MyMenu()[4].GetAttribute(PersonalisationCte.GetAttributeMyMenu()).ChangeFromString(null, "2");

			this.Decode(bytes);

			Assert.Equal(new[] { "3", "1", "7" }.Concat(Enumerable.Repeat("", 22)), this.MyMenu().Select(entry => entry.GetAttribute(PersonalisationCte.GetAttributeMyMenu()).AsString()));
			Assert.Equal(new[] { "LSP", "ACC", "FLG" }, this.DeviceParameters().GetGroup(PersonalisationCte.GetGroupTVMenuMyMenu()).GetParameters().Select(parameter => ((Parameter)parameter).Code));
			// 0x5055 is 'P' then 'U', with the first character in the high byte.
			Assert.Equal(new UInt16[] { 0x5055, 0x4D50, 0x3031, 0, 0, 0, 0, 0 }, this.PanTemp());
			Assert.Equal("PUMP01", this.DeviceName());
			// 1500 is 0x05DC, stored low byte first.
			Assert.Equal(new Byte[] { 0xDC, 0x05 }, this.fileContent.GetParameter("SUP").GetAttribute("Value").AsBytes());
			// CPL01 comes back as its whole 13-byte field, five letters and eight zeros, which
			// ends just before CPU01 at 265.
			Assert.Equal("Speed\0\0\0\0\0\0\0\0", Encoding.ASCII.GetString(this.fileContent.GetParameter("CPL01").GetAttribute("Value").AsBytes()));
		}

		[Fact]
		public void LoadStopsTheDeviceNameAtTheFirstZeroByte()
		{
			Byte[] bytes = new Byte[618];
			Encoding.ASCII.GetBytes("ABC\0XY").CopyTo(bytes, 100);

			this.Decode(bytes);

			// 'C' sits in the high byte of the second word with a zero low byte; X and Y after the
			// zero are dropped.
			Assert.Equal(new UInt16[] { 0x4142, 0x4300, 0, 0, 0, 0, 0, 0 }, this.PanTemp());
			Assert.Equal("ABC", this.DeviceName());
		}

		private Byte[] Encode(params string[] arguments)
		{
			// Every job must exit with 0; the bytes are then read back from the file that Run
			// wrote.
			Assert.Equal(0, Program.Run(new[] { "encode", this.file }.Concat(arguments).ToArray(), this.kernel, this.fileContent));
			return File.ReadAllBytes(this.file);
		}

		private void Decode(Byte[] bytes)
		{
			File.WriteAllBytes(this.file, bytes);
			Assert.Equal(0, Program.Run(new[] { "decode", this.file }, this.kernel, this.fileContent));
		}

		private IModel DeviceParameters()
		{
			return this.kernel.ElementsProvider.GetElement<ParametersManagerBrick>(Program.MODEL_PATH).GetModel("DeviceParameters");
		}

		private IList<IParameter> MyMenu()
		{
			return this.DeviceParameters().GetGroup(PersonalisationCte.GetGroupMyMenu()).GetParameters();
		}

		private UInt16[] PanTemp()
		{
			IConfiguration ethernet = this.DeviceParameters().GetConfiguration("EthernetIPParameters");
			return Enumerable.Range(0, 8).Select(i => (UInt16)ethernet.GetParameter("PAN" + i + "_Temp").GetAttribute("Value").AsObject()).ToArray();
		}

		private string DeviceName()
		{
			return this.kernel.ElementsProvider.GetElement<ParametersManagerBrick>(Program.EXTRADATA_MODEL_PATH).GetModel("Environment").GetConfiguration("ProjectInformation").GetAttribute("DeviceName").AsString();
		}
	}
}
