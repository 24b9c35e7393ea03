/*
 * Exposes an OCR SOAP web service that takes a Base64 image, writes it to a temporary file under
 * c:\tmp1, and asks a separate OCR process to recognize that file. The OCR process is reached
 * through a .NET Remoting IPC proxy. The proxy is a static field that is created on first use and
 * shared by every request, with thisLock guarding its creation. RunOCR, RunOCR_V2 and RunOCR_V3
 * follow the same flow but report results differently: plain text, XML, and XML plus a Win32 error
 * code and a post to a remote log. The token and version methods stand apart from that flow, and
 * failed V2 calls upload their input file to an S3 bucket.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Security;
using System.ServiceProcess;
using System.Threading;
using System.Web;
using System.Web.Services;
using NLog;
using OCRWebService.Properties;
using OCRServerSharedClass;
using Amazon;
using Amazon.DynamoDBv2;
using Amazon.Runtime;
using System.Text;
using Amazon.S3.Model;
using Amazon.S3;
using System.Net.Http;


namespace OCRWebService
{
    /// <summary>
    /// Summary description for OCRWebService
    /// </summary>
    [WebService(Namespace = "http://cloud.ocr.example/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]

    public class OCRWebServiceMain : System.Web.Services.WebService
    {
        TokensHandler tokenshandler = new TokensHandler();
        /// <summary>
        /// Format for GetToken replies: {0} is the status text and {1} the token.
        /// </summary>
        string xmlGetTokenRetString = "<GetToken><STATUS>{0}</STATUS><RESULT>{1}</RESULT></GetToken>";
        /// <summary>
        /// XML reply for RunOCR_V2: {0} is the status word, {1} the code or exception text, {2} the
        /// recognized text and {3} the elapsed milliseconds; callers escape the text parts before
        /// formatting.
        /// </summary>
        string xmlRetStringV2 = "<runOCR_V2><STATUS>{0}</STATUS><ERROR_DETAILS>{1}</ERROR_DETAILS><RESULT>{2}</RESULT><PROCESSING_TIME>{3}</PROCESSING_TIME></runOCR_V2>";
        /// <summary>
        /// LAST_ERROR appears first in the output but is argument {4}, so the String.Format
        /// arguments must stay in the order status, code, details, time, Win32 error.
        /// </summary>
        string xmlRetStringV3 = "<runOCR><LAST_ERROR>{4}</LAST_ERROR><STATUS>{0}</STATUS><ERROR_DETAILS>{1}</ERROR_DETAILS><RESULT>{2}</RESULT><PROCESSING_TIME>{3}</PROCESSING_TIME></runOCR>";
        /// <summary>
        /// Static, so it is resolved once per application domain from the stored profile named
        /// "development"; PlaceDebugFilesInBucket replaces this shared field on every upload.
        /// </summary>
        private static AWSCredentials credentials = new StoredProfileAWSCredentials("development");
        /// <summary>
        /// Built from the field above, which textual order of static initializers sets first; it
        /// uses the EU Central 1 region.
        /// </summary>
        private static AmazonDynamoDBClient client = new AmazonDynamoDBClient(credentials, RegionEndpoint.EUCentral1);

        private static Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// One HttpClient is reused for every log post, so connections are pooled rather than
        /// opened per request.
        /// </summary>
        private static readonly HttpClient logClient = new HttpClient();
        /// <summary>
        /// Read once when the type initializes, so changing OCR_LOGGER_URI later has no effect
        /// until the application domain restarts.
        /// </summary>
        private static readonly string DefaultLoggerUri = Environment.GetEnvironmentVariable("OCR_LOGGER_URI") ?? "https://log.ocr.example/ocrLogApi";
        /// <summary>
        /// Sent as the x-api-key header on each post made by TryLoggingOcr.
        /// </summary>
        private const string DefaultXApiKey = "YOUR_LOGGER_API_KEY";
        
        /// <summary>
        /// Derives a deterministic token, so the same id always gives the same token. SHA-1 of the
        /// UTF-8 id yields 20 bytes, and the first 16 are printed as lowercase hex, giving a
        /// 36-character GUID-shaped string; the last 4 bytes are dropped.
        /// </summary>
        private static string GenerateToken(string id)
        {
            // First use the default security provider...
            var sha1 = new System.Security.Cryptography.SHA1CryptoServiceProvider();

            var hash = sha1.ComputeHash(Encoding.UTF8.GetBytes(id));

            // The groups take bytes 0-3, 4-5, 6-7, 8-9 and 10-15, and each byte becomes two hex
            // digits, so the groups are 8, 4, 4, 4 and 12 characters long.
            var retToken = String.Format("{0}-{1}-{2}-{3}-{4}"
                , string.Concat(hash.Take(4).Select(b => b.ToString("x2")))
                , string.Concat(hash.Skip(4).Take(2).Select(b => b.ToString("x2")))
                , string.Concat(hash.Skip(6).Take(2).Select(b => b.ToString("x2")))
                , string.Concat(hash.Skip(8).Take(2).Select(b => b.ToString("x2")))
                , string.Concat(hash.Skip(10).Take(6).Select(b => b.ToString("x2")))
                );

            return retToken;
        }
        /// <summary>
        /// Proxy to the OCR process, shared by all requests. It stays null until a RunOCR method
        /// first creates it, and nothing here resets it afterwards, even when calls through it
        /// fail.
        /// </summary>
        private static OCRHandler service = null;

        /// <summary>
        /// Guards creation of the channel and proxy. RunOCR_V3 also holds it while decoding and
        /// writing its input file, so those writes run one at a time.
        /// </summary>
        private static object thisLock = new Object();
        /// <summary>
        /// Taken only by RunOCR_V3 around the remote OCR call, so V3 requests reach the OCR process
        /// one at a time; RunOCR and RunOCR_V2 do not take it.
        /// </summary>
        private static object serviceCallLock = new Object();
        private void debugStr(string message)
        {
        }
        // V2.2
        [WebMethod]
        public ServiceVersionInfo GetServiceVersion()
        {
            // All four values are read from application Settings; nothing here queries the OCR
            // process.
            ServiceVersionInfo ret = new ServiceVersionInfo();
            ret.WebServiceVersion = Settings.Default.WebServiceVersion;
            ret.AlgoEngineVersion = Settings.Default.AlgoEngineVersion;
            ret.OcrEngine = Settings.Default.OcrEngine;
            ret.OcrEngineVersion = Settings.Default.OcrEngineVersion;

            return ret;
        }
        // V2.2
        public class ServiceVersionInfo
        {
            /// <summary>
            /// Public read/write properties, so the web service serializer can write them into the
            /// SOAP response.
            /// </summary>
            public string WebServiceVersion { get; set; }
            public string AlgoEngineVersion { get; set; }
            public string OcrEngine { get; set; }
            public string OcrEngineVersion { get; set; }
        };


        // V1.111
        [WebMethod]
        public string GetToken(string deviceId = "dummyDeviceId", string scannerId = "dummyScannerId")
        {
            debugStr("deviceID - " +deviceId + ", Scanner ID - " + scannerId);

            // deviceId and scannerId are joined with no separator, so "ab"+"c" and "a"+"bc"
            // produce the same token.
            var token = GenerateToken(deviceId + scannerId);



            // The status is always OK; the ids are not checked.
            return String.Format(xmlGetTokenRetString,
                                    "OK",
                                    token
                                    );
        }
        [WebMethod]
        public string GetToken_V111(string deviceId,
                                    string scannerId,
                                    int version,
                                    double minor)
        {
            debugStr("deviceID - " +deviceId + ", Scanner ID - " + scannerId);

            // Returns the fixed string V111 whatever the arguments.
            return "V111";
        }
        [WebMethod]
        public int isvalidtoken(string deviceid)
        {
            // A fresh TokensHandler is created per call, and its int result is passed through
            // unchanged.
            TokensHandler handler = new TokensHandler();
            return handler.isTokenValid(deviceid);
        }


        /// <summary>
        /// Checks the Windows service named OCRService and starts it if it is stopped. It then has
        /// the remote OCR process read the image file and returns "Processing Time: &lt;ms&gt;
        /// OCRResult: &lt;text&gt;". A failed start or a remoting failure returns that same string
        /// with time 0 and empty text.
        /// </summary>
        [WebMethod]
        public string RunOCR(string bmpFileBytesBase64, bool isCompressed,
              int languageId = 220, string activationCode = "", bool isRtoL = false, bool isVertical = false, bool isTableMode = false, int compressionVersion = 0)
        {
            // Start only requests the start and does not wait for Running, so the first remote
            // call may still fail with a RemotingException.
            ServiceController sc = new ServiceController("OCRService");
            if (sc.Status == ServiceControllerStatus.Stopped)
            {
                try
                {
                    sc.Start();
                }
                catch
                {
                    return String.Format("Processing Time: {0} OCRResult: {1}", 0, "");
                }
            }

            

            // The lock covers only the following if statement, which makes the null check and the
            // creation atomic; later requests skip the block because service is set.
            lock (thisLock)
            if (service == null)
            {
                IDictionary properties = new Hashtable();
                properties["exclusiveAddressUse"] = false;

                IpcChannel channel = new IpcChannel(properties, null, null);
                // Channel registration is process-wide, and the null check keeps later requests
                // from registering again.
                ChannelServices.RegisterChannel(channel);



                // GetObject only builds a proxy for that URI; no connection is made until the
                // first method call, which is where an unreachable server appears as a
                // RemotingException.
                service = (OCRHandler)Activator.GetObject(typeof(OCRHandler), "ipc://localhost:9090/RemoteObject.rem");


            }

            Stopwatch stopWatch = Stopwatch.StartNew();
            double ellapsedTime = 0;

            // Random name plus the options, e.g. c:\tmp1\ab12cd34.xyz_True_220_False for a
            // compressed, language 220, left-to-right request; FileStream does not create c:\tmp1,
            // so that directory must already exist.
            string fileName = "c:\\tmp1\\" + System.IO.Path.GetRandomFileName() + string.Format("_{0}_{1}_{2}", isCompressed, languageId, isRtoL);


            // Invalid Base64 throws FormatException, which nothing in this method catches, so it
            // surfaces as a SOAP fault.
            byte[] bytes = Convert.FromBase64String(bmpFileBytesBase64);
            bool bRetry = true;
            // The write is retried every 50 ms while a RemotingException is raised; any other
            // exception leaves the method.
            while (bRetry)
            {
                try
                {
            FileStream writer = new FileStream(fileName, FileMode.Create, System.IO.FileAccess.Write);
            for (int i = 0; i < bytes.Length; i++)
                writer.Write(bytes, i, 1);
            writer.Close();
                    bRetry = false;
                }
                catch (System.Runtime.Remoting.RemotingException)
                {
                    Thread.Sleep(50);
                }
            }
            string res = "";
            // take care of the counting time issues
            try
            {
                // Only the path crosses to the OCR process, so that process must be able to read
                // c:\tmp1. The stopwatch started before decoding, so the time covers decoding, the
                // file write and the remote OCR.
                res = service.RunOCR(fileName, isCompressed, languageId, activationCode, isRtoL, isVertical, isTableMode, compressionVersion);
                stopWatch.Stop();
                ellapsedTime = stopWatch.ElapsedMilliseconds;
            }
            catch (System.Runtime.Remoting.RemotingException)
            {
                return String.Format("Processing Time: {0} OCRResult: {1}", 0, "");
            }
            finally
            {
                // Runs on both success and remoting failure, so the input file is gone before
                // either return.
                File.Delete(fileName);
            }

            string s = String.Format("Processing Time: {0} OCRResult: {1}", ellapsedTime, res);

            // A copy of the reply is kept beside the deleted input as <name>.out.txt, and this
            // method does not delete it.
            System.IO.File.WriteAllText(fileName+".out.txt", s);

            return s;
        }

        /// <summary>
        /// XML form of RunOCR that uses the same proxy and temporary file. It parses the remote
        /// reply into status, code and text, escapes each one, and removes intermediate image files
        /// afterwards. It does not check or start the Windows service.
        /// </summary>
        [WebMethod]
        public string RunOCR_V2(string bmpFileBytesBase64, bool isCompressed,
              int languageId = 220, string activationCode = "", bool isRtoL = false, bool isVertical = false, bool isTableMode = false, int compressionVersion = 0)
        {
            debugStr("begin of RunOCR_V2.......");
            lock (thisLock)
            if (service == null)
            {
                IDictionary properties = new Hashtable();
                properties["exclusiveAddressUse"] = false;

                IpcChannel channel = new IpcChannel(properties, null, null);
                ChannelServices.RegisterChannel(channel);



                service = (OCRHandler)Activator.GetObject(typeof(OCRHandler), "ipc://localhost:9090/RemoteObject.rem");
            }

            Stopwatch stopWatch = Stopwatch.StartNew();
            double ellapsedTime = 0;

            string fileNameTmp = System.IO.Path.GetRandomFileName() + string.Format("_{0}_{1}_{2}", isCompressed, languageId, isRtoL);
            string fileName = "c:\\tmp1\\" + fileNameTmp;


            byte[] bytes = Convert.FromBase64String(bmpFileBytesBase64);
            bool bRetry = true;
            while (bRetry)
            {
                try
                {
                    FileStream writer = new FileStream(fileName, FileMode.Create, System.IO.FileAccess.Write);
                    for (int i = 0; i < bytes.Length; i++)
                        writer.Write(bytes, i, 1);
                    writer.Close();

                    bRetry = false;
                }
                catch (System.Runtime.Remoting.RemotingException)
                {
                    // A retry writes to a new random path, while fileNameTmp keeps the first name
                    // for the debug upload key.
                    fileName = string.Format("c:\\tmp1\\"+System.IO.Path.GetRandomFileName() + "_{0}_{1}_{2}", isCompressed, languageId, isRtoL);
                    Thread.Sleep(50);
                }

            }
            // Drops the reference to the decoded image so it can be collected while the remote OCR
            // runs.
            bytes = null;

            string res = "";
            // take care of the counting time issues

            string fileResult = null;
            string result_status = "ERROR";
            string result_code = "";
            string result_details = "";

                try
                {
                    res = service.RunOCR_V2(fileName, isCompressed, languageId, activationCode, isRtoL, isVertical, isTableMode, compressionVersion);
                    // The reply is split at the first newline into a status line and text, then
                    // the status line is split at its first space into status and code. For
                    // example, "OK 0\nHello" gives status OK, code 0 and details Hello, while
                    // "ERROR" alone gives status ERROR with an empty code and details. A separator
                    // at index 0 does not split, because idx must be greater than 0.
                    int idx = res.IndexOf('\n');
                    result_status = res;
                    if (idx > 0)
                    {
                        result_status = res.Substring(0, idx);
                        result_details = res.Substring(idx + 1);
                    }
                    idx = result_status.IndexOf(' ');
                    if (idx > 0)
                    {
                        result_code = result_status.Substring(idx + 1);
                        result_status = result_status.Substring(0, idx);
                    }

                    // Elapsed milliseconds are truncated to a whole number and stored as a double.
                    stopWatch.Stop();
                    ellapsedTime = stopWatch.ElapsedMilliseconds;

                }
                catch (System.Runtime.Remoting.RemotingException e)
                { 
                    // Before the failure is reported, the input is uploaded under the key <first
                    // random name>_<exception message>.bin. PlaceDebugFilesInBucket rethrows
                    // upload errors, and such an error leaves this method before the reply and the
                    // cleanup below.
                    if(File.Exists(fileName))
                        PlaceDebugFilesInBucket(fileName, string.Format("{0}_{1}.bin", fileNameTmp, e.Message));
                    // Setting fileResult here keeps the success format below from replacing the
                    // error reply; the time slot is left empty.
                    fileResult = string.Format(xmlRetStringV2, "ERROR_SERVICE_UNAVAILABLE", SecurityElement.Escape(e.ToString()), "", "");
                }

                if (fileResult == null)
                {
                    // Escaping keeps characters such as < and & in the recognized text from
                    // breaking the XML; the time is numeric and is not escaped.
                    fileResult = String.Format(xmlRetStringV2, SecurityElement.Escape(result_status), SecurityElement.Escape(result_code), SecurityElement.Escape(result_details), ellapsedTime);
                }

                // Removes the input and whichever derived files with these suffixes exist.
                if (File.Exists(fileName))
                    File.Delete(fileName);
                if (File.Exists(fileName + "_uncompressed.bmp"))
                    File.Delete(fileName + "_uncompressed.bmp");
                if (File.Exists(fileName + "_uncompressed.bin"))
                    File.Delete(fileName + "_uncompressed.bin");
                if (File.Exists(fileName + "_uncompressed.bmp_stage1.bmp"))
                    File.Delete(fileName + "_uncompressed.bmp_stage1.bmp");
                if (File.Exists(fileName + "_uncompressed.bin_stage1.bmp"))
                    File.Delete(fileName + "_uncompressed.bin_stage1.bmp");
                if (File.Exists(fileName + "_uncompressed.bmp_stage1.bmp_stage2.bmp"))
                    File.Delete(fileName + "_uncompressed.bmp_stage1.bmp_stage2.bmp");
                if (File.Exists(fileName + "_uncompressed.bin_stage1.bmp_stage2.bmp"))
                    File.Delete(fileName + "_uncompressed.bin_stage1.bmp_stage2.bmp");

			return fileResult;
        }
        
        /// <summary>
        /// Runs the RunOCR_V2 flow inside one try block, so any exception becomes an
        /// ERROR_UNHANDLED_EXCEPTION reply instead of a SOAP fault. It also starts a stopped
        /// Windows service, reports the Win32 last-error code and posts the outcome to the remote
        /// log. Token is passed to the OCR process in the activation-code position.
        /// </summary>
        [WebMethod]
        public string RunOCR_V3(string bmpFileBytesBase64, bool isCompressed,
              int languageId = 220, string Token = "", bool isRtoL = false, bool isVertical = false, bool isTableMode = false, int compressionVersion = 0, int ocrEngine = 0)
        {
            string fileResult = "";
            string result_status = "OK";
            string result_code = "";
            int lastError = 0;
            string result_details = "";
            long ellapsedTime = 0;

            
            try { 
           // If the service cannot be queried or started, the exception goes to the outer catch,
           // which skips the OCR call and the cleanup.
           ServiceController sc = new ServiceController("OCRService");

                if (sc.Status == ServiceControllerStatus.Stopped)
                    sc.Start();

                lock (thisLock)
                if (service == null)
                {
                    IDictionary properties = new Hashtable();
                    properties["exclusiveAddressUse"] = false;

                    IpcChannel channel = new IpcChannel(properties, null, null);
                    // The second argument false registers the channel without requesting channel
                    // security.
                    ChannelServices.RegisterChannel(channel, false);



                    service = (OCRHandler)Activator.GetObject(typeof(OCRHandler), "ipc://localhost:9090/RemoteObject.rem");

                }

                Stopwatch stopWatch = Stopwatch.StartNew();

                string fileNameTmp = System.IO.Path.GetRandomFileName() + string.Format("_{0}_{1}_{2}", isCompressed, languageId, isRtoL);
                string fileName = "c:\\tmp1\\" + fileNameTmp;


                // Concurrent V3 requests decode and write their input files one after another, and
                // other holders of thisLock wait meanwhile.
                lock (thisLock)
                {
                    byte[] bytes = Convert.FromBase64String(bmpFileBytesBase64);

                    bool bRetry = true;
                    while (bRetry)
                    {
                        try
                        {
                            using (FileStream writer = new FileStream(fileName, FileMode.Create, System.IO.FileAccess.Write))
                            {
                                for (int i = 0; i < bytes.Length; i++)
                                    writer.Write(bytes, i, 1);
                            }

                            bRetry = false;
                        }
                        catch (System.Runtime.Remoting.RemotingException)
                        {
                            Thread.Sleep(50);
                        }

                    }
                    bytes = null;
                }

                string res = "";
                // take care of the counting time issues
                lock (serviceCallLock)
                {
                    try
                    {
                        res = service.RunOCR_V2(fileName, isCompressed, languageId, Token, isRtoL, isVertical, isTableMode, compressionVersion);
                        // Same parsing rules as in RunOCR_V2, e.g. "OK 0\nHello" gives OK, 0 and
                        // Hello.
                        int idx = res.IndexOf('\n');
                        result_status = res;
                        if (idx > 0)
                        {
                            result_status = res.Substring(0, idx);
                            result_details = res.Substring(idx + 1);
                        }
                        idx = result_status.IndexOf(' ');
                        if (idx > 0)
                        {
                            result_code = result_status.Substring(idx + 1);
                            result_status = result_status.Substring(0, idx);
                        }

                        stopWatch.Stop();
                        ellapsedTime = stopWatch.ElapsedMilliseconds;

                    }
                    catch (System.Runtime.Remoting.RemotingException e)
                    {
                        // This is the last error set on this thread by a platform-invoke call with
                        // SetLastError, reported as LAST_ERROR; it can be 0.
                        lastError = Marshal.GetLastWin32Error();
                        result_status = "ERROR_SERVICE_UNAVAILABLE";
                        // Unlike RunOCR_V2, a remoting failure here neither uploads the input nor
                        // ends the method, so the cleanup below still runs.
                        result_code = e.ToString();
                    }
                }

                // Cleanup sits inside the outer try, so it runs only when nothing earlier threw.
                if (File.Exists(fileName))
                    File.Delete(fileName);
                if (File.Exists(fileName + "_uncompressed.bmp"))
                    File.Delete(fileName + "_uncompressed.bmp");
                if (File.Exists(fileName + "_uncompressed.bin"))
                    File.Delete(fileName + "_uncompressed.bin");
                if (File.Exists(fileName + "_uncompressed.bmp_stage1.bmp"))
                    File.Delete(fileName + "_uncompressed.bmp_stage1.bmp");
                if (File.Exists(fileName + "_uncompressed.bin_stage1.bmp"))
                    File.Delete(fileName + "_uncompressed.bin_stage1.bmp");
                if (File.Exists(fileName + "_uncompressed.bmp_stage1.bmp_stage2.bmp"))
                    File.Delete(fileName + "_uncompressed.bmp_stage1.bmp_stage2.bmp");
                if (File.Exists(fileName + "_uncompressed.bin_stage1.bmp_stage2.bmp"))
                    File.Delete(fileName + "_uncompressed.bin_stage1.bmp_stage2.bmp");
            }
            catch (Exception e)
            {
                // The exception is logged and turned into the reply; ellapsedTime stays 0 if the
                // stopwatch was never read.
                _logger.Error(e, "RunOCR_V3() exception");
                result_status = "ERROR_UNHANDLED_EXCEPTION";
                result_code = e.ToString();
            }


            // One reply format serves every path; on success lastError is 0 and the status comes
            // from the remote reply.
            fileResult = String.Format(xmlRetStringV3, SecurityElement.Escape(result_status), SecurityElement.Escape(result_code), SecurityElement.Escape(result_details), ellapsedTime, lastError);
            // TryLoggingOcr is async void and not awaited. It runs synchronously up to its first
            // await, so it reads the client IP while the request is live, and the post finishes
            // after this method returns.
            TryLoggingOcr(bmpFileBytesBase64, languageId, isCompressed, isRtoL, isVertical, isTableMode, result_status, result_code, lastError, result_details, ellapsedTime);
            return fileResult;
        }

        /// <summary>
        /// Builds JSON with a header and a payload and POSTs it to DefaultLoggerUri. The header
        /// holds the client IP, the fixed type ocr_server/scan and the four version Settings; the
        /// payload holds the raw Base64 image, the options, the outcome, the text and the time.
        /// RunOCR_V3 passes its code as errorDetails, the Win32 code as errorCode and the
        /// recognized text as ocrText. Any failure, including a non-success HTTP status, is only
        /// logged.
        /// </summary>
        private async void TryLoggingOcr(string rawImage, int languageId, bool isCompressed, bool isRtol, bool isVertical, bool isTableMode,
            string status, string errorDetails, int errorCode, string ocrText, long processingTime)
        {
            try
            {
                // The local log gets the full recognized text and error details but not the image.
                _logger.Info(
                    $"TryLoggingOcr() called with: languageId = {languageId}, isCompressed = {isCompressed}, isRtol = {isRtol}" +
                    $", isVertical = {isVertical}, isTableMode = {isTableMode}, status = {status}, errorDetails = {errorDetails}, errorCode = {errorCode}, " +
                    $"ocrText = {ocrText}, processingTime = {processingTime}");
                // dynamic lets nested JObject properties be created by assignment; each parent
                // object must be assigned before its children are set.
                dynamic message = new Newtonsoft.Json.Linq.JObject();
                message.data = new Newtonsoft.Json.Linq.JObject();
                message.data.header = new Newtonsoft.Json.Linq.JObject();
                message.data.payload = new Newtonsoft.Json.Linq.JObject();
                message.data.header.client_ip = GetClientIp(Context.Request);
                message.data.header.type = "ocr_server";
                message.data.header.subtype = "scan";
                message.data.header.web_service_version = Settings.Default.WebServiceVersion;
                message.data.header.algo_engine_version = Settings.Default.AlgoEngineVersion;
                message.data.header.ocr_engine = Settings.Default.OcrEngine;
                message.data.header.ocr_engine_version = Settings.Default.OcrEngineVersion;
                message.data.payload.raw_image = rawImage;
                message.data.payload.ocr_lang_code = languageId;
                message.data.payload.is_compressed = isCompressed;
                message.data.payload.is_rtol = isRtol;
                message.data.payload.is_vertical = isVertical;
                message.data.payload.is_table_mode = isTableMode;
                message.data.payload.status = status;
                message.data.payload.error_details = errorDetails;
                message.data.payload.error_code = errorCode;
                message.data.payload.processing_time = processingTime;
                message.data.payload.ocr_text = ocrText;
                // Formatting.None produces single-line JSON.
                string json = message.ToString(Newtonsoft.Json.Formatting.None);
                StringContent content = new StringContent(json, Encoding.UTF8, "application/json");
                content.Headers.Add("x-api-key", DefaultXApiKey);
                System.Net.Http.HttpResponseMessage result = await logClient.PostAsync(DefaultLoggerUri, content);
                // Throws for a non-2xx status, so the catch below logs it.
                result.EnsureSuccessStatusCode();
            }
            catch (Exception e)
            {
                _logger.Error(e, "TryLoggingOcr() exception");
            }
        }

        /// <summary>
        /// Picks the caller's address: the CF-CONNECTING-IP header if present, otherwise the first
        /// entry of X-Forwarded-For, otherwise the direct peer address. For example,
        /// X-Forwarded-For "A, B" yields A, and entries are not trimmed.
        /// </summary>
        private string GetClientIp(HttpRequest request)
        {
            if (request.Headers["CF-CONNECTING-IP"] != null)
                return request.Headers["CF-CONNECTING-IP"];

            if (request.ServerVariables["HTTP_X_FORWARDED_FOR"] != null)
            {
                var forwardedFor = request.ServerVariables["HTTP_X_FORWARDED_FOR"];
                if (!String.IsNullOrEmpty(forwardedFor))
                {
                    var arrIpAddresses =
                        forwardedFor.Split(new[] { ',' });

                    // Split always returns at least one element, so a non-empty header without a
                    // comma returns itself.
                    if (arrIpAddresses.Length > 0)
                    {
                        return arrIpAddresses[0];
                    }
                }
            }
            // Without either header, this is the address of the connection that reached this
            // server.
            return request.UserHostAddress;
        }

        /// <summary>
        /// Uploads the file at FilePath under key FileKey to the bucket named below, using a client
        /// created per call. It returns true on success and rethrows every failure, so it never
        /// returns false.
        /// </summary>
        private bool PlaceDebugFilesInBucket(string FilePath, string FileKey)
        {
            bool bPassed = false;
            try
            {
                // Replaces the static credentials field shared by all requests; the DynamoDB
                // client keeps the credentials object it was built with.
                credentials = new StoredProfileAWSCredentials("development");

                var Bucket_Name = "smdiagnosis";
                var client = new AmazonS3Client(credentials, RegionEndpoint.EUCentral1);


                var objectRequest = new PutObjectRequest();

                objectRequest.BucketName = Bucket_Name;
                objectRequest.FilePath = FilePath;
                objectRequest.Key = FileKey;
                PutObjectResponse objectResponse = client.PutObject(objectRequest);


                bPassed = true;
            }
            catch (Exception)
            {
                throw;
            }
            return bPassed;
        }

    }
}
