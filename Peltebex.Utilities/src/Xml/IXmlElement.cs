/*
 * Declares a COM-visible XML element for navigation and editing. It offers child lookup and
 * creation, a Null flag, name parts, and a text value. Attributes use an indexer exposed to COM as
 * Attribute. Parent, child and sibling links complete the tree.
 */
using System.Xml;
using System.Xml.XPath;
using System.Runtime.InteropServices;

namespace Peltebex.Utilities.Xml
{
    [ComVisible(true), Guid("D862D456-484B-4BB4-BA9E-C1BE292AC976")]
    public interface IXmlElement
    {
        IXmlElement Element(string name);
        IXmlElement Add(string elementName);
        bool Null { get; }
        string Namespace { get; }
        string LocalName { get; }
        string Value { get; set; }
        [System.Runtime.CompilerServices.IndexerName("Attribute")]
        string this[string name] { get; set; }
        IXmlElement Parent { get; }
        IXmlElement FirstChild { get; }
        IXmlElement NextSibling { get; }
        IXmlElementList Elements { get; }
    }
}
