/*
 * Command-line demo that loads the XML file named by the first argument, prints order fields read
 * through the XML helpers, checks two paths, then prints the SOAP envelope built with the
 * stylesheet file named by the second argument.
 */
using System;
using System.Xml;

namespace RENMEVIA
{
    class Program
    {
        static void Main(string[] args)
        {
            XmlDocument doc = XML.ReadXmlDocumentWithInvalidCharacters(args[0]);
            string message = doc.OuterXml;

            Console.WriteLine("Numero: " + XML.getElement(message, "Numero"));
            Console.WriteLine("Descuento: " + XML.getElement(message, "Descuento"));
            Console.WriteLine("Cantidad: " + XML.getInteger(message, "Cantidad"));
            Console.WriteLine("Articulos: " + string.Join(", ", XML.getAllElements(message, "Articulo")));
            // Mode "S" upper-cases the copied child names, and the empty filter copies every child
            // of Cliente.
            Console.WriteLine("Cliente: " + XML.getChildElement(message, "Cliente", "", "S"));
            Console.WriteLine("Lineas: " + XML.getChildElement(message, "Lineas", "Linea", "L"));
            Console.WriteLine("Existe Pedido/Cliente: " + new XML().nodeExists(message, "/Pedido/Cliente"));
            Console.WriteLine("Existe Pedido/Factura: " + new XML().nodeExists(message, "/Pedido/Factura"));
            Console.WriteLine(XML.buildSOAPMessage(message, args[1]));
        }
    }
}
