/*
 * Declares a COM-visible XML document: create from a root name, load or save files, register
 * namespace prefixes, run XPath selections.
 */
using System.Xml;
using System.Xml.XPath;
using System.Runtime.InteropServices;

namespace Peltebex.Utilities.Xml
{
    [ComVisible(true), Guid("008AD558-5223-4872-AF77-C589C67DE953")]
    public interface IXmlDocument
    {
        void New(string rootElementName);
        void Load(string fileName);
        void Save(string fileName);
        IXmlElement Root { get; }
        void AddNamespace(string prefix, string uri);
        IXmlElementList XPathSelect(string expression);
        string ToString();
    }
}
