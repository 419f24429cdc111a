/*
 * Declares the COM-visible pair of calls that first stops services and then restores them, in that
 * order.
 */
using System.Runtime.InteropServices;

namespace Peltebex.Xporter.RalsavoSetup
{
    [ComVisible(true), Guid("237316D4-E873-49FC-9069-E0ECA468721E")]
    public interface IComHelper
    {
        bool XporterServicesSaveAndStop();
        void XporterServicesRestore();
    }
}
