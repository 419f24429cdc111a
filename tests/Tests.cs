using System;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Peltebex.Utilities;
using Peltebex.Utilities.Net;
using Peltebex.Utilities.Xml;
using Peltebex.Xporter.RalsavoSetup;
using Xunit;

namespace Peltebex.Tests
{
    public class Helper : MarshalByRefObject, IXporterHelper
    {
        /// <summary>
        /// The DataSet is named after the domain it runs in, which lets the CreateInstance test
        /// tell an instance in the current domain from one in a domain named after the class.
        /// </summary>
        public DataSet GetDataSet(dynamic args) { return new DataSet(AppDomain.CurrentDomain.FriendlyName); }

        /// <summary>
        /// Each call creates a new folder named by a fresh GUID, so tests share no files.
        /// </summary>
        public static string TempDir() { return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName; }
    }

    public class UtilitiesTests
    {
        readonly XporterTools _tools = new XporterTools();
        readonly string _dir = Helper.TempDir();

        [Fact]
        public void HashString()
        {
            Assert.Equal("jOwBhkzcY68=", _tools.HashString("a"));
            Assert.Equal("ypeBEsobvcr6wjGzmiPcTaeG7/gUfE5yuYB3ha/uSLs=", _tools.HashString("a", "sha256"));
            // An unknown algorithm name throws a plain Exception whose message includes that name.
            Assert.Equal("Invalid HashAlg - x", Assert.Throws<Exception>(() => _tools.HashString("a", "x")).Message);
            Assert.Equal("", _tools.HashString(""));
        }

        [Fact]
        public void ResizeImageAndBase64()
        {
            var fileName = Path.Combine(_dir, "a.png");
            new Bitmap(200, 100).Save(fileName, ImageFormat.Png);
            var resized = Image.FromStream(new MemoryStream(_tools.ResizeImageFile(fileName, 50, 50)));
            // A 200x100 image fitted into 50x50 keeps its 2:1 ratio, so the width limit decides: a
            // scale of 0.25 gives 50x25, and the output is re-encoded as JPEG.
            Assert.Equal(new Size(50, 25), resized.Size);
            Assert.Equal(ImageFormat.Jpeg, resized.RawFormat);
            var kept = _tools.ResizeImageBase64(_tools.FileToBase64(fileName), 300, 300);
            // A 300x300 limit larger than the image leaves it at 200x100, so the image is not
            // enlarged.
            Assert.Equal(new Size(200, 100), Image.FromStream(new MemoryStream(Convert.FromBase64String(kept))).Size);
            Assert.Equal("YWJj", _tools.StringToBase64("abc"));
            Assert.Equal("AQI=", _tools.BytesToBase64(new byte[] { 1, 2 }));
            Assert.Equal("", _tools.StringToBase64(null) + _tools.BytesToBase64(null));
        }

        [Fact]
        public void CreateInstance()
        {
            // CodeBase is a file URI, and LocalPath turns it into the plain path that
            // CreateInstance needs.
            var assemblyFileName = new Uri(typeof(Helper).Assembly.CodeBase).LocalPath;
            var local = (IXporterHelper)_tools.CreateInstance(typeof(Helper).FullName, assemblyFileName, false);
            Assert.Equal(AppDomain.CurrentDomain.FriendlyName, local.GetDataSet(null).DataSetName);
            var remote = (IXporterHelper)_tools.CreateInstance(typeof(Helper).FullName, assemblyFileName, true);
            Assert.Equal(typeof(Helper).FullName, remote.GetDataSet(null).DataSetName);
            _tools.UnloadAllInstances();
            // Once the domains are unloaded, calls through the old proxy fail, which shows the
            // instance lived in an unloaded domain.
            Assert.ThrowsAny<Exception>(() => remote.GetDataSet(null));
        }

        [Fact]
        public void WmiSelect()
        {
            var ds = new DataSet();
            ds.ReadXml(_tools.WmiSelect("SELECT ProcessId FROM Win32_Process"));
            // Values read back from the XML are strings, so the current process id is compared in
            // text form.
            Assert.Contains(ds.Tables["Win32_Process"].Rows.Cast<DataRow>(), n => (string)n[0] == System.Diagnostics.Process.GetCurrentProcess().Id.ToString());
            ds = new DataSet();
            ds.ReadXml(_tools.WmiSelect("Win32_Process"));
            // A bare class name selects all of the class's properties, here the Name and ProcessId
            // columns in that order.
            Assert.Equal(new[] { "Name", "ProcessId" }, ds.Tables[0].Columns.Cast<DataColumn>().Select(n => n.ColumnName));
            Assert.Equal("WMI Class (x) not found", Assert.Throws<Exception>(() => _tools.WmiSelect("x")).Message);
        }

