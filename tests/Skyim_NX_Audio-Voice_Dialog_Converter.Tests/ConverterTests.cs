using System.Diagnostics;
using System.Reflection;
using Xunit;

public class ConverterTests
{
	static readonly string Converter = typeof(ConverterTests).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == "Converter").Value!;

	static string Run(params string[] args)
	{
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

	[Theory]
	[InlineData("Usage: \"Skyim NX Audio-Voice Dialog Converter.exe -<format> <inputaudio>\"", "-help")]
	[InlineData("Taylor Quinn - Coded \"VGAudioCli.exe\"", "-credits")]
	[InlineData("Unkown Error")]
	public void PrintsTextOfItsArgument(string expected, params string[] args)
	{
		Assert.Contains(expected, Run(args));
	}
}
