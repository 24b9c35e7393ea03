// Stand-in for Windows' service manager, as System.ServiceProcess: Mono's own throws NotImplementedException on Linux.
// Mono loads this assembly in place of its own when this folder's bin is on MONO_PATH (stubs/start sets it for the host).
// Plain: every service reports Running, and Start does nothing; the OCR service's stand-in is started by stubs/start.
namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        Running = 4
    }

    public class ServiceController
    {
        public ServiceController(string name)
        {
        }

        public ServiceControllerStatus Status
        {
            get { return ServiceControllerStatus.Running; }
        }

        public void Start()
        {
        }
    }
}
