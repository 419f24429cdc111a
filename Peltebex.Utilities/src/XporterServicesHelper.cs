/*
 * Stops every running service whose name starts with Xporter, ignoring case, remembers which ones
 * it stopped, and later starts only those again. SaveAndStop must come before Restore, and each
 * waits up to 30 seconds per service for the new state. If SaveAndStop fails, it either rethrows
 * or returns false, as chosen at construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceProcess;

namespace Peltebex.Utilities
{
    public class XporterServicesHelper
    {
        static readonly TimeSpan C_Timeout = TimeSpan.FromSeconds(30);
        bool _throwOnError;
        List<ServiceController> _stoppedServices = new List<ServiceController>();

        public XporterServicesHelper(bool throwOnError) { _throwOnError = throwOnError; }

        public bool XporterServicesSaveAndStop()
        {
            try
            {
                _stoppedServices = ServiceController.GetServices()
                    .Where(n => n.ServiceName.StartsWith("Xporter", StringComparison.OrdinalIgnoreCase) && n.Status == ServiceControllerStatus.Running)
                    .ToList();
                _stoppedServices.ForEach(n => n.Stop());
                _stoppedServices.ForEach(n => n.WaitForStatus(ServiceControllerStatus.Stopped, C_Timeout));
                return true;
            }
            catch (Exception)
            {
                if (_throwOnError) throw;
                return false;
            }
        }

        public void XporterServicesRestore()
        {
            _stoppedServices.ForEach(n => n.Start());
            _stoppedServices.ForEach(n => n.WaitForStatus(ServiceControllerStatus.Running, C_Timeout));
        }
    }
}
