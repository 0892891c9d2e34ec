/*
 * Wraps one XElement as a node whose identity is a "key" attribute, whose values are attributes
 * and whose children are elements. A tree is built with the public constructor, Add and Write, and
 * turned into text with GetXML. Text is turned back into a tree with FromXML and read with Select
 * and the Read methods. Nodes returned by Add and Select share their elements with the tree, so
 * writing to them changes the whole tree.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace FoodJournal.Database.Utils
{
    /// <summary>
    /// A keyed XML node tree: each node is an element with a "key" attribute, its values are
    /// attributes and its child nodes are elements.
    /// </summary>
    public class Serializer
    {
        const string KeyAttribute = "key";
        readonly XElement element;

        Serializer(XElement element)
        {
            this.element = element;
        }

        /// <summary>
        /// A null key is stored as an empty attribute, so every node built here has a key
        /// attribute.
        /// </summary>
        public Serializer(string elementName, string key)
            : this(new XElement(elementName, new XAttribute(KeyAttribute, key ?? "")))
        {
        }

        public static Serializer FromXML(string xml)
        {
            try
            {
                return new Serializer(XElement.Parse(xml));
            }
            catch (Exception)
            {
                // Any parse failure, including null input, gives null rather than an exception, so
                // callers must check the result.
                return null;
            }
        }

        /// <summary>
        /// Null when the attribute is absent, which can happen only for parsed XML.
        /// </summary>
        public string Key => (string)element.Attribute(KeyAttribute);

        public Serializer Add(string elementName, string key)
        {
            var child = new Serializer(elementName, key);
            element.Add(child.element);
            // Returns the child so the caller can write its values into it; the child is already
            // attached to this tree.
            return child;
        }

        // Writing a name again replaces its value (the last write wins); a null value removes it.
        public Serializer Write(string name, string value)
        {
            element.SetAttributeValue(name, value);
            return this;
        }

        public Serializer WriteIf(bool condition, string name, string value)
        {
            return condition ? Write(name, value) : this;
        }

        public string Read(string name) => (string)element.Attribute(name);

        public int ReadInt(string name)
        {
            var value = Read(name);
            // A missing attribute reads as 0, but text that is present and not an integer throws
            // FormatException.
            return value == null ? 0 : int.Parse(value, CultureInfo.InvariantCulture);
        }

        public int TryReadInt(string name)
        {
            // TryParse leaves value at 0 on failure, so a missing or malformed value both read as
            // 0.
            int.TryParse(Read(name), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value);
            return value;
        }

        public T ReadEnum<T>(string name) where T : struct
        {
            // An unknown name gives default(T), the enum's zero value; the match is
            // case-sensitive.
            Enum.TryParse(Read(name), out T value);
            return value;
        }

        /// <summary>
        /// Only direct children with that element name; each wrapper shares the child's XElement.
        /// </summary>
        public IEnumerable<Serializer> Select(string elementName) => element.Elements(elementName).Select(e => new Serializer(e));

        /// <summary>
        /// Single-line output without indentation.
        /// </summary>
        public string GetXML() => element.ToString(SaveOptions.DisableFormatting);
    }
}
