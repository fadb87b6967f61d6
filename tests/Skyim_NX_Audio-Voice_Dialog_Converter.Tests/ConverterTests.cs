/*
 * Runs the converter under mono as a separate process and checks the text it prints and the files
 * it leaves behind. Most tests build a 22050 Hz 16-bit PCM WAV, or copy a bundled .xwm, into a
 * fresh temp directory. Each then runs one format switch on that file and asserts that the
 * directory holds only the expected result. Parts checks the small int header of a combined output
 * file and cuts the file into per-channel pieces. Samples reads the PCM data that follows a
 * 44-byte header in each piece.
 */
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using Xunit;

public class ConverterTests
{
	/// <summary>
	/// The converter's path comes from an AssemblyMetadata attribute keyed "Converter"; Single
	/// throws if that attribute is missing or repeated, which fails every test when the type
	/// initializes.
	/// </summary>
	static readonly string Converter = typeof(ConverterTests).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == "Converter").Value!;

	static string Run(params string[] args)
	{
		// Only stdout is captured, and it is read to the end before WaitForExit, so Run returns
		// everything the converter printed.
		ProcessStartInfo startInfo = new ProcessStartInfo("mono") { RedirectStandardOutput = true };
		startInfo.ArgumentList.Add(Converter);
		foreach (string arg in args)
			startInfo.ArgumentList.Add(arg);
		using (Process p = Process.Start(startInfo)!)
		{
			string output = p.StandardOutput.ReadToEnd();
			p.WaitForExit();
			return output;
		}
	}

	/// <summary>
	/// The last case passes no arguments at all; the expected strings must match the converter's
	/// output character for character.
	/// </summary>
	[Theory]
	[InlineData("Usage: \"Skyim NX Audio-Voice Dialog Converter.exe -<format> <inputaudio>\"", "-help")]
	[InlineData("Taylor Quinn - Coded \"VGAudioCli.exe\"", "-credits")]
	[InlineData("Unkown Error")]
	public void PrintsTextOfItsArgument(string expected, params string[] args)
	{
		Assert.Contains(expected, Run(args));
	}

	[Theory]
	[InlineData("-mcwav", 1)]
	[InlineData("-mcwav", 2)]
	[InlineData("-mcadpcm", 1)]
	[InlineData("-mcadpcm", 2)]
	public void ConvertsWav(string format, int channels)
	{
		string input = Path.Combine(Directory.CreateTempSubdirectory().FullName, "voice.wav");
		// With two channels, the samples at even indices ramp from -3500 in steps of 7 and the odd
		// ones run 4000 higher, so each channel's content is distinct and in order.
		short[] samples = Enumerable.Range(0, 1000 * channels).Select(i => (short)(i % channels * 4000 + i / channels * 7 - 3500)).ToArray();
		WriteWav(input, channels, samples);
		Run(format, input);

		// The output takes the format name without its dash as its extension, for example
		// voice.mcadpcm; the next assert also requires that the input WAV is gone.
		string output = Path.ChangeExtension(input, format.Substring(1));
		Assert.Equal(new[] { output }, Directory.GetFiles(Path.GetDirectoryName(input)!));
		byte[][] parts = Parts(File.ReadAllBytes(output), channels);
		for (int channel = 0; channel < channels; channel++)
		{
			if (format == "-mcwav")
			{
				// Byte 22 is the low byte of each part's channel-count field, so every part must
				// be a mono WAV.
				Assert.Equal(1, parts[channel][22]);
				Assert.Equal(samples.Where((sample, i) => i % channels == channel), Samples(parts[channel]));
			}
			else
			{
				// Each ADPCM part must give 1000 samples per channel at offset 0x00 and 22050 Hz
				// at 0x08, both read as little-endian ints.
				Assert.Equal(1000, BitConverter.ToInt32(parts[channel], 0x00));
				Assert.Equal(22050, BitConverter.ToInt32(parts[channel], 0x08));
			}
		}
	}

	[Theory]
	[InlineData("-mcwav")]
	[InlineData("-mcadpcm")]
	public void RefusesThreeChannels(string format)
	{
		string input = Path.Combine(Directory.CreateTempSubdirectory().FullName, "voice.wav");
		WriteWav(input, 3, new short[300]);

		Assert.Contains("ERROR: The audio file", Run(format, input));
		// A refused file must be left in place with nothing written beside it.
		Assert.Equal(new[] { input }, Directory.GetFiles(Path.GetDirectoryName(input)!));
	}

	[Fact]
	public void KeepsStereoWavThatCannotBeSplit()
	{
		string input = Path.Combine(Directory.CreateTempSubdirectory().FullName, "voice.wav");
		WriteWav(input, 2, new short[200]);
		// 36 bytes keep only the RIFF header and the fmt chunk, so a reader looking for "data"
		// reaches the end of the stream.
		using (FileStream stream = File.OpenWrite(input))
			stream.SetLength(36);
		Run("-mcwav", input);

		Assert.True(File.Exists(input));
	}

	[Fact]
	public void ConvertsXwm()
	{
		string input = Path.Combine(Directory.CreateTempSubdirectory().FullName, "voice.xwm");
		File.Copy(Path.Combine(AppContext.BaseDirectory, "voice.xwm"), input);
		Run("-mcwav", input);

		string output = Path.ChangeExtension(input, "mcwav");
		Assert.Equal(new[] { output }, Directory.GetFiles(Path.GetDirectoryName(input)!));
		// The bundled .xwm must decode to two parts: a loud first channel, with a peak above 1000,
		// and an all-zero second channel.
		short[][] decoded = Parts(File.ReadAllBytes(output), 2).Select(Samples).ToArray();
		Assert.True(decoded[0].Max(sample => Math.Abs((int)sample)) > 1000);
		Assert.Equal(new short[decoded[0].Length], decoded[1]);
	}

	static short[] Samples(byte[] wav)
	{
		// Skips the 44-byte header with no extra chunks, as written by WavFileSplitter.
		return MemoryMarshal.Cast<byte, short>(wav.AsSpan(44)).ToArray();
	}

	static byte[][] Parts(byte[] file, int channels)
	{
		// The header holds three ints for mono (count, offset, size) and five for stereo (count,
		// then offset and size per part), with offsets 12 or 20 and size + 20.
		int[] header = MemoryMarshal.Cast<byte, int>(file.AsSpan(0, channels == 1 ? 12 : 20)).ToArray();
		if (channels == 1)
		{
			Assert.Equal(new[] { 1, 12, file.Length - 12 }, header);
			return new[] { file[12..] };
		}
		int length = header[2];
		Assert.Equal(new[] { 2, 20, length, length + 20, file.Length - 20 - length }, header);
		return new[] { file[20..(20 + length)], file[(20 + length)..] };
	}

	static void WriteWav(string path, int channels, short[] samples)
	{
		using (BinaryWriter writer = new BinaryWriter(File.Create(path)))
		{
			// u8 literals write raw ASCII bytes, with no length prefix such as BinaryWriter puts
			// before a string.
			writer.Write("RIFF"u8);
			writer.Write(36 + samples.Length * 2);
			writer.Write("WAVEfmt "u8);
			writer.Write(16);
			writer.Write((short)1);
			writer.Write((short)channels);
			writer.Write(22050);
			writer.Write(22050 * channels * 2);
			writer.Write((short)(channels * 2));
			writer.Write((short)16);
			writer.Write("data"u8);
			writer.Write(samples.Length * 2);
			writer.Write(MemoryMarshal.AsBytes(samples.AsSpan()));
		}
	}
}
