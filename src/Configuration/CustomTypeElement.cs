/*
 * Configuration element whose required type attribute names a class, converted to a Type. It keeps
 * the element's raw XML, so child nodes the base class does not know stay available through
 * ChildNodes. CreateInstance then builds an object of that type, passing those children to its
 * constructor when there are any. Unrecognized attributes and child elements are accepted rather
 * than raising errors.
 */
using System;
using System.Configuration;
using System.ComponentModel;
using System.Xml;
using System.Text;
using System.Diagnostics;

namespace Midaro.ServiceConnector.Configuration
{
    public class CustomTypeElement : ConfigurationElement
    {
        /// <summary>
        /// Whole element with its children as read from the file; null until DeserializeElement
        /// runs or Reset copies it from a parent.
        /// </summary>
        private XmlDocument _elementXml;

        [ConfigurationProperty("type", IsRequired = true)]
        [TypeConverter(typeof(TypeNameConverter))]
        public Type Type
        {
            // TypeNameConverter turns the attribute text into a Type when the element is read.
            get { return (Type)this["type"]; }
            set { this["type"] = value; }
        }

        public XmlNodeList ChildNodes
        {
            get
            {
                if (null == _elementXml)
                    return null;

                Debug.Assert(_elementXml.ChildNodes.Count == 1, "There should be always one node, or not??");
                // The document's only child is the element itself, so its children are the nested
                // nodes.
                XmlNodeList nodes = _elementXml.ChildNodes[0].ChildNodes;
                // An element with no children yields null, which makes CreateInstance use the
                // parameterless constructor.
                return nodes.Count == 0 ? null : nodes;
            }
        }

        /// <summary>
        /// The raw XML is captured first, because the base reader consumes it; a second reader over
        /// the element without its children then feeds the base class.
        /// </summary>
        protected override void DeserializeElement(System.Xml.XmlReader reader, bool serializeCollectionKey)
        {
            _elementXml = new XmlDocument();
            // ReadOuterXml also moves the reader past the element.
            _elementXml.LoadXml(reader.ReadOuterXml());

            // CloneNode(false) keeps the element and its attributes but drops the children, so the
            // base class sees only attributes; the Max quotas lift this reader's size limits.
            using (XmlReader elementReader = XmlDictionaryReader.CreateTextReader(
                Encoding.UTF8.GetBytes(_elementXml.DocumentElement.CloneNode(false).OuterXml),
                XmlDictionaryReaderQuotas.Max))
            {
                // Moves the new reader onto the element, where the base class expects to start.
                elementReader.Read();
                base.DeserializeElement(elementReader, serializeCollectionKey);
            }
        }

        /// <summary>
        /// Copies made for another configuration level keep the captured XML.
        /// </summary>
        protected override void Reset(ConfigurationElement parentElement)
        {
            base.Reset(parentElement);
            // The cast assumes the parent is also a CustomTypeElement.
            _elementXml = ((CustomTypeElement)parentElement)._elementXml;
        }

        protected override bool OnDeserializeUnrecognizedAttribute(string name, string value)
        {
            // Returning true marks every attribute other than type as handled.
            return true;
        }

        protected override bool OnDeserializeUnrecognizedElement(string elementName, XmlReader reader)
        {
            // Returning true accepts any child element, which stays reachable through ChildNodes.
            return true;
        }

        public object CreateInstance()
        {
            // With children, the type needs a public constructor that takes an XmlNodeList;
            // without them, a parameterless one.
            if (null != ChildNodes)
                return Activator.CreateInstance(Type, new object[] { ChildNodes });
            else
                return Activator.CreateInstance(Type);
        }
    }
}
