// Stand-in for the OCR Windows service "OCRService", which holds the OCR engine and can't be had here.
// It serves OCRHandler over .NET remoting as ipc://localhost:9090/RemoteObject.rem, as the real one does,
// and reads each image with tesseract. Run it in the web service's working directory: the file names it gets are relative.
using System;
using System.Collections;
using System.Diagnostics;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Threading;
using OCRServerSharedClass;

namespace OCRService
{
    public class TesseractOCRHandler : OCRHandler
    {
        public override string RunOCR(string fileName, bool isCompressed, int languageId, string activationCode,
            bool isRtoL, bool isVertical, bool isTableMode, int compressionVersion)
        {
            string text, error;
            Tesseract(fileName, out text, out error);
            return text;
        }

        public override string RunOCR_V2(string fileName, bool isCompressed, int languageId, string activationCode,
            bool isRtoL, bool isVertical, bool isTableMode, int compressionVersion)
        {
            string text, error;
            int exitCode = Tesseract(fileName, out text, out error);
            return exitCode == 0 ? "OK\n" + text : "ERROR_OCR_FAILED " + exitCode + "\n" + error;
        }

        // Runs tesseract on the file and returns its exit code, with the text it printed and its error text.
        private static int Tesseract(string fileName, out string text, out string error)
        {
            var start = new ProcessStartInfo("tesseract", "\"" + fileName + "\" stdout")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            using (Process tesseract = Process.Start(start))
            {
                var errorText = tesseract.StandardError.ReadToEndAsync();
                text = tesseract.StandardOutput.ReadToEnd().Trim();
                error = errorText.Result.Trim();
                tesseract.WaitForExit();
                return tesseract.ExitCode;
            }
        }
    }

    public static class Program
    {
        public static void Main()
        {
            IDictionary properties = new Hashtable();
            properties["portName"] = "localhost:9090";
            ChannelServices.RegisterChannel(new IpcChannel(properties, null, null), false);
            RemotingConfiguration.RegisterWellKnownServiceType(typeof(TesseractOCRHandler), "RemoteObject.rem", WellKnownObjectMode.Singleton);
            Console.WriteLine("OCRService listens at ipc://localhost:9090/RemoteObject.rem");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
