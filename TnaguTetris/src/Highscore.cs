/*
 * Keeps a high-score list in an XML file: each saved entry becomes a player element with name and
 * score children under a root data element, with both values passed through Krypteerimine before
 * writing and back through it when read. SaveHiScore creates the file on first use and then calls
 * itself once to append. The two read methods load the file separately and return parallel arrays
 * in document order, so index i of the names matches index i of the scores if the file is not
 * changed between the two reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Xna.Framework;
using System.IO;


namespace TnaguTetris
{
    class Highscore
    {
        /// <summary>
        /// Relative path, so the file is resolved against the process's current working directory.
        /// </summary>
        private const string XML_DATA_HOLDER = "hiscore.xml";
        private const string XML_DATA_HOLDER_ELEMENT = "data";

        public void MakeXMLHiScore()
        {
            // The root element has to exist because SaveHiScore appends to it; Save overwrites any
            // file already at the path.
            XElement data = new XElement(XML_DATA_HOLDER_ELEMENT);
            XDocument xdoc = new XDocument(data);
            XDeclaration xdec = new XDeclaration("1.0", "utf-8", "yes");
            xdoc.Declaration = xdec;
            xdoc.Save(XML_DATA_HOLDER);
        }

        public void SaveHiScore(string name, int score)
        {
            // An empty name is dropped without writing anything.
            if (name != "")
            {
                string crScore = Krypteerimine.KrypteeriTulemus(score); 
                string crName = Krypteerimine.KrypteeriNimi(name);

                if (File.Exists(XML_DATA_HOLDER))
                {
                    XDocument hiscoreXMLFile = XDocument.Load(XML_DATA_HOLDER);
                    XElement player = new XElement("player",
                                                   new XElement("name", crName),
                                                   new XElement("score", crScore));
                    hiscoreXMLFile.Element(XML_DATA_HOLDER_ELEMENT).Add(player);
                    hiscoreXMLFile.Save(XML_DATA_HOLDER);
                }
                else
                {
                    MakeXMLHiScore();
                    // The recursion stops after one call because the file now exists; Save throws
                    // rather than returning if it cannot write.
                    SaveHiScore(name, score);
                }
            }
        }

        public string[] ReadHiScoreNames()
        {
            string[] hiNames = new string[0];

            if (File.Exists(XML_DATA_HOLDER))
            {
                XDocument hiscoreXMLFile = XDocument.Load(XML_DATA_HOLDER);
                try
                {
                    // Takes every child of the root, not only player elements.
                    IEnumerable<XElement> rows = from x in hiscoreXMLFile.Elements(XML_DATA_HOLDER_ELEMENT).Elements() select x;

                    int count = 0;
                    foreach (var row in rows)
                    {
                        count++;
                    }

                    // The query is lazy, so counting and filling each walk the same loaded
                    // document and see the same number of rows.
                    hiNames = new string[count];
                    int i = 0;
                    foreach (var row in rows)
                    {
                        // A row without a name element throws here and is caught, leaving later
                        // slots null in the already sized array.
                        string deName = Krypteerimine.DeKrypteeriNimi(row.Element("name").Value);
                        hiNames[i] = deName;
                        i++;

                    }
                    return hiNames;
                }
                catch (Exception)
                {

                }
            }
            return hiNames;
        }

        public int[] ReadHiScoreScores()
        {
            int[] hiScores = new int[0];

            if (File.Exists(XML_DATA_HOLDER))
            {
                XDocument hiscoreXMLFile = XDocument.Load(XML_DATA_HOLDER);

                try
                {
                    IEnumerable<XElement> rows = from x in hiscoreXMLFile.Elements(XML_DATA_HOLDER_ELEMENT).Elements() select x;

                    int count = 0;
                    foreach (var row in rows)
                    {
                        count++;
                    }

                    hiScores = new int[count];
                    int i = 0;
                    foreach (var row in rows)
                    {
                        // As with names, a row missing score throws and leaves the remaining slots
                        // at 0.
                        int deScore = Krypteerimine.DeKrypteeriTulemus(row.Element("score").Value);
                        hiScores[i] = deScore;
                        i++;
                    }
                    return hiScores;
                }
                catch (Exception)
                {

                }
            }
            return hiScores;
        }

    }
}
