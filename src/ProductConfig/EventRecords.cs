/*
 * Produces name/value dictionaries either from Windows event log records or from simulated XML
 * files under the common application data folder. Event records are read lazily through a query,
 * and the second property of a record is parsed as XML whose attribute elements supply the pairs.
 * For a battery simulation, each Result element of a battery test file becomes one dictionary.
 * Otherwise, up to two simulation files each contribute one dictionary.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.IO;
using System.Xml.Linq;

namespace ProductConfig
{
    public class EventRecords
    {
        public static IEnumerable<EventRecord> GetEventRecords(string logName, string query)
        {
            var logQuery = new EventLogQuery(logName, PathType.LogName, query);//The second parameter is to indicate if the ’eventlog’ stands for a .evtx file path
            using (var logReader = new EventLogReader(logQuery))
            {
                // Because of yield return, the query runs only as the caller enumerates, and the
                // reader is disposed when enumeration ends or the enumerator is disposed.
                var eventInstance = logReader.ReadEvent();
                while (eventInstance != null)
                {
                    yield return eventInstance;
                    eventInstance = logReader.ReadEvent();
                }
            }
        }

        public static Dictionary<string, string> GetCEEmentAttributes(EventRecord eventRecord)
        {
            // A null record, or one with fewer than two properties, yields an empty dictionary.
            if (eventRecord == null || eventRecord.Properties.Count < 2)
            {
                return new Dictionary<string, string>();
            }

            // A non-string Value becomes null through the as cast, and the string overload then
            // returns an empty dictionary.
            return GetCEEmentAttributes(eventRecord.Properties[1].Value as string);
        }

        public static IList<Dictionary<string, string>> GetSimulateCEEmentAttributes(bool isBattery)
        {
            var m_CommonDataDeviceDirectory = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\MellaDor\\HP Support Framework\\Devices\\";
            var m_BCROutXML = "BCROut.xml";
            var m_SimulateXML = "HDDSimulateEvent.xml";
            var m_SimulateXML1 = "HDDSimulateEvent1.xml";
            IList<Dictionary<string, string>> attributes = new List<Dictionary<string, string>>();
            if (isBattery)
            {
                // The directory string ends with a backslash, so the file name is appended
                // directly.
                var xmlFile = m_CommonDataDeviceDirectory + m_BCROutXML;
                if (File.Exists(xmlFile))
                {

                    XDocument p = XDocument.Load(xmlFile);
                    // Yields one dictionary per Result element, or an empty list if reading fails.
                    attributes = GetBCROutAttributes(xmlFile);
                }
            }
            else
            {
                {
                    // Each missing file adds nothing, so the list holds zero, one or two
                    // dictionaries; malformed XML throws from Load uncaught.
                    var xmlFile = m_CommonDataDeviceDirectory + m_SimulateXML;
                    if (File.Exists(xmlFile))
                    {
                        XDocument p = XDocument.Load(xmlFile);
                        // The document is serialized back to text because the private overload
                        // takes a string and parses it again.
                        var dic = GetCEEmentAttributes(p.ToString());
                        attributes.Add(dic);
                    }
                }
                {
                    var xmlFile = m_CommonDataDeviceDirectory + m_SimulateXML1;
                    if (File.Exists(xmlFile))
                    {
                        XDocument p = XDocument.Load(xmlFile);
                        var dic = GetCEEmentAttributes(p.ToString());
                        attributes.Add(dic);
                    }
                }
            }
            return attributes;
        }

        /// <summary>
        /// Collects every descendant element named attribute at any depth; the first value seen for
        /// a name wins, so name A with value 1 then A with value 2 gives A→1.
        /// </summary>
        private static Dictionary<string, string> GetCEEmentAttributes(string xml)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            // Null or empty input gives an empty dictionary rather than a parse error.
            if (string.IsNullOrEmpty(xml))
            {
                return dic;
            }

            var element = XDocument.Parse(xml).Root;
            var attributeElements = element.Descendants("attribute");
            foreach (var attributeElement in attributeElements)
            {
                // An attribute element without a name or value attribute makes this throw.
                var key = attributeElement.Attribute("name").Value;
                var value = attributeElement.Attribute("value").Value;
                if (!dic.ContainsKey(key))
                {
                    dic.Add(key, value);
                }
            }
            return dic;
        }

        /// <summary>
        /// Any exception is caught and logged only in debug mode, so callers receive the
        /// dictionaries built before the failure, possibly an empty list.
        /// </summary>
        public static IList<Dictionary<string, string>> GetBCROutAttributes(string bcrOutXml)
        {
            IList<Dictionary<string, string>> dics = new List<Dictionary<string, string>>();
            try
            {
                if (!File.Exists(bcrOutXml))
                {
                    if (HP.SupportFramework.Common.Utilities.DebugLog.IsDebug)
                    {
                        HP.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("no bcroutxml generated",
                            HP.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
                    }
                    return dics;
                }

                var element = XDocument.Load(bcrOutXml);
                // If the root is not BatteryTest, this is null and the next line throws into the
                // catch.
                XElement bcrResult = element.Element("BatteryTest");
                var bactteryResult = bcrResult.Descendants("Result");
                foreach (var result in bactteryResult)
                {
                    Dictionary<string, string> dic = new Dictionary<string, string>();
                    // Every dictionary gets instance; the three optional keys appear only when
                    // their child element exists.
                    var instance = result.Attribute("instance").Value;
                    dic.Add("instance", instance);
                    if (result.Element("ResultCode") != null)
                    {
                        dic.Add("ResultCode", result.Element("ResultCode").Value);
                    }
                    if (result.Element("SerialNumber") != null)
                    {
                        dic.Add("SerialNumber", result.Element("SerialNumber").Value);
                    }
                    if (result.Element("FailureID") != null)
                    {
                        dic.Add("FailureID", result.Element("FailureID").Value);
                    }
                    dics.Add(dic);
                }
            }
            catch (Exception ex)
            {
                if (HP.SupportFramework.Common.Utilities.DebugLog.IsDebug)
                {
                    HP.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("exception inGetBCROutAttributes" + ex.Message,
                        HP.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
                }
            }
            return dics;
        }
    }
}
