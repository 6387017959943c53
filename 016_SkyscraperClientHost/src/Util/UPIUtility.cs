/*
 * Reads product, release, master and build version strings from UPI/upiconfig.xml beside the
 * executing assembly and returns them as a VersionConfig. The file is scanned as key/value pairs:
 * a child of a upi_element whose value attribute names a key takes its value from the next sibling
 * element. The build is an exception and comes from the file version of a file the XML points to.
 * Any exception ends the scan and is swallowed, so fields keep their defaults ("REVIT" for the
 * product, empty strings for the rest) or whatever was read before the failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Diagnostics;
using System.Xml.Linq;


namespace SkyscraperClientHost.Util
{
    public class UPIUtility
    {
        public static VersionConfig GetUPIConfig()
        {
            string product = "REVIT";
            string release = "";
            string master = "";
            string build = "";

            VersionConfig vc = null;

            try
            {
                string Folder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

                string metaFilePath = Path.Combine(Folder, "UPI", "upiconfig.xml");
                string xml = File.ReadAllText(metaFilePath);

                XDocument mainXDoc = XDocument.Parse(xml);
                IEnumerable<XElement> itemElements =
                        mainXDoc.Descendants("upi_element");

                foreach (XElement element in itemElements)
                {
                    IEnumerable<XElement> childElements = element.Elements();
                    foreach (XElement keyElement in childElements)
                    {
                        // Children without a value attribute are skipped; when a key appears more
                        // than once the last occurrence wins.
                        if (keyElement.Attributes("value").Count() != 0)
                        {
                            switch (keyElement.Attribute("value").Value)
                            {

                                // A key with value="release" followed by a sibling with value="R1"
                                // sets release to "R1"; a key with no following element, or a
                                // sibling without a value attribute, throws and ends the whole
                                // scan.
                                case "productline":
                                    product = ((XElement)keyElement.NextNode).Attribute("value").Value;
                                    break;
                                case "release":
                                    release = ((XElement)keyElement.NextNode).Attribute("value").Value;
                                    break;


                                case "master":
                                    master = ((XElement)keyElement.NextNode).Attribute("value").Value;
                                    break;

                                case "build":
                                    // The build key's sibling is searched for a descendant whose
                                    // name attribute is FileAttributeReader; its path attribute,
                                    // taken relative to the assembly folder, names the file whose
                                    // FileVersion becomes the build.
                                    IEnumerable<XNode> childStrings =
    ((XElement)keyElement.NextNode).DescendantNodes();
                                    foreach (XElement stringElement in childStrings)
                                    {
                                        if (stringElement.Attribute("name").Value.Equals("FileAttributeReader"))
                                        {
                                            build = FileVersionInfo.GetVersionInfo(Folder + "\\" + stringElement.Attribute("path").Value).FileVersion;
                                        }
                                    }
                                    break;

                            }
                        }
                    }
                }
            }
            catch (Exception)
            {

            }

            // A VersionConfig is built on every path, including after a failure, so callers never
            // receive null.
            vc = new VersionConfig();
            vc.Product = product;
            vc.Release = release;
            vc.Master = master;
            vc.Build = build;

            return vc;
        }
    }

   

    /// <summary>
    /// Plain holder for the four version strings; Initialize trims Release, Master and Build to
    /// build the tenant name.
    /// </summary>
    public class VersionConfig
    {
        public string Product
        {
            get;
            set;
        }
        public string Release
        {
            get;
            set;
        }
        public string Master
        {
            get;
            set;
        }
        public string Build
        {
            get;
            set;
        }
    }
    
}
