/*
 * Turns parsed card rows into XML records in an output document, keeps a parallel history document
 * of appended records, and collects NLog messages in a shared in-memory queue. Callers construct a
 * writer and then call Init, which loads both XML files and stores the options. Each row then goes
 * to WriteRowInfo, which hands it by object type to a subclass method, and Save finally writes
 * both documents back over the files they came from. Subclasses build nodes with CreateElement,
 * CreateCostOnDate and the two ID generators, find existing records with FindElement, and log
 * appends with AppendNewToHistory. Both ID generators keep per-instance counters that are seeded
 * from the output document on first use.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using NLog;
using NLog.Config;
using NLog.Targets;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace EstateCardImport
{
    public abstract class CardWriter : ICardWriter
    {
        /// <summary>
        /// Static, so every writer and subclass shares one logger; its events reach LogTarget
        /// through the NLog configuration the constructor installs.
        /// </summary>
        protected static NLog.Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Shared by all writers, and each new CardWriter empties it, so read the collected entries
        /// before creating the next writer.
        /// </summary>
        public static MemoryQueue LogTarget = new MemoryQueue();
        /// <summary>
        /// Matches the bracketed row tag that _logRowTemplate puts before a message, such as "[стр.
        /// 12]"; RowNumRegex matches the digit run inside such a tag.
        /// </summary>
        public static readonly Regex RowRegex = new Regex (@"\[стр\. [0-9]+\]", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
        public static readonly Regex RowNumRegex = new Regex (@"[0-9]+", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
        private string _xmlFile;
        private string _xmlHistoryFile;
        protected ImportOptions _options;

        /// <summary>
        /// The first argument fills the bracketed row tag matched by RowRegex, and the second
        /// follows it directly with no space between.
        /// </summary>
        protected string _logRowTemplate = "[стр. {0}]{1}";
        protected XmlDocument _outDoc = null;
        protected XmlDocument _outHistoryDoc = null;
        /// <summary>
        /// Per-type counters for new object OIDs, where 0 means GetID has not yet scanned the
        /// document for that type. Every type dispatched by WriteRowInfo needs a key here, or the
        /// dictionary lookup in GetID throws KeyNotFoundException.
        /// </summary>
        protected Dictionary<ObjectType, Int32> _ids = new Dictionary<ObjectType, int>() { { ObjectType.Building, 0 }, { ObjectType.Apartment, 0 }, {ObjectType.Barn, 0}, {ObjectType.Communication, 0}, {ObjectType.Stuff, 0}, {ObjectType.Transport, 0}, {ObjectType.UnderConstruction, 0}, {ObjectType.IntellectualPropertyItem, 0}, {ObjectType.MotorRoad, 0}};
        /// <summary>
        /// Same scheme as _ids, but for the OIDs of cost records, numbered independently of the
        /// object OIDs.
        /// </summary>
        protected Dictionary<ObjectType, Int32> _costids = new Dictionary<ObjectType, int>() { { ObjectType.Building, 0 }, { ObjectType.Apartment, 0 }, {ObjectType.Barn, 0}, {ObjectType.Communication, 0}, {ObjectType.Stuff, 0}, {ObjectType.Transport, 0}, {ObjectType.UnderConstruction, 0}, {ObjectType.IntellectualPropertyItem, 0}, {ObjectType.MotorRoad, 0}};

        public CardWriter(string xmlFileName, string xmlHistoryFileName) {
            this._xmlFile = xmlFileName;
            this._xmlHistoryFile = xmlHistoryFileName;
            // Clearing the static queue discards messages left by any previous writer, and the
            // next call replaces the NLog configuration so that events from Trace level up go to
            // that queue.
            LogTarget.Logs.Clear();
            SimpleConfigurator.ConfigureForTargetLogging (LogTarget, LogLevel.Trace);
        }
        


        /// <summary>
        /// Must run before WriteRowInfo or Save, which use the loaded documents and the options.
        /// Both files are read fully into memory, and a missing file or malformed XML throws here
        /// before the options are stored.
        /// </summary>
        public void Init (ImportOptions options) {
            if (options == null) {
                throw new ArgumentNullException ("options");
            }
            this._outDoc = new XmlDocument();
            using (FileStream fs = System.IO.File.OpenRead (_xmlFile)) {
                this._outDoc.Load (fs);
            }
            this._outHistoryDoc = new XmlDocument();
            using (FileStream fs = System.IO.File.OpenRead (_xmlHistoryFile)) {
                this._outHistoryDoc.Load (fs);
            }
            this._options = options;
        }

        /// <summary>
        /// Writes both in-memory documents back to the paths they were loaded from, replacing the
        /// files' contents.
        /// </summary>
        public void Save () {
            this._outDoc.Save (_xmlFile);
            this._outHistoryDoc.Save (_xmlHistoryFile);
        }

        /// <summary>
        /// Joins one text-equality test per key with "and" and returns the first matching node, or
        /// null if none matches. For example, path "meta/Buildings/Building" with {"Name": "Shed"}
        /// gives meta/Buildings/Building[Name/text()="Shed"]. Values are converted with
        /// Convert.ToString and quoted by ToXPathLiteral, so quotes inside a value stay part of the
        /// literal.
        /// </summary>
        protected XmlNode FindElement(string path, Hashtable searchFields) {
            string searchField = "";
            foreach (var field in searchFields.Keys) {
                if (!string.IsNullOrEmpty (searchField)) {
                    searchField += " and ";
                }
                searchField += String.Format ("{0}/text()={1}", field, ToXPathLiteral (Convert.ToString (searchFields[field])));
            }
            return this._outDoc.SelectSingleNode(String.Format("{0}[{1}]", path, searchField));
        }

        /// <summary>
        /// XPath 1.0 string literals have no escape sequence, so the value is wrapped in whichever
        /// quote character it lacks. When it holds both, it is split at each double quote and
        /// rejoined with concat: a"b'c becomes concat("a", '"', "b'c").
        /// </summary>
        private static string ToXPathLiteral(string value) {
            if (!value.Contains ("\"")) {
                return "\"" + value + "\"";
            }
            if (!value.Contains ("'")) {
                return "'" + value + "'";
            }
            return "concat(\"" + value.Replace ("\"", "\", '\"', \"") + "\")";
        }

        /// <summary>
        /// A type not listed here falls through without writing or logging anything.
        /// </summary>
        public void WriteRowInfo(ObjectInfo info) {
            switch (info.Type) {
                case ObjectType.Apartment:
                this.WriteApartmentInfo (info);
                break;
                case ObjectType.Stuff:
                this.WriteStuffInfo (info);
                break;
                case ObjectType.Transport:
                this.WriteTransportInfo (info);
                break;
                case ObjectType.Building:
                this.WriteBuildingInfo (info);
                break;
                case ObjectType.Communication:
                this.WriteCommunicationInfo (info);
                break;
                case ObjectType.Barn:
                this.WriteBarnInfo (info);
                break;
                case ObjectType.UnderConstruction:
                this.WriteUnderConstructionInfo (info);
                break;
                case ObjectType.IntellectualPropertyItem:
                this.WriteIntellectualPropertyItemInfo (info);
                break;
                case ObjectType.MotorRoad:
                this.WriteMotorRoadInfo (info);
                break;
            }
        }

        /// <summary>
        /// On the first call for a type, the counter is seeded from the document: the largest
        /// number after "newid" among existing OIDs of that type, plus one. So OIDs newid3 and
        /// newid7 give newid8, and no matches give newid1. Later calls only increment the cached
        /// counter and do not rescan, so newid9 follows even if nodes were added in between. An OID
        /// containing "newid" whose remainder is not an integer makes int.Parse throw
        /// FormatException.
        /// </summary>
        protected string GetID(ObjectType type) {
            if (_ids[type] != 0) {
                // The pre-increment stores the new value back, so the counter always holds the
                // last number handed out and never returns to 0.
                return "newid" + (++_ids[type]).ToString();
            }
            string xpath = "";

            switch(type) {
                case ObjectType.Building:
                xpath = "/meta/Buildings/Building/OID[contains(text(), 'newid')]";
                break;
                case ObjectType.Apartment:
                xpath = "/meta/Apartments/Apartment/OID[contains(text(), 'newid')]";
                break;
                case ObjectType.Barn:
                xpath = "/meta/Barns/Barn/OID[contains(text(), 'newid')]";
                break;
                case ObjectType.Communication:
                xpath = "/meta/Communications/Communication/OID[contains(text(), 'newid')]";
                break;
                case ObjectType.Stuff:
                xpath = "/meta/Stuffs/Stuff/OID[contains(text(), 'newid')]";
                break;
                case ObjectType.Transport:
                xpath = "/meta/Transports/Transport/OID[contains(text(), 'newid')]";
                break;
                case ObjectType.UnderConstruction:
                xpath = "/meta/UnderConstructions/UnderConstruction/OID[contains(text(), 'newid')]";
                break;
                case ObjectType.IntellectualPropertyItem:
                xpath = "/meta/IntellectualPropertyItems/IntellectualPropertyItem/OID[contains(text(), 'newid')]";
                break;
                case ObjectType.MotorRoad:
                xpath = "/meta/MotorRoads/MotorRoad/OID[contains(text(), 'newid')]";
                break;
            }

            int existingMax = 0;
            XmlNodeList nodeList = this._outDoc.SelectNodes(xpath);
            foreach (XmlNode node in nodeList) {
                int num = int.Parse(node.InnerText.Replace("newid", ""));
                if ( num > existingMax) {
                    existingMax = num;
                }
            }
            existingMax++;
            _ids[type] = existingMax;
            return "newid" + existingMax.ToString();
        }

        /// <summary>
        /// Works like GetID, but scans the OIDs of cost records nested under each object of the
        /// type and keeps its own counter, so a cost record and an object can both receive newid1.
        /// </summary>
        protected string GetCostID(ObjectType type) {
            if (_costids[type] != 0) {
                return "newid" + (++_costids[type]).ToString();
            }
            string xpath = "";

            switch(type) {
                case ObjectType.Building:
                xpath = "/meta/Buildings/Building/EstateCostOnDates/EstateCostOnDate/OID[contains(text(), 'newid')]";
                break;
                case ObjectType.Apartment:
                xpath = "/meta/Apartments/Apartment/EstateCostOnDates/EstateCostOnDate/OID[contains(text(), 'newid')]";
                break;
                case ObjectType.Barn:
                xpath = "/meta/Barns/Barn/EstateCostOnDates/EstateCostOnDate/OID[contains(text(), 'newid')]";
                break;
                case ObjectType.Communication:
                xpath = "/meta/Communications/Communication/EstateCostOnDates/EstateCostOnDate/OID[contains(text(), 'newid')]";
                break;
                case ObjectType.Stuff:
                xpath = "/meta/Stuffs/Stuff/EstateCostOnDates/EstateCostOnDate/OID[contains(text(), 'newid')]";
                break;
                case ObjectType.Transport:
                xpath = "/meta/Transports/Transport/EstateCostOnDates/EstateCostOnDate/OID[contains(text(), 'newid')]";
                break;
                case ObjectType.UnderConstruction:
                xpath = "/meta/UnderConstructions/UnderConstruction/EstateCostOnDates/EstateCostOnDate/OID[contains(text(), 'newid')]";
                break;
                case ObjectType.IntellectualPropertyItem:
                xpath = "/meta/IntellectualPropertyItems/IntellectualPropertyItem/EstateCostOnDates/EstateCostOnDate/OID[contains(text(), 'newid')]";
                break;
                case ObjectType.MotorRoad:
                xpath = "/meta/MotorRoads/MotorRoad/EstateCostOnDates/EstateCostOnDate/OID[contains(text(), 'newid')]";
                break;
            }

            int existingMax = 0;
            XmlNodeList nodeList = this._outDoc.SelectNodes(xpath);
            foreach (XmlNode node in nodeList) {
                int num = int.Parse(node.InnerText.Replace("newid", ""));
                if ( num > existingMax) {
                    existingMax = num;
                }
            }
            existingMax++;
            _costids[type] = existingMax;
            return "newid" + existingMax.ToString();
        }

        /// <summary>
        /// Builds a cost record for the balance date; ChangeCostWriter leaves its OID empty and
        /// PurchaseWriter gives it one from GetCostID.
        /// </summary>
        protected XmlNode CreateCostOnDate(ObjectInfo info, string oid, string objectID, XmlNode @object) {
            // The element is created by the output document but not attached to it; the caller
            // decides where it goes.
            XmlElement elem = _outDoc.CreateElement("EstateCostOnDate");
            CreateElement("OID", oid, elem);
            CreateElement("ObjectID", objectID, elem);
            // ObjectKindID зависит от типа объекта.
            string objKindID = "";
            // A type outside this switch leaves ObjectKindID empty.
            switch (info.Type) {
                case ObjectType.Building:
                    objKindID = "000000001854";
                    break;
                case ObjectType.Apartment:
                    objKindID = "000000001856";
                    break;
                case ObjectType.Barn:
                    objKindID = "000000001880";
                    break;
                case ObjectType.Communication:
                    objKindID = "0000CstrComm";
                    break;
                case ObjectType.Stuff:
                    objKindID = "000000001874";
                    break;
                case ObjectType.Transport:
                    objKindID = "000000001877";
                    break;
                case ObjectType.UnderConstruction:
                    objKindID = "000000001864";
                    break;
                case ObjectType.IntellectualPropertyItem:
                    objKindID = "000000000IPI";
                    break;
                case ObjectType.MotorRoad:
                    objKindID = "000MotorRoad";
                    break;
            }
            CreateElement("ObjectKindID", objKindID, elem);
            CreateElement("IsCopy", "", elem);
            CreateElement("IsModified", "", elem);
            CreateElement("CostKindID", "Действительная стоимость", elem);
            // A missing amount is written as "0"; a present one gets two decimals and a dot
            // separator whatever the current culture, so 1234.5 becomes "1234.50".
            CreateElement("BalanceCostValue", info.BalanceCost.HasValue ?
                info.BalanceCost.Value.ToString("F2", CultureInfo.InvariantCulture) : "0", elem);
            CreateElement("DepreciatedCostValue", info.RemainCost.HasValue ?
                info.RemainCost.Value.ToString("F2", CultureInfo.InvariantCulture) : "0", elem);
            CreateElement("AmortCostValue", info.AmortCost.HasValue ?
                info.AmortCost.Value.ToString("F2", CultureInfo.InvariantCulture) : "0", elem);
            // Uses the BalanceDate that Init stored; dots in a custom date format are literal
            // separators.
            CreateElement("CostDate", _options.BalanceDate.ToString("dd.MM.yyyy"), elem);
            CreateElement("ExhValue", "0", elem);
            CreateElement("ExhPercent", "0", elem);
            CreateElement("BalanceCostValuePerUnit", "0", elem);
            CreateElement("DepreciatedCostValuePerUnit", "0", elem);
            CreateElement("CadastreCostValue", "0", elem);
            return elem;
        }

        /// <summary>
        /// The root node must belong to _outDoc, because AppendChild throws ArgumentException for a
        /// node from another document; history nodes go through CreateHistoryElement.
        /// </summary>
        protected XmlNode CreateElement(string elemName, string elemValue, XmlNode root) {
            XmlElement elem = this._outDoc.CreateElement(elemName);
            elem.InnerText = elemValue;
            root.AppendChild(elem);
            return elem;
        }

        protected XmlNode CreateHistoryElement(string elemName, string elemValue, XmlNode root) {
            XmlElement elem = this._outHistoryDoc.CreateElement(elemName);
            elem.InnerText = elemValue;
            root.AppendChild(elem);
            return elem;
        }

        /// <summary>
        /// Adds one record under the history root element, holding a current-culture timestamp,
        /// type "append", an empty before value and the given after value. A null or empty node
        /// name skips the record silently.
        /// </summary>
        protected void AppendNewToHistory(string nodeName, string after) {
            if (String.IsNullOrEmpty(nodeName)) {
                return;
            }
            XmlElement elem = this._outHistoryDoc.CreateElement(nodeName);
            this.CreateHistoryElement("datetime", DateTime.Now.ToString(), elem);
            this.CreateHistoryElement("type", "append", elem);
            this.CreateHistoryElement("before", "", elem);
            this.CreateHistoryElement("after", after, elem);
            this._outHistoryDoc.DocumentElement.AppendChild(elem);
        }

        protected abstract void WriteApartmentInfo(ObjectInfo info);
        protected abstract void WriteStuffInfo(ObjectInfo info);
        protected abstract void WriteTransportInfo(ObjectInfo info);
        protected abstract void WriteBuildingInfo(ObjectInfo info);
        protected abstract void WriteCommunicationInfo(ObjectInfo info);
        protected abstract void WriteBarnInfo(ObjectInfo info);
        protected abstract void WriteUnderConstructionInfo(ObjectInfo info);
        protected abstract void WriteIntellectualPropertyItemInfo(ObjectInfo info);
        protected abstract void WriteMotorRoadInfo(ObjectInfo info);
        

        /// <summary>
        /// Describes one record type: RootElemName "Building" yields Path "meta/Buildings/Building"
        /// and list name "Buildings", so element names must pluralise by adding "s". Path has no
        /// leading slash, but selected from the document node, as FindElement does, it still starts
        /// at the root element.
        /// </summary>
        protected class UpdateWriteOptions {
            public string Path {
                get {
                  return String.Format ("meta/{0}s/{0}", RootElemName);
                }
            }
            public string RootElemName {
                get;
                set;
            }
            public string RootListElemName {
                get {
                  return String.Format ("{0}s", RootElemName);
                }
            }
            /// <summary>
            /// Has the shape FindElement expects: child element name mapped to the value its text
            /// must equal.
            /// </summary>
            public Hashtable SearchFields {
                get;
                set;
            }
            public Hashtable SyncFields {
                get;
                set;
            }
            public UpdateWriteOptions() {

            }
        }
    }
}
