// Stand-in for the Windows service control manager (System.ServiceProcess), which this machine lacks.
// Each file in the folder that SERVICES_DIR names is a service: its name is the file's, its content the status word.
using System.IO;
using System.Linq;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus { Stopped = 1, Running = 4 }

    public class ServiceController
    {
        readonly string _fileName;

        ServiceController(string fileName) { _fileName = fileName; }

        public static ServiceController[] GetServices()
        {
            return Directory.GetFiles(Environment.GetEnvironmentVariable("SERVICES_DIR")).Select(n => new ServiceController(n)).ToArray();
        }

        public string ServiceName { get { return Path.GetFileName(_fileName); } }

        public ServiceControllerStatus Status
        {
            get { return (ServiceControllerStatus)Enum.Parse(typeof(ServiceControllerStatus), File.ReadAllText(_fileName).Trim()); }
        }

        public void Start() { File.WriteAllText(_fileName, "Running"); }

        public void Stop() { File.WriteAllText(_fileName, "Stopped"); }

        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            // Checks once and throws, where ServiceController polls until the timeout.
            if (Status != desiredStatus) throw new TimeoutException();
        }
    }
}
