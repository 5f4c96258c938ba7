/*
 * Keeps integer game settings in options.xml, one child element per setting under the root element
 * data. MakeXMLOptions writes the defaults, while GetOption and SetOption reload the file on each
 * call, so the file must exist before either is used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;


namespace WindowsGame1
{
    static class Kasutajaliides
    {
        const string XML_DATA_HOLDER = "options.xml";
        const string XML_DATA_HOLDER_ELEMENT = "data";

        /// <summary>
        /// Any value other than 1 is shown as "no".
        /// </summary>
        public static string OnOff(int value) 
        {
            
            return (value == 1 ? "yes" : "no");
        }

        public static int GetOption(string option)
        {
            string value = "";
            // Loading sits outside the try, so a missing or unreadable file throws to the caller
            // instead of returning 0.
            XDocument xdoc = XDocument.Load(XML_DATA_HOLDER);

            IEnumerable<XElement> elements = from x in xdoc.Elements(XML_DATA_HOLDER_ELEMENT) select x;
            try
            {
                // There is only one document root, so this runs at most once. If the child is
                // missing, Element returns null and reading Value throws; the catch turns that
                // into 0, and it does the same for a value that is not a number.
                foreach (XElement el in elements)
                {
                    value = el.Element(option).Value;
                }

                return int.Parse(value);
            }
            catch (Exception x)
            {
                return 0;
            }
        }

        public static void SetOption(string option, int value)
        {
            XDocument xdoc = XDocument.Load(XML_DATA_HOLDER);
            // Every existing element with that name is removed before the new one is added, so the
            // option appears exactly once, as the last child.
            xdoc.Elements(XML_DATA_HOLDER_ELEMENT).Elements(option).Remove();

            XElement child = new XElement(option, value);
            xdoc.Element(XML_DATA_HOLDER_ELEMENT).Add(child);
            xdoc.Save(XML_DATA_HOLDER);
        }

        public static void MakeXMLOptions()
        {
            XElement data = new XElement(XML_DATA_HOLDER_ELEMENT);
            XDocument holder = new XDocument(data);
            holder.Declaration = new XDeclaration("1.0", "utf-8", "yes");

            XElement music = new XElement("music", 1);
            XElement sfx = new XElement("sfx", 1);
            XElement cheat = new XElement("cheatLine", 0);
            XElement score = new XElement("scoreLimit", 2000);
            XElement level = new XElement("startLvl", 0);
            XElement port = new XElement("port", 1234);

            holder.Element(XML_DATA_HOLDER_ELEMENT).Add(music);
            holder.Element(XML_DATA_HOLDER_ELEMENT).Add(sfx);
            holder.Element(XML_DATA_HOLDER_ELEMENT).Add(cheat);
            holder.Element(XML_DATA_HOLDER_ELEMENT).Add(score);
            holder.Element(XML_DATA_HOLDER_ELEMENT).Add(level);
            holder.Element(XML_DATA_HOLDER_ELEMENT).Add(port);
            holder.Save(XML_DATA_HOLDER);
        }
    }
}
