/*
 * Declares a COM-visible client contract: Call takes a request body string and returns a string;
 * three settable string properties configure it.
 */
using System.Runtime.InteropServices;

namespace Peltebex.Utilities.Net
{
    [ComVisible(true), Guid("4A66E554-8982-424E-91BB-77DFF40AA247")]
    public interface ISoapClient
    {
        string Call(string requestBody);
        string DebugFileNameMask { get; set; }
        string EndpointUrl { get; set; }
        string ClientCertificateId { get; set; }
    }

}
