using System.Dynamic;
using System.Linq;
using System.Xml.Linq;

namespace SAPhelpers
{
    /// <summary>
    /// Gives dynamic member access to an XML tree by local names. An attribute is tried first, then
    /// child elements.
    /// </summary>
    public class DynamicXml : DynamicObject
    {
        private XElement _root;
        private DynamicXml(XElement root)
        {
            _root = root;
        }

        public static DynamicXml Parse(string xmlString)
        {
            return new DynamicXml(RemoveNamespaces(XDocument.Parse(xmlString).Root));
        }

        public static DynamicXml Load(string filename)
        {
            return new DynamicXml(RemoveNamespaces(XDocument.Load(filename).Root));
        }

        /// <summary>
        /// Rebuilds the tree with local names only and drops namespace declarations, so members
        /// match names without prefixes. A leaf keeps its text. An element with children keeps only
        /// its child elements and attributes, not its own text.
        /// </summary>
        private static XElement RemoveNamespaces(XElement xElem)
        {
            var attributes = (from a in xElem.Attributes()
                              where !a.IsNamespaceDeclaration
                              select new XAttribute(a.Name.LocalName, a.Value)).ToList();
            if (!xElem.HasElements)
            {
                var xElement = new XElement(xElem.Name.LocalName, attributes);
                xElement.Value = xElem.Value;
                return xElement;
            }
            var element = new XElement(xElem.Name.LocalName, from e in xElem.Elements() select RemoveNamespaces(e));
            element.Add(attributes);
            return element;
        }

        /// <summary>
        /// An attribute wins over a child element of the same name.
        /// </summary>
        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            result = null;

            // first see if it is an attribute name
            var att = _root.Attribute(binder.Name);
            if (att != null)
            {
                // if so, return its value
                result = att.Value;
                return true;
            }

            // otherwise, see if it is a child element name
            var nodes = _root.Elements(binder.Name);
            var count = nodes.Count();
            if (count > 1)
            {
                // if more than one element exists with this name, return all of them 
                result = nodes.Select(n => (!n.HasElements) ? (dynamic)n.Value : new DynamicXml(n)).ToList();
                return true;
            }

            // otherwise, return the element with this name (if it exists)
            var node = _root.Element(binder.Name);
            if (node != null)
            {
                // if it has child elements or attributes, return a dynamic xml wrapping it
                // otherwise, simply return its value
                result = (!node.HasElements && !node.HasAttributes) ? (dynamic)node.Value : new DynamicXml(node);
                return true;
            }

            // return null if there is no match rather than raising an exception
            return true;
        }
    }
}
