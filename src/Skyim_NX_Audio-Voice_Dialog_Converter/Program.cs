/*
 * Converts a .wav or .xwm audio file into an .mcadpcm or .mcwav container. It runs two external
 * tools that sit in the application's base directory and then writes the container header by hand.
 * The first argument picks the mode and the second is the input path, and most intermediate file
 * names are made by replacing the input path's last three characters, so temporary files land next
 * to the input. In both modes an .xwm is first decoded to .wav with xWMAEncode.exe and the .wav is
 * passed through VGAudioCli.exe. The channel count read from the .wav header then picks a mono
 * path, a stereo path that splits channels with WavFileSplitter, or an error message. For .mcadpcm
 * each channel is also encoded to DSP with VGAudioCli.exe, and its first 0x60 bytes are
 * byte-swapped by ReverseBytes before being stored.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Threading;
using WavFile;

namespace Skyim_NX_Audio_Voice_Dialog_Converter
{
	class Program
	{
		/// <summary>
		/// Runs the one mode chosen by args[0]. The mode checks are separate ifs, but no mode
		/// string is a prefix of another, so only one branch matches. Conversion modes are matched
		/// with StartsWith, so extra text after "-mcadpcm" still selects that mode, while -help and
		/// -credits need an exact match.
		/// </summary>
		static void Main(string[] args)
		{
			try
			{
				// The 32-bit value 12 in little-endian order, stored as the second int of a mono
				// header. That header is three 4-byte ints (channel count, this value, data
				// length), so 12 equals the header size and the offset where the channel data
				// begins.
				byte[] wavheader = { 12, 0, 0, 0 };
				// The value 20 for stereo headers, which are five 4-byte ints: channel count, this
				// value, first length, second offset and second length. So 20 is where the first
				// channel's data starts, which matches the length + 20 offset computed for the
				// second channel.
				byte[] wavheader2 = { 20, 0, 0, 0 };


				if (args[0].StartsWith("-mcadpcm"))
				{

					string original = args[1];

					// An .xwm input is decoded to a .wav with the same base name, and a .wav input
					// skips this step. The extension comparison is case-sensitive, so ".XWM" is
					// not decoded.
					if (Path.GetExtension(original) == ".xwm")
					{
						//Decode .xwm
						Process decoderxwm = new Process();
						ProcessStartInfo startInfodecoderxwm = new ProcessStartInfo();
						startInfodecoderxwm.UseShellExecute = false;
						startInfodecoderxwm.CreateNoWindow = true;
						startInfodecoderxwm.FileName = AppDomain.CurrentDomain.BaseDirectory + "xWMAEncode.exe";
						// The output name replaces the last three characters of the input with
						// "wav", so C:\a\line.xwm becomes C:\a\line.wav. Every derived name below
						// uses the same method, so the code expects a three-letter extension.
						startInfodecoderxwm.Arguments = "\"" + original + "\" \"" + original.Remove(original.Length - 3) + "wav" + "\"";
						decoderxwm.StartInfo = startInfodecoderxwm;
						decoderxwm.Start();
						decoderxwm.WaitForExit();
					}

					Process p = new Process();
					ProcessStartInfo startInfo = new ProcessStartInfo();
					startInfo.UseShellExecute = false;
					startInfo.CreateNoWindow = true;
					startInfo.FileName = AppDomain.CurrentDomain.BaseDirectory + "VGAudioCli.exe";
					// VGAudioCli.exe gets the same path as input and output, so the .wav is
					// rewritten in place before its header is read. WaitForExit ensures the tool
					// has finished with the file first.
					startInfo.Arguments = "\"" + original.Remove(original.Length - 3) + "wav" + "\" \"" + original.Remove(original.Length - 3) + "wav" + "\"";
					p.StartInfo = startInfo;
					p.Start();
					p.WaitForExit();

					//Get Channels
					int channels;
					using (BinaryReader reader = new BinaryReader(File.OpenRead(original.Remove(original.Length - 3) + "wav")))
					{
						// Offset 22 is the NumChannels field of a standard RIFF WAVE header. Only
						// its low byte is read, which covers the counts handled here. The using
						// block closes the file before the tools and deletes below touch it again.
						reader.BaseStream.Position = 22;
						channels = reader.ReadByte();
						reader.Close();
					}

					// Mono path: the code makes one DSP stream, renames it to .adpcm and wraps it
					// in a 12-byte header.
					if (channels == 1)
					{
						ProcessStartInfo startInfo2 = new ProcessStartInfo();
						startInfo2.UseShellExecute = false;
						startInfo2.CreateNoWindow = true;
						startInfo2.FileName = AppDomain.CurrentDomain.BaseDirectory + "VGAudioCli.exe";
						startInfo2.Arguments = "\"" + original.Remove(original.Length - 3) + "wav" + "\" \"" + original.Remove(original.Length - 3) + "dsp" + "\"";
						// The Process object p is reused with new start info. It is only started
						// again after the previous run has exited.
						p.StartInfo = startInfo2;
						p.Start();
						p.WaitForExit();

						byte[] bytes = File.ReadAllBytes(original.Remove(original.Length - 3) + "dsp");
						// Swaps the byte order of the first 0x60 bytes of the DSP file, one field
						// at a time: seven 4-byte fields at 0x00–0x1B, then thirty-four 2-byte
						// fields at 0x1C–0x5F. A file shorter than 0x60 bytes makes ReverseBytes
						// throw, and the outer catch handles that.
						ReverseBytes(bytes, 0x00, 4);
						ReverseBytes(bytes, 0x04, 4);
						ReverseBytes(bytes, 0x08, 4);
						ReverseBytes(bytes, 0x0C, 4);
						ReverseBytes(bytes, 0x10, 4);
						ReverseBytes(bytes, 0x14, 4);
						ReverseBytes(bytes, 0x18, 4);
						ReverseBytes(bytes, 0x1C, 2);
						ReverseBytes(bytes, 0x1E, 2);
						ReverseBytes(bytes, 0x20, 2);
						ReverseBytes(bytes, 0x22, 2);
						ReverseBytes(bytes, 0x24, 2);
						ReverseBytes(bytes, 0x26, 2);
						ReverseBytes(bytes, 0x28, 2);
						ReverseBytes(bytes, 0x2A, 2);
						ReverseBytes(bytes, 0x2C, 2);
						ReverseBytes(bytes, 0x2E, 2);
						ReverseBytes(bytes, 0x30, 2);
						ReverseBytes(bytes, 0x32, 2);
						ReverseBytes(bytes, 0x34, 2);
						ReverseBytes(bytes, 0x36, 2);
						ReverseBytes(bytes, 0x38, 2);
						ReverseBytes(bytes, 0x3A, 2);
						ReverseBytes(bytes, 0x3C, 2);
						ReverseBytes(bytes, 0x3E, 2);
						ReverseBytes(bytes, 0x40, 2);
						ReverseBytes(bytes, 0x42, 2);
						ReverseBytes(bytes, 0x44, 2);
						ReverseBytes(bytes, 0x46, 2);
						ReverseBytes(bytes, 0x48, 2);
						ReverseBytes(bytes, 0x4A, 2);
						ReverseBytes(bytes, 0x4C, 2);
						ReverseBytes(bytes, 0x4E, 2);
						ReverseBytes(bytes, 0x50, 2);
						ReverseBytes(bytes, 0x52, 2);
						ReverseBytes(bytes, 0x54, 2);
						ReverseBytes(bytes, 0x56, 2);
						ReverseBytes(bytes, 0x58, 2);
						ReverseBytes(bytes, 0x5A, 2);
						ReverseBytes(bytes, 0x5C, 2);
						ReverseBytes(bytes, 0x5E, 2);

						File.WriteAllBytes(original.Remove(original.Length - 3) + "dsp", bytes);

						// File.Move throws if the .adpcm name already exists. A leftover file from
						// an earlier run therefore stops the conversion before any container is
						// written.
						File.Move(original.Remove(original.Length - 3) + "dsp", original.Remove(original.Length - 3) + "adpcm");

						// The stored length is the size of the whole .adpcm file, including the
						// swapped first 0x60 bytes.
						int adpcmlength = File.ReadAllBytes(original.Remove(original.Length - 3) + "adpcm").Length;

						// The container is built with one FileMode.Create write and then
						// FileMode.Append writes, so the Create step must stay first because it
						// truncates any existing .mcadpcm. BitConverter.GetBytes uses the
						// machine's byte order, which on little-endian machines matches the
						// literal arrays. Example: a 4000-byte .adpcm gives 01 00 00 00, 0C 00 00
						// 00, A0 0F 00 00, followed by the 4000 data bytes.
						using (var stream = new FileStream(@original.Remove(original.Length - 3) + "mcadpcm", FileMode.Create, FileAccess.Write))
						{
							stream.Write(BitConverter.GetBytes(channels), 0, BitConverter.GetBytes(channels).Length);
						}
						using (var stream = new FileStream(@original.Remove(original.Length - 3) + "mcadpcm", FileMode.Append))
						{
							stream.Write(wavheader, 0, wavheader.Length);
						}
						using (var stream = new FileStream(@original.Remove(original.Length - 3) + "mcadpcm", FileMode.Append))
						{
							stream.Write(BitConverter.GetBytes(adpcmlength), 0, BitConverter.GetBytes(adpcmlength).Length);
						}
						using (var stream = new FileStream(@original.Remove(original.Length - 3) + "mcadpcm", FileMode.Append))
						{
							stream.Write(File.ReadAllBytes(original.Remove(original.Length - 3) + "adpcm"), 0, File.ReadAllBytes(original.Remove(original.Length - 3) + "adpcm").Length);
						}

						try
						{
							// Cleanup errors are ignored. For a .wav input, the "wav" path deleted
							// here is the input itself. File.Delete does nothing when no .xwm
							// exists.
							File.Delete(original.Remove(original.Length - 3) + "adpcm");
							File.Delete(original.Remove(original.Length - 3) + "wav");
							File.Delete(original.Remove(original.Length - 3) + "xwm");

						}
						catch { }
					}

					// Stereo path: each channel is split out and encoded to its own DSP stream.
					// Both streams are stored back to back behind a 20-byte header.
					if (channels == 2)
					{
						//Split 2 Channel WAV to 2 wavs
						void ShowProgress(double value) { Console.Write(""); }
						// ShowProgress writes nothing, so the splitter shows no progress.
						WavFileSplitter splitter = new WavFileSplitter(ShowProgress);
						// The second argument is the input's directory plus "error". The later
						// steps expect the split files at that prefix, followed by the input's
						// file name without its extension and then .CH01.wav or .CH02.wav. For
						// C:\a\line.xwm that gives C:\a\errorline.CH01.wav.
						splitter.SplitWavFile(original.Remove(original.Length - 3) + "wav", Path.GetDirectoryName(original) + "\\" + "error", CancellationToken.None);

						try
						{
							// The combined stereo .wav is no longer needed once it has been split.
							// For a .wav input this deletes the input.
							File.Delete(original.Remove(original.Length - 3) + "wav");
						}
						catch { }

						//VGCLI CH1 WAV to DSP-ADPCM
						ProcessStartInfo startInfo2 = new ProcessStartInfo();
						startInfo2.UseShellExecute = false;
						startInfo2.CreateNoWindow = true;
						startInfo2.FileName = AppDomain.CurrentDomain.BaseDirectory + "VGAudioCli.exe";
						// Channel 1 is encoded to <base>.dsp, the same name the mono path uses.
						startInfo2.Arguments = "\"" + Path.GetDirectoryName(original) + "\\" + "error" + Path.GetFileName(original).Remove(Path.GetFileName(original).Length - 4) + ".CH01.wav" + "\" \"" + original.Remove(original.Length - 3) + "dsp" + "\"";
						p.StartInfo = startInfo2;
						p.Start();
						p.WaitForExit();

						//VGCLI CH2 WAV to DSP-ADPCM
						ProcessStartInfo startInfo3 = new ProcessStartInfo();
						startInfo3.UseShellExecute = false;
						startInfo3.CreateNoWindow = true;
						startInfo3.FileName = AppDomain.CurrentDomain.BaseDirectory + "VGAudioCli.exe";
						// Channel 2 goes to a separate name. Remove(Length - 4) drops the dot and
						// the extension, so C:\a\line.xwm gives C:\a\line_2.dsp.
						startInfo3.Arguments = "\"" + Path.GetDirectoryName(original) + "\\" + "error" + Path.GetFileName(original).Remove(Path.GetFileName(original).Length - 4) + ".CH02.wav" + "\" \"" + original.Remove(original.Length - 4) + "_2" + ".dsp" + "\"";
						p.StartInfo = startInfo3;
						p.Start();
						p.WaitForExit();

						// Channel 1's file gets the same 0x60-byte swap as the mono path and is
						// then renamed to .adpcm.
						byte[] bytes = File.ReadAllBytes(original.Remove(original.Length - 3) + "dsp");
						ReverseBytes(bytes, 0x00, 4);
						ReverseBytes(bytes, 0x04, 4);
						ReverseBytes(bytes, 0x08, 4);
						ReverseBytes(bytes, 0x0C, 4);
						ReverseBytes(bytes, 0x10, 4);
						ReverseBytes(bytes, 0x14, 4);
						ReverseBytes(bytes, 0x18, 4);
						ReverseBytes(bytes, 0x1C, 2);
						ReverseBytes(bytes, 0x1E, 2);
						ReverseBytes(bytes, 0x20, 2);
						ReverseBytes(bytes, 0x22, 2);
						ReverseBytes(bytes, 0x24, 2);
						ReverseBytes(bytes, 0x26, 2);
						ReverseBytes(bytes, 0x28, 2);
						ReverseBytes(bytes, 0x2A, 2);
						ReverseBytes(bytes, 0x2C, 2);
						ReverseBytes(bytes, 0x2E, 2);
						ReverseBytes(bytes, 0x30, 2);
						ReverseBytes(bytes, 0x32, 2);
						ReverseBytes(bytes, 0x34, 2);
						ReverseBytes(bytes, 0x36, 2);
						ReverseBytes(bytes, 0x38, 2);
						ReverseBytes(bytes, 0x3A, 2);
						ReverseBytes(bytes, 0x3C, 2);
						ReverseBytes(bytes, 0x3E, 2);
						ReverseBytes(bytes, 0x40, 2);
						ReverseBytes(bytes, 0x42, 2);
						ReverseBytes(bytes, 0x44, 2);
						ReverseBytes(bytes, 0x46, 2);
						ReverseBytes(bytes, 0x48, 2);
						ReverseBytes(bytes, 0x4A, 2);
						ReverseBytes(bytes, 0x4C, 2);
						ReverseBytes(bytes, 0x4E, 2);
						ReverseBytes(bytes, 0x50, 2);
						ReverseBytes(bytes, 0x52, 2);
						ReverseBytes(bytes, 0x54, 2);
						ReverseBytes(bytes, 0x56, 2);
						ReverseBytes(bytes, 0x58, 2);
						ReverseBytes(bytes, 0x5A, 2);
						ReverseBytes(bytes, 0x5C, 2);
						ReverseBytes(bytes, 0x5E, 2);

						File.WriteAllBytes(original.Remove(original.Length - 3) + "dsp", bytes);

						File.Move(original.Remove(original.Length - 3) + "dsp", original.Remove(original.Length - 3) + "adpcm");

						// Channel 2's file gets the identical swap and is then renamed to
						// <base>_2.adpcm.
						byte[] bytes2 = File.ReadAllBytes(original.Remove(original.Length - 4) + "_2" + ".dsp");
						ReverseBytes(bytes2, 0x00, 4);
						ReverseBytes(bytes2, 0x04, 4);
						ReverseBytes(bytes2, 0x08, 4);
						ReverseBytes(bytes2, 0x0C, 4);
						ReverseBytes(bytes2, 0x10, 4);
						ReverseBytes(bytes2, 0x14, 4);
						ReverseBytes(bytes2, 0x18, 4);
						ReverseBytes(bytes2, 0x1C, 2);
						ReverseBytes(bytes2, 0x1E, 2);
						ReverseBytes(bytes2, 0x20, 2);
						ReverseBytes(bytes2, 0x22, 2);
						ReverseBytes(bytes2, 0x24, 2);
						ReverseBytes(bytes2, 0x26, 2);
						ReverseBytes(bytes2, 0x28, 2);
						ReverseBytes(bytes2, 0x2A, 2);
						ReverseBytes(bytes2, 0x2C, 2);
						ReverseBytes(bytes2, 0x2E, 2);
						ReverseBytes(bytes2, 0x30, 2);
						ReverseBytes(bytes2, 0x32, 2);
						ReverseBytes(bytes2, 0x34, 2);
						ReverseBytes(bytes2, 0x36, 2);
						ReverseBytes(bytes2, 0x38, 2);
						ReverseBytes(bytes2, 0x3A, 2);
						ReverseBytes(bytes2, 0x3C, 2);
						ReverseBytes(bytes2, 0x3E, 2);
						ReverseBytes(bytes2, 0x40, 2);
						ReverseBytes(bytes2, 0x42, 2);
						ReverseBytes(bytes2, 0x44, 2);
						ReverseBytes(bytes2, 0x46, 2);
						ReverseBytes(bytes2, 0x48, 2);
						ReverseBytes(bytes2, 0x4A, 2);
						ReverseBytes(bytes2, 0x4C, 2);
						ReverseBytes(bytes2, 0x4E, 2);
						ReverseBytes(bytes2, 0x50, 2);
						ReverseBytes(bytes2, 0x52, 2);
						ReverseBytes(bytes2, 0x54, 2);
						ReverseBytes(bytes2, 0x56, 2);
						ReverseBytes(bytes2, 0x58, 2);
						ReverseBytes(bytes2, 0x5A, 2);
						ReverseBytes(bytes2, 0x5C, 2);
						ReverseBytes(bytes2, 0x5E, 2);

						File.WriteAllBytes(original.Remove(original.Length - 4) + "_2" + ".dsp", bytes2);

						File.Move(original.Remove(original.Length - 4) + "_2" + ".dsp", original.Remove(original.Length - 4) + "_2" + ".adpcm");

						try
						{
							// The split channel .wav files are removed once both DSP files have
							// been swapped and renamed.
							File.Delete(Path.GetDirectoryName(original) + "\\" + "error" + Path.GetFileName(original).Remove(Path.GetFileName(original).Length - 4) + ".CH01.wav");
							File.Delete(Path.GetDirectoryName(original) + "\\" + "error" + Path.GetFileName(original).Remove(Path.GetFileName(original).Length - 4) + ".CH02.wav");
						}
						catch { }

						// Both lengths come from the final .adpcm files, after the swap and
						// rename.
						int adpcmlength = File.ReadAllBytes(original.Remove(original.Length - 3) + "adpcm").Length;
						int adpcmlength2 = File.ReadAllBytes(original.Remove(original.Length - 4) + "_2" + ".adpcm").Length;

						// Header layout: channel count 2, then 20, channel 1 length, channel 2
						// offset and channel 2 length, followed by channel 1's bytes and then
						// channel 2's bytes.
						using (var stream = new FileStream(@original.Remove(original.Length - 3) + "mcadpcm", FileMode.Create, FileAccess.Write))
						{
							stream.Write(BitConverter.GetBytes(channels), 0, BitConverter.GetBytes(channels).Length);
						}
						using (var stream = new FileStream(@original.Remove(original.Length - 3) + "mcadpcm", FileMode.Append))
						{
							stream.Write(wavheader2, 0, wavheader2.Length);
						}
						using (var stream = new FileStream(@original.Remove(original.Length - 3) + "mcadpcm", FileMode.Append))
						{
							stream.Write(BitConverter.GetBytes(adpcmlength), 0, BitConverter.GetBytes(adpcmlength).Length);
						}
						// Channel 2 starts right after the 20-byte header and channel 1's data, so
						// a 3000-byte first channel gives 3020. The code rereads the file instead
						// of using adpcmlength, but the value is the same.
						int mcadpcmsectionoffset = File.ReadAllBytes(original.Remove(original.Length - 3) + "adpcm").Length + 20;
						using (var stream = new FileStream(@original.Remove(original.Length - 3) + "mcadpcm", FileMode.Append))
						{
							stream.Write(BitConverter.GetBytes(mcadpcmsectionoffset), 0, BitConverter.GetBytes(mcadpcmsectionoffset).Length);
						}
						using (var stream = new FileStream(@original.Remove(original.Length - 3) + "mcadpcm", FileMode.Append))
						{
							stream.Write(BitConverter.GetBytes(adpcmlength2), 0, BitConverter.GetBytes(adpcmlength2).Length);
						}
						using (var stream = new FileStream(@original.Remove(original.Length - 3) + "mcadpcm", FileMode.Append))
						{
							stream.Write(File.ReadAllBytes(original.Remove(original.Length - 3) + "adpcm"), 0, File.ReadAllBytes(original.Remove(original.Length - 3) + "adpcm").Length);
						}
						using (var stream = new FileStream(@original.Remove(original.Length - 3) + "mcadpcm", FileMode.Append))
						{
							stream.Write(File.ReadAllBytes(original.Remove(original.Length - 4) + "_2" + ".adpcm"), 0, File.ReadAllBytes(original.Remove(original.Length - 4) + "_2" + ".adpcm").Length);
						}

						try
						{
							File.Delete(original.Remove(original.Length - 3) + "adpcm");
							File.Delete(original.Remove(original.Length - 4) + "_2" + ".adpcm");
							// Deletes the input itself. For an .xwm input, the decoded .wav was
							// already removed after splitting.
							File.Delete(original);
						}
						catch { }
					}

					// Three or more channels only print a message: no container is written, and a
					// .wav decoded from an .xwm stays on disk. A count of 0 matches no branch and
					// does nothing.
					if (channels >= 3)
					{
						Console.WriteLine("ERROR: The audio file \"" + original + "\" appears to have more than 3 channels, currently 3 channel wavs are not supported. To fix this please lower the channels to 1 (mono) or 2 (stereo).");
					}
				}




				// Same decode, rewrite and channel read as the mcadpcm mode, but the .wav data is
				// stored directly, with no DSP encoding or byte swap.
				if (args[0].StartsWith("-mcwav"))
				{

					string original = args[1];

					if (Path.GetExtension(original) == ".xwm")
					{
						//Decode .xwm
						Process decoderxwm = new Process();
						ProcessStartInfo startInfodecoderxwm = new ProcessStartInfo();
						startInfodecoderxwm.UseShellExecute = false;
						startInfodecoderxwm.CreateNoWindow = true;
						startInfodecoderxwm.FileName = AppDomain.CurrentDomain.BaseDirectory + "xWMAEncode.exe";
						startInfodecoderxwm.Arguments = "\"" + original + "\" \"" + original.Remove(original.Length - 3) + "wav" + "\"";
						decoderxwm.StartInfo = startInfodecoderxwm;
						decoderxwm.Start();
						decoderxwm.WaitForExit();
					}

					Process p = new Process();
					ProcessStartInfo startInfo = new ProcessStartInfo();
					startInfo.UseShellExecute = false;
					startInfo.CreateNoWindow = true;
					startInfo.FileName = AppDomain.CurrentDomain.BaseDirectory + "VGAudioCli.exe";
					startInfo.Arguments = "\"" + original.Remove(original.Length - 3) + "wav" + "\" \"" + original.Remove(original.Length - 3) + "wav" + "\"";
					p.StartInfo = startInfo;
					p.Start();
					p.WaitForExit();

					//Get Channels
					int channels;
					using (BinaryReader reader = new BinaryReader(File.OpenRead(original.Remove(original.Length - 3) + "wav")))
					{
						reader.BaseStream.Position = 22;
						channels = reader.ReadByte();
						reader.Close();
					}


					// Mono mcwav: the length field is the size of the whole .wav file, and the
					// whole file is appended as the data.
					if (channels == 1)
					{

						int wavmcwavlength = File.ReadAllBytes(original.Remove(original.Length - 3) + "wav").Length;

						// Uses Create followed by Appends, as in the mcadpcm mode. For example, a
						// 50,000-byte .wav gives header ints 1, 12 and 50000, followed by the
						// file.
						using (var stream = new FileStream(@original.Remove(original.Length - 3) + "mcwav", FileMode.Create, FileAccess.Write))
						{
							stream.Write(BitConverter.GetBytes(channels), 0, BitConverter.GetBytes(channels).Length);
						}
						using (var stream = new FileStream(@original.Remove(original.Length - 3) + "mcwav", FileMode.Append))
						{
							stream.Write(wavheader, 0, wavheader.Length);
						}
						using (var stream = new FileStream(@original.Remove(original.Length - 3) + "mcwav", FileMode.Append))
						{
							stream.Write(BitConverter.GetBytes(wavmcwavlength), 0, BitConverter.GetBytes(wavmcwavlength).Length);
						}
						using (var stream = new FileStream(@original.Remove(original.Length - 3) + "mcwav", FileMode.Append))
						{
							stream.Write(File.ReadAllBytes(original.Remove(original.Length - 3) + "wav"), 0, File.ReadAllBytes(original.Remove(original.Length - 3) + "wav").Length);
						}

						try
						{
							// Removes the intermediate .wav, which is the input itself when the
							// input was a .wav, and any .xwm with the same base name.
							File.Delete(original.Remove(original.Length - 3) + "wav");
							File.Delete(original.Remove(original.Length - 3) + "xwm");

						}
						catch { }
					}

					if (channels == 2)
					{
						//Split 2 Channel WAV to 2 wavs
						void ShowProgress(double value) { Console.Write(""); }
						// Unlike the mcadpcm mode, a split failure here is printed and Main
						// returns at once, which leaves the combined .wav on disk.
						try
						{
							WavFileSplitter splitter = new WavFileSplitter(ShowProgress);
							splitter.SplitWavFile(original.Remove(original.Length - 3) + "wav", Path.GetDirectoryName(original) + "\\" + "error", CancellationToken.None);
						}
						catch (Exception e)
						{
							Console.WriteLine(e.Message);
							Console.WriteLine(e.StackTrace);
							return;
						}

						try
						{
							File.Delete(original.Remove(original.Length - 3) + "wav");
						}
						catch { }

						// The sizes of the two split .wav files become the header's length fields,
						// and the files themselves are appended as the data.
						int wavmcwavlength = File.ReadAllBytes(Path.GetDirectoryName(original) + "\\" + "error" + Path.GetFileName(original).Remove(Path.GetFileName(original).Length - 4) + ".CH01.wav").Length;
						int wavmcwavlength2 = File.ReadAllBytes(Path.GetDirectoryName(original) + "\\" + "error" + Path.GetFileName(original).Remove(Path.GetFileName(original).Length - 4) + ".CH02.wav").Length;

						using (var stream = new FileStream(@original.Remove(original.Length - 3) + "mcwav", FileMode.Create, FileAccess.Write))
						{
							stream.Write(BitConverter.GetBytes(channels), 0, BitConverter.GetBytes(channels).Length);
						}
						using (var stream = new FileStream(@original.Remove(original.Length - 3) + "mcwav", FileMode.Append))
						{
							stream.Write(wavheader2, 0, wavheader2.Length);
						}
						using (var stream = new FileStream(@original.Remove(original.Length - 3) + "mcwav", FileMode.Append))
						{
							stream.Write(BitConverter.GetBytes(wavmcwavlength), 0, BitConverter.GetBytes(wavmcwavlength).Length);
						}
						// Channel 2's offset is the 20-byte header plus channel 1's length, for
						// example 40,044 + 20 = 40,064.
						int mcwavsectionoffset = File.ReadAllBytes(Path.GetDirectoryName(original) + "\\" + "error" + Path.GetFileName(original).Remove(Path.GetFileName(original).Length - 4) + ".CH01.wav").Length + 20;
						using (var stream = new FileStream(@original.Remove(original.Length - 3) + "mcwav", FileMode.Append))
						{
							stream.Write(BitConverter.GetBytes(mcwavsectionoffset), 0, BitConverter.GetBytes(mcwavsectionoffset).Length);
						}
						using (var stream = new FileStream(@original.Remove(original.Length - 3) + "mcwav", FileMode.Append))
						{
							stream.Write(BitConverter.GetBytes(wavmcwavlength2), 0, BitConverter.GetBytes(wavmcwavlength2).Length);
						}
						using (var stream = new FileStream(@original.Remove(original.Length - 3) + "mcwav", FileMode.Append))
						{
							stream.Write(File.ReadAllBytes(Path.GetDirectoryName(original) + "\\" + "error" + Path.GetFileName(original).Remove(Path.GetFileName(original).Length - 4) + ".CH01.wav"), 0, File.ReadAllBytes(Path.GetDirectoryName(original) + "\\" + "error" + Path.GetFileName(original).Remove(Path.GetFileName(original).Length - 4) + ".CH01.wav").Length);
						}
						using (var stream = new FileStream(@original.Remove(original.Length - 3) + "mcwav", FileMode.Append))
						{
							stream.Write(File.ReadAllBytes(Path.GetDirectoryName(original) + "\\" + "error" + Path.GetFileName(original).Remove(Path.GetFileName(original).Length - 4) + ".CH02.wav"), 0, File.ReadAllBytes(Path.GetDirectoryName(original) + "\\" + "error" + Path.GetFileName(original).Remove(Path.GetFileName(original).Length - 4) + ".CH02.wav").Length);
						}

						try
						{
							File.Delete(Path.GetDirectoryName(original) + "\\" + "error" + Path.GetFileName(original).Remove(Path.GetFileName(original).Length - 4) + ".CH01.wav");
							File.Delete(Path.GetDirectoryName(original) + "\\" + "error" + Path.GetFileName(original).Remove(Path.GetFileName(original).Length - 4) + ".CH02.wav");
							// Deletes the split files and then the input. For a .wav input the
							// input was already deleted after splitting, and File.Delete accepts a
							// missing file.
							File.Delete(original);
						}
						catch { }
					}

					// As in the mcadpcm mode, three or more channels only print a message.
					if (channels >= 3)
					{
						Console.WriteLine("ERROR: The audio file \"" + original + "\" appears to have more than 3 channels, currently 3 channel wavs are not supported. To fix this please lower the channels to 1 (mono) or 2 (stereo).");
					}
				}


				// Accepted as a mode, but it only prints a notice.
				if (args[0].StartsWith("-fuz"))
				{
					Console.WriteLine("Not Implemented");
				}


				// Prints the usage text.
				if (args[0] == "-help")
				{
					Console.WriteLine("Skyrim NX Audio/Voice Dialog Converter Beta v1.2.1" + Environment.NewLine + Environment.NewLine + "Usage: \"Skyim NX Audio-Voice Dialog Converter.exe -<format> <inputaudio>\"" + Environment.NewLine + Environment.NewLine + "Acceptable Formats:" + Environment.NewLine + "mcadpcm" + Environment.NewLine + "mcwav" + Environment.NewLine + Environment.NewLine + "Acceptable Input Audio:" + Environment.NewLine + "wav" + Environment.NewLine + "xwm");
				}
				// Prints the credits list.
				if (args[0] == "-credits")
				{
					Console.WriteLine("Skyrim NX Audio/Voice Dialog Converter Beta v1.2.1 Credits:" + Environment.NewLine + Environment.NewLine + "Robin Vale - Coded \"Skyim NX Audio-Voice Dialog Converter.exe\" and researched mcwav/mcadpcm/fuz file formats." + Environment.NewLine + Environment.NewLine + "Casey Lund - Documenting the mcwav/mcadpcm header." + Environment.NewLine + Environment.NewLine + "Morgan Hale - Providing easy code to split channels in a wav." + Environment.NewLine + Environment.NewLine + "Taylor Quinn - Coded \"VGAudioCli.exe\" which is used to convert wav into dsp-adpcm.");
				}
			}
			catch (Exception e)
			{
				// Reached for any exception from the modes above. Examples are an
				// IndexOutOfRangeException when args is shorter than the mode reads, a tool that
				// fails to start, or a file expected from an earlier step that is missing.
				Console.WriteLine("Unkown Error");
				Console.WriteLine(e.Message);
				Console.WriteLine(e.StackTrace);
			}
		}

		/// <summary>
		/// Reverses count bytes of array in place, starting at startIndex, which flips one
		/// multi-byte field between big-endian and little-endian order. It copies the range
		/// backwards into a buffer and then writes the buffer back, so 00 00 1F 40 at startIndex 0
		/// with count 4 becomes 40 1F 00 00. A range past the end of the array throws
		/// IndexOutOfRangeException, and a count of 0 leaves the array unchanged.
		/// </summary>
		public static void ReverseBytes(byte[] array, int startIndex, int count)
		{
			byte[] buffer = new byte[count];

			// buffer[0] takes the last byte of the range, array[startIndex + count - 1], so the
			// buffer holds the field in reverse order.
			for (int i = 0; i < count; i++)
				buffer[i] = array[(startIndex + count) - i - 1];

			// Only the bytes from startIndex to startIndex + count - 1 are overwritten, and the
			// rest of the array is untouched.
			for (int i = 0; i < count; i++)
				array[startIndex + i] = buffer[i];
		}
	}
}
