/*
 * Exposes a COM-callable stop-then-restore pair for Xporter services, keeping one helper between
 * calls so Restore needs a prior save and repeat saves are refused.
 */
using System;
using System.Runtime.InteropServices;
using Peltebex.Utilities;

namespace Peltebex.Xporter.RalsavoSetup
{
    [Guid("520433EF-2836-4E6F-8912-C8319BD2C5E0")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    public class ComHelper : IComHelper
    {

        private XporterServicesHelper _helper;

        public void XporterServicesRestore()
        {
            if (_helper == null)
            {
                throw new Exception("Must call XporterServicesSaveAndStop first");
            }
            _helper.XporterServicesRestore();
            // Cleared only after restore returns, so a restore that throws can be retried.
            _helper = null;
        }

        public bool XporterServicesSaveAndStop()
        {
            if (_helper != null)
            {
                throw new Exception("XporterServicesSaveAndStop has already been called");
            }

            // Stored before saving, so even a failed save blocks another until Restore runs.
            _helper = new XporterServicesHelper(false);

            return _helper.XporterServicesSaveAndStop();
        }
    }
}
