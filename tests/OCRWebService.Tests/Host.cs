using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Xml.Linq;
using Xunit;

namespace OCRWebService.Tests
{
    // Runs stubs/start --no-build in a new working directory for the tests, and calls the service by SOAP as a scanner does.
    public sealed class Host : IDisposable
    {
        public static readonly XNamespace Ns = "http://cloud.ocr.example/";
        public static readonly string Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../.."));
        public readonly string RunDir = Directory.CreateTempSubdirectory("ocrws").FullName;
        public readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromMinutes(2) };
        private readonly Process start;
        private Process ocrService;

        public Host()
        {
            var info = new ProcessStartInfo("bash", $"\"{Root}/stubs/start\" --no-build") { RedirectStandardOutput = true };
            info.Environment["OCR_RUN_DIR"] = RunDir;
            start = Process.Start(info);
            string line;
            while ((line = start.StandardOutput.ReadLine()) != null && !line.StartsWith("OCR web service at")) { }
            if (line == null)
                throw new InvalidOperationException("stubs/start stopped; see " + RunDir);
        }

        public XElement Call(string method, params (string Name, object Value)[] args)
        {
            XNamespace soap = "http://schemas.xmlsoap.org/soap/envelope/";
            var envelope = new XElement(soap + "Envelope", new XElement(soap + "Body",
                new XElement(Ns + method, args.Select(a => new XElement(Ns + a.Name, a.Value)))));
            var request = new HttpRequestMessage(HttpMethod.Post, "http://127.0.0.1:8080/OCRWebServiceMain.asmx")
            {
                Content = new StringContent(envelope.ToString(), Encoding.UTF8, "text/xml")
            };
            request.Headers.Add("SOAPAction", $"\"{Ns}{method}\"");
            HttpResponseMessage response = Http.Send(request);
            string text = response.Content.ReadAsStringAsync().Result;
            Assert.True(response.IsSuccessStatusCode, text);
            return XDocument.Parse(text).Descendants(Ns + method + "Result").Single();
        }

        public void StopOcrService()
        {
            Process ocr = Process.GetProcessById(int.Parse(File.ReadAllText(Path.Combine(RunDir, "ocrservice.pid"))));
            ocr.Kill();
            ocr.WaitForExit();
        }

        public void StartOcrService()
        {
            ocrService = Process.Start(new ProcessStartInfo("mono", $"\"{Root}/stubs/OCRService/bin/OCRService.exe\"")
            {
                WorkingDirectory = RunDir,
                RedirectStandardOutput = true
            });
            ocrService.StandardOutput.ReadLine();
        }

        public void Dispose()
        {
            ocrService?.Kill();
            Process.Start("kill", start.Id.ToString()).WaitForExit();
            start.WaitForExit();
            Directory.Delete(RunDir, true);
        }
    }
}
