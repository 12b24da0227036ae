using System;
using System.Xml;
using System.Linq;
using System.Xml.Linq;

namespace Ruast
{
    /// <summary>
    /// Every method loads the file from path, changes it and saves it at once. No state is kept
    /// between calls.
    /// </summary>
    public static class XmlSettings
    {
        #region Buttons
        /// <summary>
        /// If the settings.xml is missing - create it with the first button
        /// If settings.xml exists then append the new button at the end
        /// </summary>
        /// <param name="path"> settings.xml path </param>
        /// <param name="btn">add a new button</param>
        public static void AddButton(string path, MakeButton btn)
        {
            if (!System.IO.File.Exists(path))
            {
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Indent = true;
                settings.NewLineOnAttributes = true;
                using (XmlWriter writer = XmlWriter.Create(path, settings))
                {
                    writer.WriteStartDocument();
                    writer.WriteStartElement("Settings");

                    writer.WriteStartElement("Buttons");
                    writer.WriteStartElement("Button");

                    writer.WriteAttributeString("ID", "1");
                    writer.WriteElementString("Name", "Explorer");
                    writer.WriteElementString("Action", Environment.ExpandEnvironmentVariables(@"%windir%\explorer.exe"));
                    writer.WriteElementString("Parameter", "");
                    writer.WriteElementString("Icon", "");

                    writer.WriteEndElement();
                    writer.WriteEndElement();

                    writer.WriteStartElement("Style");
                    writer.WriteElementString("WindowOrientation", "V");
                    writer.WriteElementString("NotifyIcon", "true");
                    writer.WriteElementString("WindowColor", "#1c1c1c");
                    writer.WriteElementString("Opacity", 0.92.ToString());
                    writer.WriteElementString("Border", "0");
                    writer.WriteElementString("BorderColor", "#3f464e");

                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                    writer.Flush();
                    writer.Close();
                }
            }
            else
            {
                XDocument XmlDoc = XDocument.Load(path);
                // Appending assumes a Buttons element exists. If it is missing, Add is called on
                // null and throws.
                XElement ButtonDescendants = XmlDoc.Descendants("Buttons").FirstOrDefault();

                ButtonDescendants.Add(new XElement("Button",
                            new XAttribute("ID", btn.id),
                            new XElement("Name", btn.name),
                            new XElement("Action", btn.action),
                            new XElement("Parameter", btn.parameter),
                            new XElement("Icon", btn.icon)));

                XmlDoc.Save(path);
            }
        }

        /// <summary>
        /// Insert a new button after the button with the specified ID
        /// </summary>
        /// <param name="path">settings.xml path</param>
        /// <param name="ID_OfButtonBefore">The ID of that is before the new button</param>
        /// <param name="btn">Insert a new button</param>
        public static void InsertButton(string path, string ID_OfButtonBefore, MakeButton btn)
        {
            XDocument XmlDoc = XDocument.Load(path);

            // First throws when no button has that ID, and so does a Button without an ID
            // attribute, so the caller must pass an existing ID.
            XElement el = XmlDoc.Descendants("Button")
                            .Where(x => x.Attribute("ID").Value == ID_OfButtonBefore )
                            .First();

            el.AddAfterSelf(
                new XElement("Button", 
                            new XAttribute("ID", btn.id),
                            new XElement("Name", btn.name),
                            new XElement("Action", btn.action),
                            new XElement("Parameter", btn.parameter),
                            new XElement("Icon", btn.icon)));
            XmlDoc.Save(path);
        }

        /// <summary>
        /// Remove a button from settings.xml
        /// </summary>
        /// <param name="path">settings.xml path</param>
        /// <param name="id">ID of the button you want to delete</param>
        public static void RemoveButton(string path, string id)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(path);

            // FindButton returns null for an unknown ID, which makes the next line throw.
            XmlNode node = FindButton(doc, id);

            node.ParentNode.RemoveChild(node);
            doc.Save(path);
        }

        /// <summary>
        /// Check if the ID already exists in settings.xml
        /// This is to make sure the ID is unique before adding a new button
        /// </summary>
        /// <param name="path">settings.xml path</param>
        /// <param name="id">The ID you want to check</param>
        public static bool CheckForID(string path, string id)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(path);

            XmlNode node = FindButton(doc, id);

            // The result is inverted: true means the ID is free, not that it was found.
            if (node != null)
            {
                return false;
            }
            else
                return true;
        }

        /// <summary>
        /// Modify a button in settings.xml
        /// </summary>
        /// <param name="path">settings.xml path</param>
        /// <param name="ElementName">The element you want to modify, e.g: Name, Action, Icon etc.</param>
        /// <param name="value">The value you want to insert in the element</param>
        /// <param name="id">The id of the button that you want to modify</param>
        public static void ModifyButton(string path, string ElementName, string value, string id)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(path);

            // Both an unknown ID and a missing child element end in a null dereference here or on
            // the next line.
            XmlNode node = FindButton(doc, id).SelectSingleNode(ElementName);

            node.InnerText = value;
            doc.Save(path);
        }

        private static XmlNode FindButton(XmlDocument doc, string id)
        {
            // Returns the first button with a matching ID. Buttons without an ID attribute are
            // skipped.
            foreach (XmlNode button in doc.SelectNodes("Settings/Buttons/Button"))
            {
                XmlAttribute attribute = button.Attributes["ID"];
                if (attribute != null && attribute.Value == id)
                {
                    return button;
                }
            }
            return null;
        }
        #endregion

        #region Settings
        /// <summary>
        /// Change values in settings.xml
        /// </summary>
        /// <param name="path">settings.xml path</param>
        /// <param name="ElementName">Element name, e.g: WindowOrinetation, NotifyIcon, WindowColor etc.</param>
        /// <param name="value">Value of the element</param>
        public static void SetSettings(string path, string ElementName, string value)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(path);

            // ElementName is joined straight into the XPath, so it must be a plain element name.
            XmlNode node = doc.SelectSingleNode("Settings/Style/"+ ElementName);
            if (node == null)
            {
                // A missing element is added as the last child of the first Style element. This
                // expects Style to exist.
                XmlNode newElem = doc.CreateNode(XmlNodeType.Element, ElementName, "");
                doc.GetElementsByTagName("Style")[0].InsertAfter(newElem, doc.GetElementsByTagName("Style")[0].LastChild);
                newElem.InnerText = value;
            }
            else
            {
                node.InnerText = value;
            }

            doc.Save(path);
        }
        #endregion
    }
}
