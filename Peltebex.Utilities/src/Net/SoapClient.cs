/*
 * Posts a caller-supplied XML body over HTTP as UTF-8 text/xml and returns the whole response body
 * as a string. It can optionally present a client certificate and write both bodies to debug
 * files. The properties are set first and Call is made afterwards; the class is exposed to COM
 * with no class interface.
 */
using System;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Peltebex.Utilities.Net
{
    [Guid("A4D257B4-2EC7-455C-A65A-BA6984718D9C")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    public class SoapClient : ISoapClient
    {
        public string DebugFileNameMask { get; set; }
        public string EndpointUrl { get; set; }
        public string ClientCertificateId { get; set; }

        public string Call(string requestBody)
        {
            var request = (HttpWebRequest)WebRequest.Create(EndpointUrl);
            request.Method = "POST";
            request.ContentType = "text/xml; charset=utf-8";
            if (!string.IsNullOrEmpty(ClientCertificateId))
            {
                var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                store.Open(OpenFlags.ReadOnly);
                // ClientCertificateId is matched as a thumbprint in the current user's personal
                // store. Because validOnly is false, invalid certificates also match, and only the
                // first match is attached.
                var found = store.Certificates.Find(X509FindType.FindByThumbprint, ClientCertificateId, false);
                store.Close();
                if (found.Count == 0) throw new Exception("Client certificate not found: " + ClientCertificateId);
                request.ClientCertificates.Add(found[0]);
            }
            // The request file is written before sending, so it exists even if the request then
            // fails.
            WriteDebugFile("Request", requestBody);
            var requestBytes = Encoding.UTF8.GetBytes(requestBody);
            using (var stream = request.GetRequestStream())
                stream.Write(requestBytes, 0, requestBytes.Length);
            string responseBody;
            using (var response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
                responseBody = reader.ReadToEnd();
            WriteDebugFile("Response", responseBody);
            return responseBody;
        }

        void WriteDebugFile(string kind, string body)
        {
            // The mask is a format string whose {0} receives Request or Response, so a mask of
            // C:\tmp\{0}.xml gives C:\tmp\Request.xml. A null or empty mask turns logging off.
            if (!string.IsNullOrEmpty(DebugFileNameMask)) File.WriteAllText(string.Format(DebugFileNameMask, kind), body);
        }
    }
}
