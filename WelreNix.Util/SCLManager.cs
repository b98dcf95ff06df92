/*
 * Loads an XML file and prepares a namespace manager binding "scl" to the SCL namespace, so
 * callers can run prefixed XPath queries on the returned document.
 */
using System;
using System.Xml;
using NLog;

namespace WelreNix.Util
{
    public class SCLManager
    {
        private static Logger logger = LogManager.GetLogger("Util.SCLManager");
        public XmlNamespaceManager XMLManager { get; private set; }

        public XmlDocument Load(string fileName)
        {
            try
            {
                var doc = new XmlDocument();
                doc.Load(fileName);
                XMLManager = new XmlNamespaceManager(doc.NameTable);
                XMLManager.AddNamespace("scl", Constants.NAMESPACENAME);

                return doc;
            }
            catch (Exception ex)
            {
                logger.ErrorException("Error loading SCL file on XML Manager", ex);
                // On any load or parse failure this returns null, and XMLManager keeps the value
                // from the previous successful Load.
                return null;
            }


        }


    }
}
