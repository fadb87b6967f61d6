// Stands in for Microsoft's xWMAEncode: "xWMAEncode.exe <in>.xwm <out>.wav" hands the decode on to Debian's ffmpeg.
using System.Diagnostics;

namespace xWMAEncode
{
	class Program
	{
		static int Main(string[] args)
		{
			Process ffmpeg = new Process();
			ProcessStartInfo startInfo = new ProcessStartInfo();
			startInfo.UseShellExecute = false;
			startInfo.FileName = "ffmpeg";
			startInfo.Arguments = "-nostdin -y -v error -i \"" + args[0] + "\" \"" + args[1] + "\"";
			ffmpeg.StartInfo = startInfo;
			ffmpeg.Start();
			ffmpeg.WaitForExit();
			return ffmpeg.ExitCode;
		}
	}
}
