/*
 * Declares a COM-visible, read-only, indexed list of XML elements with a count.
 */
using System.Xml;
using System.Xml.XPath;
using System.Runtime.InteropServices;

namespace Peltebex.Utilities.Xml
{
    [ComVisible(true), Guid("882EFE97-8C26-420D-AC62-4E473EC7CF45")]
    public interface IXmlElementList
    {
        int Count { get; }
        IXmlElement this[int idx] { get; }
    }
}
