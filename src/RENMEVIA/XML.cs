/*
 * Static helpers that parse an XML string and pull values out of it: the first or every text of a
 * tag, a child element rebuilt as a markup string, or a message produced by an XSLT stylesheet.
 * Most of them parse the whole message again with XmlDocument on every call, so each lookup costs
 * a full parse. getElement, getChildElement, getInteger and getAllElements catch parse errors,
 * write them to the console and return whatever value they held at that point. buildSOAPMessage
 * reports failures through the shared LOG instance instead, while nodeExists lets parse errors
 * reach the caller.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml;

namespace RENMEVIA
{
    public class XML
    {
        /// <summary>
        /// Source tag that buildSOAPMessage passes on each of its log calls, together with the
        /// single static LOG instance below.
        /// </summary>
        static string logLoc = "SMKOM.XML";
        static LOG log = new LOG();

        /// <summary>
        /// Searches the whole document in document order and returns the InnerText of the first
        /// element named campo. It returns "false" when no such element exists and "" when the
        /// message does not parse, so a tag whose text is literally "false" reads the same as a
        /// missing tag.
        /// </summary>
        public static string getElement(string message, string campo)
        {
            string element = "";

            try
            {
                XmlDocument xDoc = new XmlDocument();
                xDoc.LoadXml(message);

                XmlNodeList nodes = xDoc.GetElementsByTagName(campo);
                if (nodes.Count > 0)
                {
                    element = nodes.Item(0).InnerText;
                }
                else
                {
                    element = "false";
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

            return element;
        }

        /// <summary>
        /// Instance method, unlike the others. It evaluates node as an XPath expression and sets
        /// the flag when a matched node has no child element named innerNode. With no matches the
        /// result is false. LoadXml and SelectNodes sit outside the try, so malformed XML or XPath
        /// throws to the caller.
        /// </summary>
        public bool nodeExists(string message, string node)
        {
            bool exists = false;

            XmlDocument xDoc = new XmlDocument();
            xDoc.LoadXml(message);

            var nodes = xDoc.SelectNodes(node);

            foreach (XmlNode oNode in nodes)
            {
                try
                {
                    if (oNode["innerNode"] == null)
                        exists = true;
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Error nodeExists: " + ex.Message);
                    exists = false;
                }
            }

            return exists;
        }

        /// <summary>
        /// CheckCharacters = false lets the reader accept characters outside the allowed XML range
        /// instead of throwing. MoveToContent skips the declaration, whitespace and comments, so
        /// the loaded document starts at the root element.
        /// </summary>
        public static XmlDocument ReadXmlDocumentWithInvalidCharacters(string filename)
        {
            XmlDocument doc = new XmlDocument();
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.CheckCharacters = false;

            using (XmlReader reader = XmlReader.Create(filename, settings))
            {
                reader.MoveToContent();
                doc.Load(reader);
            }

            return doc;
        }

        /// <summary>
        /// Takes the first element named campo. When subnode is empty, it re-emits each direct
        /// child as &lt;name&gt;text&lt;/name&gt;, flattening any nested markup to its text.
        /// toupper "S" uppercases names, "L" lowercases them, and any other value keeps them.
        /// Example: &lt;a&gt;&lt;Id&gt;1&amp;amp;2&lt;/Id&gt;&lt;/a&gt; with campo "a" and "S"
        /// gives "&lt;ID&gt;1&amp;amp;2&lt;/ID&gt;". If campo is absent or a child is not an
        /// element, the exception is caught and the text built so far is returned.
        /// </summary>
        public static string getChildElement(string message, string campo, string subnode, string toupper)
        {
            string element = "";
            string node_name = "";
            string sub_node_name = "";

            try
            {
                XmlDocument xDoc = new XmlDocument();
                xDoc.LoadXml(message);

                XmlNodeList nodes = xDoc.GetElementsByTagName(campo);

                if (subnode == "")
                {
                    foreach (XmlNode node in nodes[0])
                    {
                        XmlElement childElement = (XmlElement)node;
                        if (toupper == "S")
                        {
                            node_name = childElement.Name.ToUpper();
                        }
                        else if (toupper == "L")
                        {
                            node_name = childElement.Name.ToLower();
                        }
                        else
                        {
                            node_name = childElement.Name;
                        }

                        // InnerText is already unescaped, so it is escaped again. & goes first so
                        // the &lt; and &gt; added next are not escaped twice, and "a<b" becomes
                        // "a&lt;b".
                        element += "<" + node_name + ">" + childElement.InnerText.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;") + "</" + node_name + ">";
                    }
                }
                else
                {
                    // With a subnode, every descendant of the first campo element that is named
                    // subnode is wrapped in its own tag. Its child nodes are emitted one level
                    // deep, each flattened to its text.
                    XmlNodeList nodesFound = ((XmlElement)nodes[0]).GetElementsByTagName(subnode);
                    foreach (XmlNode node in nodesFound)
                    {
                        XmlElement subnodeElement = (XmlElement)node;
                        if (toupper == "S")
                        {
                            node_name = subnodeElement.Name.ToUpper();
                        }
                        else if (toupper == "L")
                        {
                            node_name = subnodeElement.Name.ToLower();
                        }
                        else
                        {
                            node_name = subnodeElement.Name;
                        }

                        element += "<" + node_name + ">";

                        for (int i = 0; i < subnodeElement.ChildNodes.Count; i++)
                        {
                            if (toupper == "S")
                            {
                                sub_node_name = subnodeElement.ChildNodes[i].Name.ToUpper();
                            }
                            else if (toupper == "L")
                            {
                                sub_node_name = subnodeElement.ChildNodes[i].Name.ToLower();
                            }
                            else
                            {
                                sub_node_name = subnodeElement.ChildNodes[i].Name;
                            }

                            element += "<" + sub_node_name + ">" + subnodeElement.ChildNodes[i].InnerText.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;") + "</" + sub_node_name + ">";
                        }

                        element += "</" + node_name + ">";
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

            return element;
        }

        /// <summary>
        /// Same lookup as getElement, but with "-1" as the missing-tag value. The text is returned
        /// unparsed, so non-numeric content passes through as is.
        /// </summary>
        public static string getInteger(string message, string campo)
        {
            string element = "";

            try
            {
                XmlDocument xDoc = new XmlDocument();
                xDoc.LoadXml(message);

                XmlNodeList nodes = xDoc.GetElementsByTagName(campo);
                if (nodes.Count > 0)
                {
                    element = nodes.Item(0).InnerText;
                }
                else
                {
                    element = "-1";
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

            return element;
        }

        /// <summary>
        /// Runs the XSLT at xsltPath over message, writing with the stylesheet's own
        /// OutputSettings. An empty path throws before the try, so that exception reaches the
        /// caller. Any later failure is logged, and "" is returned.
        /// </summary>
        public static string buildSOAPMessage(string message, string xsltPath, string encoding = "utf-8")
        {
            log.Info(logLoc, "Se comienza el proceso de parseo");
            string result = string.Empty;
            string value = string.Empty;
            UTF8Encoding encUtf = new UTF8Encoding(false);
            // The Guid keeps concurrent calls from sharing a file. The path is relative to the
            // working directory, and if the folder is missing the write throws and is logged.
            string fileTemporal = "Data\\Socrates\\buildSOAPMessage_temp_" + Guid.NewGuid().ToString() + ".xml";

            if (xsltPath == "")
            {
                throw new Exception("xsltPath vacio");
            }
            else
            {
                try
                {
                    using (StringReader stringReader = new StringReader(message))
                    {
                        using (XmlReader xmlReader = XmlReader.Create(stringReader))
                        {
                            System.Xml.Xsl.XslCompiledTransform xslTransformer = new System.Xml.Xsl.XslCompiledTransform();
                            xslTransformer.Load(xsltPath);

                            using (StringWriter stringWriter = new StringWriter())
                            {
                                using (XmlWriter xmlWriter = XmlWriter.Create(stringWriter, xslTransformer.OutputSettings))
                                {
                                    xslTransformer.Transform(xmlReader, xmlWriter);
                                    result = stringWriter.ToString();
                                }
                            }
                        }
                    }

                    // Paths containing "Result" return the raw transform output. All others are
                    // written to and read back from the temporary file as UTF-8 without a BOM, and
                    // then reparsed.
                    if (!xsltPath.Contains("Result"))
                    {
                        File.WriteAllText(fileTemporal, result, encUtf);
                        string textFile = File.ReadAllText(fileTemporal, encUtf);

                        if (xsltPath.Contains("PROSIMULADOR"))
                        {
                            File.Delete(fileTemporal);
                            value = textFile.Replace("utf-16", encoding);
                            // Reparsing through XElement and serializing with DisableFormatting
                            // yields just the root element on one line, with no declaration and no
                            // indentation.
                            value = System.Xml.Linq.XElement.Parse(value).ToString(System.Xml.Linq.SaveOptions.DisableFormatting);
                        }
                        else
                        {
                            // Here the file is deleted only after parsing succeeds. If
                            // XDocument.Parse throws, the temporary file stays on disk.
                            System.Xml.Linq.XDocument xDoc = System.Xml.Linq.XDocument.Parse(textFile);
                            File.Delete(fileTemporal);

                            value = xDoc.ToString().Replace("utf-16", encoding);
                            value = System.Xml.Linq.XElement.Parse(value).ToString(System.Xml.Linq.SaveOptions.DisableFormatting);
                        }
                    }
                    else
                    {
                        value = result;
                    }
                }
                catch (Exception err)
                {
                    log.Error(logLoc, "Error al realizar el parseo: " + err.Message);
                }
            }

            return value;
        }

        /// <summary>
        /// Returns the InnerText of every element named campo in document order, so
        /// &lt;r&gt;&lt;x&gt;1&lt;/x&gt;&lt;x&gt;2&lt;/x&gt;&lt;/r&gt; with "x" gives {"1","2"}. A
        /// missing tag gives {"false"}, and a parse failure gives a one-slot array holding null.
        /// </summary>
        public static string[] getAllElements(string message, string campo)
        {
            string[] element = new string[1];
            int i = 0;

            try
            {
                XmlDocument xDoc = new XmlDocument();
                xDoc.LoadXml(message);

                XmlNodeList nodes = xDoc.GetElementsByTagName(campo);
                if (nodes.Count > 0)
                {
                    element = new string[nodes.Count];

                    for (i = 0; i < nodes.Count; i++)
                    {
                        element[i] = nodes.Item(i).InnerText;
                    }
                }
                else
                {
                    element[0] = "false";
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

            return element;
        }
    }
}
