/*
 * Extends XmlDocument with a namespace manager and adds readers that do not throw: each lookup
 * catches any failure and falls back to an empty string or true. All element queries use the "ns"
 * prefix, so NamespaceManager must have that prefix registered before any call, or every lookup
 * quietly returns empty.
 */
using System.Xml;

namespace TheraMon2Client.Communication.Interfaces
{
    public class TheraMonXmlDocument : XmlDocument
    {
        public XmlNamespaceManager NamespaceManager { get; set; }
    }

    public static class TheraMonXmlDocumentExtensions
    {
        public static string GetTheraMonValue(this TheraMonXmlDocument doc, string key)
        {
            try
            {
                // The // path finds the first element with that name anywhere in the document, at
                // any depth.
                var node = doc.SelectSingleNode($"//ns:{key}", doc.NamespaceManager);
                if (node != null)
                {
                    return node.InnerText;
                }
            }
            catch { }

            return string.Empty;
        }

        public static string GetTheraMonValue(this TheraMonXmlDocument doc, XmlElement root, string key)
        {
            try
            {
                // Without //, only direct children of root match, so nested elements of the same
                // name are not picked up.
                var node = root.SelectSingleNode($"ns:{key}", doc.NamespaceManager);
                if (node != null)
                {
                    return node.InnerText;
                }
            }
            catch { }

            return string.Empty;
        }

        public static string GetTheraMonScalar(this TheraMonXmlDocument doc)
        {
            try
            {
                if (doc.DocumentElement != null)
                {
                    return doc.DocumentElement.InnerText;
                }
            }
            catch { }

            return string.Empty;
        }

        public static bool GetTheraMonIsNull(this TheraMonXmlDocument doc)
        {
            try
            {
                if (doc.DocumentElement != null)
                {
                    // GetAttribute matches the qualified name literally, so the nil attribute is
                    // found only when its prefix is written as "i".
                    if (doc.DocumentElement.GetAttribute("i:nil") == "true")
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch { }

            // A missing root element or an error counts as null.
            return true;
        }

        public static bool GetTheraMonListIsEmpty(this TheraMonXmlDocument doc)
        {
            try
            {
                if (doc.DocumentElement != null)
                {
                    // ChildNodes counts every node, including text and whitespace, not just
                    // elements.
                    if (doc.DocumentElement.ChildNodes.Count > 0)
                    {
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
            }
            catch { }

            return true;
        }
    }
}
