/*
 * xUnit tests that pin the XML helpers: field lookups and their fallback values, child copying
 * with name-case modes and escaping, XPath checks, loading control-character references, and SOAP
 * envelopes built from stylesheet files in the temp folder, including parallel calls and failures.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace RENMEVIA
{
    public class XMLTests
    {
        /// <summary>
        /// With two Linea entries, single lookups return the first match (Cantidad 2) and list
        /// lookups return both articles.
        /// </summary>
        static string pedido = "<Pedido><Numero>7</Numero><Cliente><Nombre>Ana</Nombre><Ciudad>Lugo</Ciudad></Cliente>"
            + "<Lineas><Linea><Articulo>A</Articulo><Cantidad>2</Cantidad></Linea><Linea><Articulo>B</Articulo><Cantidad>5</Cantidad></Linea></Lineas></Pedido>";

        [Fact]
        public void readsFieldsOrTheirDefaults()
        {
            Assert.Equal("7", XML.getElement(pedido, "Numero"));
            // Missing elements fall back to sentinels: "false" for text, "-1" for integers, and a
            // one-item list holding "false" for lists.
            Assert.Equal("false", XML.getElement(pedido, "Descuento"));
            Assert.Equal("2", XML.getInteger(pedido, "Cantidad"));
            Assert.Equal("-1", XML.getInteger(pedido, "Descuento"));
            Assert.Equal(new[] { "A", "B" }, XML.getAllElements(pedido, "Articulo"));
            Assert.Equal(new[] { "false" }, XML.getAllElements(pedido, "Descuento"));
        }

        [Fact]
        public void copiesChildrenWithNamesInTheAskedCase()
        {
            // The third argument filters child names, and an empty one copies all children; the
            // fourth sets name case: "S" upper, "L" lower, empty unchanged.
            Assert.Equal("<NOMBRE>Ana</NOMBRE><CIUDAD>Lugo</CIUDAD>", XML.getChildElement(pedido, "Cliente", "", "S"));
            Assert.Equal("<nombre>Ana</nombre><ciudad>Lugo</ciudad>", XML.getChildElement(pedido, "Cliente", "", "L"));
            Assert.Equal("<linea><articulo>A</articulo><cantidad>2</cantidad></linea><linea><articulo>B</articulo><cantidad>5</cantidad></linea>",
                XML.getChildElement(pedido, "Lineas", "Linea", "L"));
            // Escaped text stays escaped in the copy, so &amp; and &lt; never become raw markup.
            Assert.Equal("<Nombre>Ana &amp; Luis &lt;SL&gt;</Nombre>", XML.getChildElement("<Cliente><Nombre>Ana &amp; Luis &lt;SL&gt;</Nombre></Cliente>", "Cliente", "", ""));
            Assert.Equal("<Linea><Articulo>A&amp;B &lt;2&gt;</Articulo></Linea>", XML.getChildElement("<Lineas><Linea><Articulo>A&amp;B &lt;2&gt;</Articulo></Linea></Lineas>", "Lineas", "Linea", ""));
        }

        [Fact]
        public void tellsWhetherAnXPathFindsANode()
        {
            Assert.True(new XML().nodeExists(pedido, "/Pedido/Cliente/Nombre"));
            Assert.False(new XML().nodeExists(pedido, "/Pedido/Factura"));
        }

        [Fact]
        public void loadsAFileWithInvalidCharacterReferences()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "<Pedido><Nota>uno&#x1;dos</Nota></Pedido>");

            // &#x1; is not a legal XML 1.0 character, yet the loader accepts it and yields U+0001.
            Assert.Equal("uno\u0001dos", XML.ReadXmlDocumentWithInvalidCharacters(file).InnerText);
            File.Delete(file);
        }
    }

    public class BuildSOAPMessageTests
    {
        /// <summary>
        /// The indent="yes" output lets the tests see whether the result was flattened onto one
        /// line.
        /// </summary>
        static string stylesheet = "<xsl:stylesheet version=\"1.0\" xmlns:xsl=\"http://www.w3.org/1999/XSL/Transform\""
            + " xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><xsl:output method=\"xml\" indent=\"yes\"/>"
            + "<xsl:template match=\"/Pedido\"><soap:Envelope><soap:Body><Alta><xsl:value-of select=\"Numero\"/></Alta></soap:Body></soap:Envelope></xsl:template>"
            + "</xsl:stylesheet>";
        static string envelope = "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body><Alta>7</Alta></soap:Body></soap:Envelope>";

        /// <summary>
        /// Each name has its own temp file, and reusing a name rewrites the same file.
        /// </summary>
        static string writeStylesheet(string name)
        {
            string path = Path.Combine(Path.GetTempPath(), "RENMEVIA_" + name + ".xslt");
            File.WriteAllText(path, stylesheet);
            return path;
        }

        [Fact]
        public void buildsTheEnvelopeOnOneLine()
        {
            string path = writeStylesheet("pedido");
            Assert.Equal(envelope, XML.buildSOAPMessage("<Pedido><Numero>7</Numero></Pedido>", path));
            Assert.Equal(envelope, XML.buildSOAPMessage("<Pedido><Numero>7</Numero></Pedido>", writeStylesheet("PROSIMULADOR")));

            string[] values = new string[200];
            // Runs 200 transforms at once on one path; index 42 must give <Alta>42</Alta>, so no
            // output mixes between calls.
            Parallel.For(0, values.Length, i => values[i] = XML.buildSOAPMessage("<Pedido><Numero>" + i + "</Numero></Pedido>", path));
            for (int i = 0; i < values.Length; i++)
            {
                Assert.Equal(envelope.Replace(">7<", ">" + i + "<"), values[i]);
            }
        }

        [Fact]
        public void returnsTheTransformOutputForAResultStylesheet()
        {
            // A file named RENMEVIA_Result.xslt returns the raw transform text, keeping the utf-16
            // declaration and two-space indentation.
            string value = XML.buildSOAPMessage("<Pedido><Numero>7</Numero></Pedido>", writeStylesheet("Result"));

            Assert.StartsWith("<?xml version=\"1.0\" encoding=\"utf-16\"?>", value);
            Assert.Contains(Environment.NewLine + "  <soap:Body>", value);
        }

        [Fact]
        public void failsWithoutAStylesheet()
        {
            // An empty path throws, but a missing file returns "" and logs an ERROR line.
            Assert.Equal("xsltPath vacio", Assert.Throws<Exception>(() => XML.buildSOAPMessage("<Pedido/>", "")).Message);

            // Console.Out is swapped to capture that log line and is restored in finally for later
            // tests.
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                Assert.Equal("", XML.buildSOAPMessage("<Pedido/>", Path.Combine(Path.GetTempPath(), "no-existe.xslt")));
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.Contains(" ERROR SMKOM.XML Error al realizar el parseo: ", output.ToString());
        }
    }
}
