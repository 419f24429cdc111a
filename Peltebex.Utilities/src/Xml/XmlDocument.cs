/*
 * Wraps LINQ to XML behind a COM-visible document class that holds one XDocument, which New or
 * Load replaces, and a namespace table that XPathSelect uses to resolve prefixes. Elements come
 * back as fresh XmlElement wrappers over live nodes, so edits through them change the document. A
 * missing node becomes a wrapper whose Null is true rather than a null reference. Lists copy the
 * matched elements once, when they are built.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;

namespace Peltebex.Utilities.Xml
{
    [Guid("255E8885-A9D4-427B-B2AC-7DDCD58638A4")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    public class XmlDocument : IXmlDocument
    {
        /// <summary>
        /// The initial document has no root, so Root wraps null until New or Load is called.
        /// </summary>
        XDocument _document = new XDocument();
        XmlNamespaceManager _namespaces = new XmlNamespaceManager(new NameTable());

        public void New(string rootElementName) { _document = new XDocument(new XElement(rootElementName)); }

        public void Load(string fileName) { _document = XDocument.Load(fileName); }

        public void Save(string fileName) { _document.Save(fileName); }

        public IXmlElement Root { get { return new XmlElement(_document.Root); } }

        /// <summary>
        /// Registered prefixes outlive New and Load, since the manager is never replaced.
        /// </summary>
        public void AddNamespace(string prefix, string uri) { _namespaces.AddNamespace(prefix, uri); }

        public IXmlElementList XPathSelect(string expression)
        {
            return new XmlElementList(_document.XPathSelectElements(expression, _namespaces));
        }

        public override string ToString() { return _document.ToString(); }
    }

    public class XmlElement : IXmlElement
    {
        readonly XElement _element;

        public XmlElement(XElement element) { _element = element; }

        /// <summary>
        /// The child name takes this element's namespace. Under a root {urn:x}list,
        /// Element("entry") finds {urn:x}entry, and Add creates a child in the same way.
        /// </summary>
        public IXmlElement Element(string name) { return new XmlElement(_element.Element(_element.Name.Namespace + name)); }

        public IXmlElement Add(string elementName)
        {
            var child = new XElement(_element.Name.Namespace + elementName);
            _element.Add(child);
            return new XmlElement(child);
        }

        /// <summary>
        /// On a wrapper over a missing node only Null is usable; the other members dereference the
        /// null element and throw.
        /// </summary>
        public bool Null { get { return _element == null; } }
        public string Namespace { get { return _element.Name.NamespaceName; } }
        public string LocalName { get { return _element.Name.LocalName; } }
        public string Value { get { return _element.Value; } set { _element.Value = value; } }
        /// <summary>
        /// Reading a missing attribute gives null through the XAttribute cast, and setting null
        /// removes the attribute.
        /// </summary>
        public string this[string name] { get { return (string)_element.Attribute(name); } set { _element.SetAttributeValue(name, value); } }
        public IXmlElement Parent { get { return new XmlElement(_element.Parent); } }
        public IXmlElement FirstChild { get { return new XmlElement(_element.Elements().FirstOrDefault()); } }
        public IXmlElement NextSibling { get { return new XmlElement(_element.ElementsAfterSelf().FirstOrDefault()); } }
        public IXmlElementList Elements { get { return new XmlElementList(_element.Elements()); } }
    }

    public class XmlElementList : IXmlElementList
    {
        readonly List<XElement> _elements;

        public XmlElementList(IEnumerable<XElement> elements) { _elements = elements.ToList(); }

        public int Count { get { return _elements.Count; } }
        public IXmlElement this[int idx] { get { return new XmlElement(_elements[idx]); } }
    }
}
