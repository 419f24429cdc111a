/*
 * Runs each utility once against the image path in args[0], printing every result and also adding
 * it as a child of a results XML document whose root carries the path. It hashes the file's Base64
 * text, fits the image within 100 by 100, queries processes, looks the file up from its own folder
 * and stops and then restores the services. When args[1] gives an endpoint, it also posts the hash
 * there in a SOAP envelope.
 */
using System;
using System.IO;
using Peltebex.Utilities;
using Peltebex.Utilities.Net;
using Peltebex.Utilities.Xml;
using Peltebex.Xporter.RalsavoSetup;

namespace Peltebex.Example
{
    static class Program
    {
        static void Main(string[] args)
        {
            var results = new XmlDocument();
            results.New("results");
            results.Root["image"] = args[0];
            Action<string, string> show = (name, value) =>
            {
                Console.WriteLine(name + ": " + value);
                // Each Root call returns a new wrapper, but every wrapper wraps the same root
                // element, so all children land in one document.
                results.Root.Add(name).Value = value;
            };
            var tools = new XporterTools();
            var hash = tools.HashString(tools.FileToBase64(args[0]));
            show("hash", hash);
            show("resizedBytes", tools.ResizeImageFile(args[0], 100, 100).Length.ToString());
            show("wmiDataSet", tools.WmiSelect("SELECT Name, ProcessId FROM Win32_Process"));
            string found;
            new GcxPath(Path.GetDirectoryName(Path.GetFullPath(args[0]))).TryFindFile(Path.GetFileName(args[0]), out found);
            show("foundInGcxPath", found);
            var setup = new ComHelper();
            show("servicesStopped", setup.XporterServicesSaveAndStop().ToString());
            setup.XporterServicesRestore();
            Console.WriteLine(results.ToString());
            if (args.Length < 2) return;
            var soap = new SoapClient { EndpointUrl = args[1] };
            Console.WriteLine(soap.Call("<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body><Hash>" + hash + "</Hash></s:Body></s:Envelope>"));
        }
    }
}
