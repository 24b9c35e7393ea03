using System;

namespace OCRServerSharedClass
{
    /// <summary>
    /// The remoting contract between the web service and the OCR Windows service "OCRService",
    /// which implements it and serves it as ipc://localhost:9090/RemoteObject.rem.
    /// </summary>
    public abstract class OCRHandler : MarshalByRefObject
    {
        /// <summary>Returns the text read from the image file.</summary>
        public abstract string RunOCR(string fileName, bool isCompressed, int languageId, string activationCode,
            bool isRtoL, bool isVertical, bool isTableMode, int compressionVersion);

        /// <summary>Returns a status line ("OK", or a status and a code after one space), a newline, then the text or the error.</summary>
        public abstract string RunOCR_V2(string fileName, bool isCompressed, int languageId, string activationCode,
            bool isRtoL, bool isVertical, bool isTableMode, int compressionVersion);
    }
}
