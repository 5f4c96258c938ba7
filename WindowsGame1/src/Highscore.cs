/*
 * Stores and reads high-score entries as player elements, each holding a name and a score, under a
 * root data element in hiscore.xml. Saving loads the file, appends one player element and saves it
 * again. If the file is absent, saving first writes an empty document and then retries. The two
 * readers each load the file on their own and return arrays in document order, so index i of the
 * names matches index i of the scores only while the file stays unchanged between the calls.
 * Entries are never sorted or trimmed.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using System.IO;
#region XML STRUCTURE
/*
    <?xml version="1.0" encoding="utf-8" standalone="yes"?>
    <data>

        <player>
            <name>NAME</name>
            <score>5000</score>
        </player>
        <player>
            <name>NAME</name>
            <score>4500</score>
        </player>
    </data>

*/
#endregion

namespace WindowsGame1
{

    static class Highscore
    {

        /// <summary>
        /// The path is relative, so the file is resolved against the process's current directory.
        /// </summary>
        private const string XML_DATA_HOLDER = "hiscore.xml";
        private const string XML_DATA_HOLDER_ELEMENT = "data";

        /// <summary>
        /// Overwrites any existing file with a document holding only the empty root element, so
        /// earlier entries are lost.
        /// </summary>
        public static void MakeXMLHiScore()
        {
            XElement data = new XElement(XML_DATA_HOLDER_ELEMENT);
            XDocument xmlFile = new XDocument(data);

            XDeclaration xmlDeclaration = new XDeclaration("1.0", "utf-8", "yes");
            xmlFile.Declaration = xmlDeclaration;

            xmlFile.Save(XML_DATA_HOLDER);
        }


        public static void SaveHiScore(string name,int score)
        {
            // An empty name skips saving entirely, but a null name is not equal to "" and goes on.
            if (name != "")
            {
                if (System.IO.File.Exists(XML_DATA_HOLDER))
                {
                    XDocument xmlFile = XDocument.Load(XML_DATA_HOLDER);


                    //<player>
                    //   <name>CURRENT_VALUE</name>
                    //   <score>CURRENT_VALUE</score>
                    //</player>
                    XElement player = new XElement("player",
                                        new XElement("name", name),
                                        new XElement("score", score));

                    // New players are appended after existing ones, so the file keeps insertion
                    // order, not score order.
                    xmlFile.Element(XML_DATA_HOLDER_ELEMENT).Add(player);


                    xmlFile.Save(XML_DATA_HOLDER);
                }

                else
                {
                    MakeXMLHiScore();
                    // Once the file has been created, this call finds it and takes the append
                    // branch.
                    SaveHiScore(name, score);
                }
            }
              

        }
        public static string[] ReadHiScoreNames()
        {
            // Load sits outside the try, so a malformed file throws to the caller instead of
            // yielding this empty array.
            string[] names = new string[0];
            
            if (System.IO.File.Exists(XML_DATA_HOLDER))
            {
                
                XDocument xmlFile = XDocument.Load(XML_DATA_HOLDER);

                try
                {

                    // Create the query.
                    var matchingElements = from elements in xmlFile.Elements(XML_DATA_HOLDER_ELEMENT).Elements()
                                           select elements;

                    // The query is deferred, so it is enumerated twice: first to size the array,
                    // then to fill it.
                    int count = 0;

                    // Execute the query.
                    foreach (XElement element in matchingElements)
                    {
                        count++;
                    }

                    //We know length of element
                    //Now we can fill them in to array
                    names = new string[count];

                    // Execute the query.
                    int i = 0;
                    foreach (XElement element in matchingElements)
                    {
                        string name = element.Element("name").Value;
                        // A missing name or score child, or a non-integer score, throws and is
                        // caught below. By then names is already the sized array, so entries after
                        // the failure stay null and that array is returned.
                        int score = int.Parse(element.Element("score").Value);


                        names[i] = name;
                        i++;
                    }
                        

                        return names;
                }
                catch (Exception) { }


            }
            
            return names;
        }
        /// <summary>
        /// Walks the elements the same way as ReadHiScoreNames, so both arrays line up by index for
        /// the same file contents.
        /// </summary>
        public static int[] ReadHiScoreScores()
        {
            int[] scores = new int[0];

            if (System.IO.File.Exists(XML_DATA_HOLDER))
            {

                XDocument xmlFile = XDocument.Load(XML_DATA_HOLDER);

                try
                {

                    // Create the query.
                    var matchingElements = from elements in xmlFile.Elements(XML_DATA_HOLDER_ELEMENT).Elements()
                                           select elements;

                    int count = 0;

                    // Execute the query.
                    foreach (XElement element in matchingElements)
                    {
                        count++;
                    }

                    //We know length of element
                    //Now we can fill them in to array
                    scores = new int[count];

                    // Execute the query.
                    int i = 0;
                    foreach (XElement element in matchingElements)
                    {
                        string name = element.Element("name").Value;
                        // A score of "4500" parses to 4500. A score of "abc" throws, and the later
                        // slots of scores stay 0 in the returned array.
                        int score = int.Parse(element.Element("score").Value);


                        scores[i] = score;
                        i++;
                    }


                    return scores;
                }
                catch (Exception) { }


            }

            return scores;
        }
    }
}
