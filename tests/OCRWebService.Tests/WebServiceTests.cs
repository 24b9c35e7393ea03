using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Xml.Linq;
using Xunit;

namespace OCRWebService.Tests
{
    public class WebServiceTests : IClassFixture<Host>
    {
        private static readonly byte[] Image = File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "words.png"));
        private const string Words = "HELLO & SCANNER";
        private readonly Host host;

        public WebServiceTests(Host host)
        {
            this.host = host;
        }

        private string RunOcr(string method, byte[] image)
        {
            return host.Call(method, ("bmpFileBytesBase64", Convert.ToBase64String(image)), ("isCompressed", false), ("languageId", 220)).Value;
        }

        [Fact]
        public void GetServiceVersionAnswersTheSettingsOfWebConfig()
        {
            var settings = XDocument.Load(Path.Combine(Host.Root, "src/Web.config")).Descendants("setting").ToList();
            XElement version = host.Call("GetServiceVersion");

            Assert.Equal(4, settings.Count);
            foreach (XElement setting in settings)
                Assert.Equal(setting.Element("value").Value, version.Element(Host.Ns + setting.Attribute("name").Value).Value);
        }

        [Fact]
        public void GetTokenIssuesTheSha1OfDeviceAndScannerThatIsvalidtokenAccepts()
        {
            string hex = Convert.ToHexStringLower(SHA1.HashData(Encoding.UTF8.GetBytes("dev1sc1")));
            string token = $"{hex[..8]}-{hex[8..12]}-{hex[12..16]}-{hex[16..20]}-{hex[20..32]}";

            Assert.Equal($"<GetToken><STATUS>OK</STATUS><RESULT>{token}</RESULT></GetToken>",
                host.Call("GetToken", ("deviceId", "dev1"), ("scannerId", "sc1")).Value);
            Assert.Equal("1", host.Call("isvalidtoken", ("deviceid", token)).Value);
        }

        [Fact]
        public void IsvalidtokenRefusesAStringThatIsNotAToken()
        {
            Assert.Equal("0", host.Call("isvalidtoken", ("deviceid", "not-a-token")).Value);
        }

        [Fact]
        public void GetToken_V111AnswersV111()
        {
            Assert.Equal("V111", host.Call("GetToken_V111", ("deviceId", "dev1"), ("scannerId", "sc1"), ("version", 1), ("minor", 1.1)).Value);
        }

        [Fact]
        public void RunOCRAnswersTheWordsWithTheProcessingTimeAndLeavesOnlyItsOutputFile()
        {
            string[] files = Directory.GetFiles(host.RunDir, "c:*");
            Assert.Matches($@"^Processing Time: \d+ OCRResult: {Words}$", RunOcr("RunOCR", Image));
            Assert.EndsWith(".out.txt", Assert.Single(Directory.GetFiles(host.RunDir, "c:*").Except(files)));
        }

        [Fact]
        public void RunOCR_V2AnswersTheWordsOrTheStatusAndCodeOfAFailure()
        {
            Assert.Matches($"^<runOCR_V2><STATUS>OK</STATUS><ERROR_DETAILS></ERROR_DETAILS><RESULT>{Words.Replace("&", "&amp;")}</RESULT><PROCESSING_TIME>\\d+</PROCESSING_TIME></runOCR_V2>$",
                RunOcr("RunOCR_V2", Image));
            Assert.StartsWith("<runOCR_V2><STATUS>ERROR_OCR_FAILED</STATUS><ERROR_DETAILS>1</ERROR_DETAILS><RESULT>",
                RunOcr("RunOCR_V2", Image.Take(100).ToArray()));
        }

        [Fact]
        public void RunOCR_V3AnswersTheWordsLogsTheScanAndLeavesNoFile()
        {
            string log = Path.Combine(host.RunDir, "ocrlog.jsonl");
            int logged = File.Exists(log) ? File.ReadAllLines(log).Length : 0;
            string[] files = Directory.GetFiles(host.RunDir, "c:*");

            Assert.Matches($"^<runOCR><LAST_ERROR>0</LAST_ERROR><STATUS>OK</STATUS><ERROR_DETAILS></ERROR_DETAILS><RESULT>{Words.Replace("&", "&amp;")}</RESULT>",
                RunOcr("RunOCR_V3", Image));
            Assert.Equal(files, Directory.GetFiles(host.RunDir, "c:*"));

            for (int i = 0; i < 50 && (!File.Exists(log) || File.ReadAllLines(log).Length == logged); i++)
                Thread.Sleep(100);
            JsonElement payload = JsonDocument.Parse(File.ReadAllLines(log)[logged]).RootElement.GetProperty("data").GetProperty("payload");
            Assert.Equal("OK", payload.GetProperty("status").GetString());
            Assert.Equal(Words, payload.GetProperty("ocr_text").GetString());
            Assert.Equal(220, payload.GetProperty("ocr_lang_code").GetInt32());
        }

        [Fact]
        public void WithTheOcrServiceDownRunOCR_V2And_V3AnswerServiceUnavailableAndV2UploadsTheImage()
        {
            host.StopOcrService();
            try
            {
                Assert.Equal("ERROR_SERVICE_UNAVAILABLE", XElement.Parse(RunOcr("RunOCR_V3", Image)).Element("STATUS").Value);
                Assert.Equal("ERROR_SERVICE_UNAVAILABLE", XElement.Parse(RunOcr("RunOCR_V2", Image)).Element("STATUS").Value);

                XNamespace s3 = "http://s3.amazonaws.com/doc/2006-03-01/";
                string key = XDocument.Parse(host.Http.GetStringAsync("http://127.0.0.1:5000/smdiagnosis").Result).Descendants(s3 + "Key").Single().Value;
                var get = new HttpRequestMessage(HttpMethod.Get, "http://127.0.0.1:5000/smdiagnosis/" + Uri.EscapeDataString(key));
                get.Headers.TryAddWithoutValidation("Authorization", "AWS testing:any");
                Assert.Equal(Image, host.Http.Send(get).Content.ReadAsByteArrayAsync().Result);
            }
            finally
            {
                host.StartOcrService();
            }
        }
    }
}