        [Fact]
        public void GcxPathFindsIncludedFolders()
        {
            var included = Directory.CreateDirectory(Path.Combine(_dir, "inc")).FullName;
            File.WriteAllText(Path.Combine(_dir, "Gcx_Path.txt"), "missing;inc");
            File.WriteAllText(Path.Combine(included, "a.txt"), "");
            // Folders are separated by semicolons, and a folder's Gcx_Path.txt adds entries
            // relative to that folder. Folders that do not exist, such as nowhere and missing, are
            // dropped, which leaves _dir and then inc.
            var path = new GcxPath("nowhere;" + _dir);
            Assert.Equal(new[] { _dir, included }, path.PathFolders());
            Assert.True(path.TryFindFile("a.txt", out var found));
            Assert.Equal(Path.Combine(included, "a.txt"), found);
            Assert.False(path.TryFindFile("b.txt", out found));
        }
    }

    public class ComHelperTests
    {
        [Fact]
        public void StopsAndRestoresXporterServices()
        {
            var dir = Helper.TempDir();
            Environment.SetEnvironmentVariable("SERVICES_DIR", dir);
            var services = new[] { "XporterA", "xporterB", "Other" };
            File.WriteAllText(Path.Combine(dir, "XporterA"), "Running");
            File.WriteAllText(Path.Combine(dir, "xporterB"), "Stopped");
            File.WriteAllText(Path.Combine(dir, "Other"), "Running");
            Func<string> status = () => string.Join(",", services.Select(n => File.ReadAllText(Path.Combine(dir, n))));
            var helper = new ComHelper();
            // Restore before any stop throws, and so does a second SaveAndStop, so each ComHelper
            // allows one stop followed by a restore.
            Assert.Equal("Must call XporterServicesSaveAndStop first", Assert.Throws<Exception>(() => helper.XporterServicesRestore()).Message);
            Assert.True(helper.XporterServicesSaveAndStop());
            Assert.Equal("Stopped,Stopped,Running", status());
            Assert.Equal("XporterServicesSaveAndStop has already been called", Assert.Throws<Exception>(() => helper.XporterServicesSaveAndStop()).Message);
            helper.XporterServicesRestore();
            // Only XporterA, the one matching service that was running, is started again. xporterB
            // matches despite its case but was already stopped, so it stays stopped.
            Assert.Equal("Running,Stopped,Running", status());
        }
    }

    public class XmlDocumentTests
    {
        [Fact]
        public void BuildsSavesLoadsAndSelects()
        {
            var doc = new XmlDocument();
            Assert.True(doc.Root.Null);
            doc.New("order");
            doc.Root.Add("id").Value = "7";
            doc.Root.Add("item")["sku"] = "A1";
            var fileName = Path.Combine(Helper.TempDir(), "a.xml");
            doc.Save(fileName);
            doc = new XmlDocument();
            doc.Load(fileName);
            var root = doc.Root;
            Assert.Equal("7", root.Element("id").Value);
            // FirstChild is id, so its NextSibling is item, whose sku attribute survived the save
            // and load.
            Assert.Equal("A1", root.FirstChild.NextSibling["sku"]);
            Assert.True(root.Elements[1].NextSibling.Null);
            Assert.Equal("order", root.Elements[1].Parent.LocalName);
            Assert.True(root.Element("missing").Null);
            Assert.True(root.Parent.Null);

            // The {urn:x} part of the name puts the root in that namespace, and Add then gives
            // entry the same namespace.
            doc.New("{urn:x}list");
            doc.Root.Add("entry").Value = "b";
            // XPath needs the x prefix registered before it can match these elements, because an
            // unprefixed step looks in no namespace.
            doc.AddNamespace("x", "urn:x");
            var entries = doc.XPathSelect("/x:list/x:entry");
            Assert.Equal("1urn:xb", entries.Count + entries[0].Namespace + entries[0].Value);
            Assert.Contains("<entry>b</entry>", doc.ToString());
        }
    }

    public class SoapClientTests
    {
        [Fact]
        public void CallPostsEnvelopeAndWritesDebugFiles()
        {
            // Binding to port 0 makes the system choose a free port, which is released and then
            // reused in the HttpListener prefix.
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            var url = "http://127.0.0.1:" + ((IPEndPoint)socket.LocalEndpoint).Port + "/";
            socket.Stop();
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(url);
                listener.Start();
                // The task answers one request by echoing its content type and body inside <a>, so
                // the test can check what Call sent.
                Task.Run(() =>
                {
                    var context = listener.GetContext();
                    using (var writer = new StreamWriter(context.Response.OutputStream))
                        writer.Write("<a>" + context.Request.ContentType + new StreamReader(context.Request.InputStream).ReadToEnd() + "</a>");
                });
                var mask = Path.Combine(Helper.TempDir(), "{0}.xml");
                var response = new SoapClient { EndpointUrl = url, DebugFileNameMask = mask }.Call("<q/>");
                Assert.Equal("<a>text/xml; charset=utf-8<q/></a>", response);
                Assert.Equal("<q/>" + response, File.ReadAllText(string.Format(mask, "Request")) + File.ReadAllText(string.Format(mask, "Response")));
            }
        }

        [Fact]
        public void UnknownClientCertificateThrows()
        {
            var client = new SoapClient { EndpointUrl = "http://localhost/", ClientCertificateId = "00FF" };
            // The certificate lookup fails before anything is sent, so no server needs to be
            // listening.
            Assert.Contains("00FF", Assert.Throws<Exception>(() => client.Call("<q/>")).Message);
        }
    }
}
