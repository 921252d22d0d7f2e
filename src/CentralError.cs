/*
 * The XML document binding that ErrorSystem.XmlLogger drives. The file it reads and writes is
 * <cerror><client ID=".."><app ID=".."><logentry><title/><utcTstamp/><id/><type/><module/>
 * <method/><message/></logentry>...</app></client></cerror>, with no XML namespace. Each element
 * type wraps one XmlNode; its child elements are reached through one generic ElementMember and
 * its attributes through AttributeMember.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

namespace CentralError
{
    /// <summary>
    ///   The whole log document, whose root element is cerror.
    ///   </summary>
    public class CentralError2
    {
        private XmlDocument _document;

        private CentralError2(XmlDocument document)
        {
            _document = document;
        }

        /// <summary>
        ///   Gets the root element cerror.
        ///   </summary>
        public ElementMember<cerrorType> cerror
        {
            get { return new ElementMember<cerrorType>(_document, "cerror", node => new cerrorType(node)); }
        }

        /// <summary>
        ///   Creates a new, empty document.
        ///   </summary>
        public static CentralError2 CreateDocument()
        {
            return new CentralError2(new XmlDocument());
        }

        /// <summary>
        ///   Loads the document from a file.
        ///   </summary>
        /// <param name="filename">XML file name</param>
        public static CentralError2 LoadFromFile(string filename)
        {
            XmlDocument document = new XmlDocument();

            document.Load(filename);

            return new CentralError2(document);
        }

        /// <summary>
        ///   Writes the whole document to a file.
        ///   </summary>
        /// <param name="filename">XML file name</param>
        /// <param name="prettyPrint">indent the elements</param>
        public void SaveToFile(string filename, bool prettyPrint)
        {
            XmlWriterSettings settings = new XmlWriterSettings();

            settings.Indent = prettyPrint;

            using (XmlWriter writer = XmlWriter.Create(filename, settings))
            {
                _document.Save(writer);
            }
        }
    }

    /// <summary>
    ///   Wraps one element of the document.
    ///   </summary>
    public class ElementType
    {
        private XmlNode _node;

        /// <summary>
        ///   Wraps the given element.
        ///   </summary>
        /// <param name="node">the element</param>
        public ElementType(XmlNode node)
        {
            _node = node;
        }

        /// <summary>
        ///   Gets the wrapped element.
        ///   </summary>
        protected XmlNode Node
        {
            get { return _node; }
        }
    }

    /// <summary>
    ///   An element that holds text.
    ///   </summary>
    public class TextElement : ElementType
    {
        /// <summary>
        ///   Wraps the given element.
        ///   </summary>
        /// <param name="node">the element</param>
        public TextElement(XmlNode node) : base(node)
        {
        }

        /// <summary>
        ///   Gets or sets the element's text.
        ///   </summary>
        public string Value
        {
            get { return Node.InnerText; }
            set { Node.InnerText = value; }
        }
    }

    /// <summary>
    ///   The child elements of one name under a parent node, in document order.
    ///   </summary>
    /// <typeparam name="T">the wrapper of each child</typeparam>
    public class ElementMember<T> : IEnumerable<T> where T : class
    {
        private XmlNode _parent;
        private string _name;
        private Func<XmlNode, T> _wrap;

        /// <summary>
        ///   The children named name under parent, each wrapped by wrap.
        ///   </summary>
        /// <param name="parent">the parent node</param>
        /// <param name="name">the children's element name</param>
        /// <param name="wrap">makes the wrapper of a child</param>
        public ElementMember(XmlNode parent, string name, Func<XmlNode, T> wrap)
        {
            _parent = parent;
            _name = name;
            _wrap = wrap;
        }

        /// <summary>
        ///   Gets the first child of this name, or null when there is none.
        ///   </summary>
        public T First
        {
            get
            {
                foreach (T child in this)
                {
                    return child;
                }

                return null;
            }
        }

        /// <summary>
        ///   Adds a new child of this name after the parent's last child.
        ///   </summary>
        /// <returns>the new child</returns>
        public T Append()
        {
            XmlDocument document = _parent as XmlDocument ?? _parent.OwnerDocument;

            return _wrap(_parent.AppendChild(document.CreateElement(_name)));
        }

        /// <summary>
        ///   Yields each child of this name in document order.
        ///   </summary>
        public IEnumerator<T> GetEnumerator()
        {
            foreach (XmlNode child in _parent.ChildNodes)
            {
                if (child.NodeType == XmlNodeType.Element && child.Name == _name) yield return _wrap(child);
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    ///   One attribute of an element.
    ///   </summary>
    public class AttributeMember
    {
        private XmlNode _owner;
        private string _name;

        /// <summary>
        ///   The attribute named name on owner.
        ///   </summary>
        /// <param name="owner">the element</param>
        /// <param name="name">the attribute's name</param>
        public AttributeMember(XmlNode owner, string name)
        {
            _owner = owner;
            _name = name;
        }

        /// <summary>
        ///   Gets or sets the attribute's value; null when the element has no such attribute.
        ///   </summary>
        public string Value
        {
            get
            {
                XmlAttribute attribute = _owner.Attributes[_name];

                return attribute == null ? null : attribute.Value;
            }
            set { ((XmlElement)_owner).SetAttribute(_name, value); }
        }
    }

    /// <summary>
    ///   The root element, which holds the clients.
    ///   </summary>
    public class cerrorType : ElementType
    {
        /// <summary>
        ///   Wraps the given element.
        ///   </summary>
        /// <param name="node">the element</param>
        public cerrorType(XmlNode node) : base(node)
        {
        }

        /// <summary>
        ///   Gets the client elements.
        ///   </summary>
        public ElementMember<clientType> client
        {
            get { return new ElementMember<clientType>(Node, "client", node => new clientType(node)); }
        }
    }

    /// <summary>
    ///   A client, which holds its applications.
    ///   </summary>
    public class clientType : ElementType
    {
        /// <summary>
        ///   Wraps the given element.
        ///   </summary>
        /// <param name="node">the element</param>
        public clientType(XmlNode node) : base(node)
        {
        }

        /// <summary>
        ///   Gets the attribute ID.
        ///   </summary>
        public AttributeMember ID
        {
            get { return new AttributeMember(Node, "ID"); }
        }

        /// <summary>
        ///   Gets the app elements.
        ///   </summary>
        public ElementMember<appType> app
        {
            get { return new ElementMember<appType>(Node, "app", node => new appType(node)); }
        }
    }

    /// <summary>
    ///   An application, which holds its log entries.
    ///   </summary>
    public class appType : ElementType
    {
        /// <summary>
        ///   Wraps the given element.
        ///   </summary>
        /// <param name="node">the element</param>
        public appType(XmlNode node) : base(node)
        {
        }

        /// <summary>
        ///   Gets the attribute ID.
        ///   </summary>
        public AttributeMember ID
        {
            get { return new AttributeMember(Node, "ID"); }
        }

        /// <summary>
        ///   Gets the logentry elements.
        ///   </summary>
        public ElementMember<logentryType> logentry
        {
            get { return new ElementMember<logentryType>(Node, "logentry", node => new logentryType(node)); }
        }
    }

    /// <summary>
    ///   One log entry.
    ///   </summary>
    public class logentryType : ElementType
    {
        /// <summary>
        ///   Wraps the given element.
        ///   </summary>
        /// <param name="node">the element</param>
        public logentryType(XmlNode node) : base(node)
        {
        }

        /// <summary>
        ///   Gets the title elements.
        ///   </summary>
        public ElementMember<TextElement> title
        {
            get { return Text("title"); }
        }

        /// <summary>
        ///   Gets the utcTstamp elements.
        ///   </summary>
        public ElementMember<TextElement> utcTstamp
        {
            get { return Text("utcTstamp"); }
        }

        /// <summary>
        ///   Gets the id elements.
        ///   </summary>
        public ElementMember<TextElement> id
        {
            get { return Text("id"); }
        }

        /// <summary>
        ///   Gets the type elements.
        ///   </summary>
        public ElementMember<TextElement> type2
        {
            get { return Text("type"); }
        }

        /// <summary>
        ///   Gets the module elements.
        ///   </summary>
        public ElementMember<TextElement> module
        {
            get { return Text("module"); }
        }

        /// <summary>
        ///   Gets the method elements.
        ///   </summary>
        public ElementMember<TextElement> method
        {
            get { return Text("method"); }
        }

        /// <summary>
        ///   Gets the message elements.
        ///   </summary>
        public ElementMember<TextElement> message
        {
            get { return Text("message"); }
        }

        private ElementMember<TextElement> Text(string name)
        {
            return new ElementMember<TextElement>(Node, name, node => new TextElement(node));
        }
    }
}
