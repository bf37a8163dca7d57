/*
 * Persists the recording queue as XML. Save builds a root element carrying a version attribute,
 * with one child per entry holding its URL, portal name and movie name, and overwrites the file.
 * Load reads those children back into the given collection. Both log any exception as a warning
 * instead of throwing; a missing file leaves the collection unchanged, while an error partway
 * through keeps the entries already added.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using System.Xml;
using BelsaTra.Utils;

namespace Capture
{
    internal class CaptureVideoQueuedRecordingStorage
    {
        public CaptureVideoQueuedRecordingStorage()
        {

        }

        public void SetFilePath(string filePath)
        {
            _filePath = filePath;
        }

        /// <summary>
        /// Entries without a URL are skipped, and child elements with other names are ignored. Ids
        /// are drawn from QueuedItem's counter, not from the file, so they differ between sessions.
        /// </summary>
        public void Load(ObservableCollection<CaptureVideoQueuedRecording.QueuedItem> queuedItems)
        {
            TextReader textReader = null;

            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                // With a null resolver, external DTDs or entities referenced by the file are not
                // fetched.
                xmlDoc.XmlResolver = null;
                // The final true turns on byte order mark detection, so a file in another Unicode
                // encoding that starts with a BOM is still read correctly.
                textReader = new StreamReader(_filePath, Encoding.UTF8, true);

                xmlDoc.Load(textReader);

                {
                    string version = null;
                    XmlNode xmlQueue = xmlDoc.SelectSingleNode("//" + XmlItemList);

                    if (xmlQueue != null)
                    {
                        if (xmlQueue.Attributes != null && xmlQueue.Attributes.Count > 0)
                        {
                            version = xmlQueue.Attributes["version"].Value;
                        }
                    }

                    // The descendant axes match Item elements at any depth below any QueuedItems
                    // element, not only its direct children.
                    XmlNodeList xmlItemList = xmlDoc.SelectNodes("//" + XmlItemList + "//" + XmlItem);

                    foreach (XmlNode xmlItem in xmlItemList)
                    {
                        // The URL is filled from the child elements below, so the entry starts
                        // with a null URL.
                        CaptureVideoQueuedRecording.QueuedItem queuedItem = new CaptureVideoQueuedRecording.QueuedItem(null);

                        foreach (XmlNode xmlItemNode in xmlItem.ChildNodes)
                        {
                            if (xmlItemNode.Name == XmlItemUrl)
                            {
                                queuedItem.Url = xmlItemNode.InnerText;
                            }
                            else if (xmlItemNode.Name == XmlItemPortalName)
                            {
                                queuedItem.PortalName = xmlItemNode.InnerText;
                            }
                            else if (xmlItemNode.Name == XmlItemMovieName)
                            {
                                queuedItem.MovieName = xmlItemNode.InnerText;
                            }
                        }

                        if ( !string.IsNullOrEmpty(queuedItem.Url))
                            queuedItems.Add(queuedItem);
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.Instance().WriteLog(LogLevels.logWARN, exception.Message);
            }
            finally
            {
                if (textReader != null)
                    textReader.Dispose();
            }
        }

        public void Save(ObservableCollection<CaptureVideoQueuedRecording.QueuedItem> queuedItems)
        {
            TextWriter textWriter = null;

            try
            {
                // The whole document is built in memory before the file is opened, so an exception
                // while building it leaves the existing file untouched.
                XmlDocument doc = new XmlDocument();
                XmlElement xmlQueue = doc.CreateElement(XmlItemList);
                xmlQueue.SetAttribute("version", Version);

                foreach (CaptureVideoQueuedRecording.QueuedItem queuedItem in queuedItems)
                {
                    XmlElement xmlItem = doc.CreateElement(XmlItem);

                    XmlElement xmlUrl = doc.CreateElement(XmlItemUrl);
                    xmlUrl.InnerText = queuedItem.Url;
                    xmlItem.AppendChild(xmlUrl);

                    XmlElement xmlPortalName = doc.CreateElement(XmlItemPortalName);
                    xmlPortalName.InnerText = queuedItem.PortalName;
                    xmlItem.AppendChild(xmlPortalName);

                    XmlElement xmlMovieName = doc.CreateElement(XmlItemMovieName);
                    xmlMovieName.InnerText = queuedItem.MovieName;
                    xmlItem.AppendChild(xmlMovieName);

                    xmlQueue.AppendChild(xmlItem);
                }

                doc.AppendChild(xmlQueue);
                // Passing false truncates any existing file instead of appending to it.
                textWriter = new StreamWriter(_filePath, false, Encoding.UTF8);
                doc.Save(textWriter);
            }
            catch (Exception exception)
            {
                Logger.Instance().WriteLog(LogLevels.logWARN, String.Format("Failed to save queued items, exception {0}", exception.Message));
            }
            finally
            {
                if (textWriter != null)
                    textWriter.Dispose();
            }
        }

        /// <summary>
        /// These names are the file format shared by Load and Save; renaming one makes files
        /// written earlier load as empty.
        /// </summary>
        protected static string Version = "1.0";
        protected static string XmlItemList = "QueuedItems";
        protected static string XmlItem = "Item";
        protected static string XmlItemUrl = "Url";
        protected static string XmlItemPortalName= "PortalName";
        protected static string XmlItemMovieName = "MovieName";

        private string _filePath = string.Empty;
    }
}
