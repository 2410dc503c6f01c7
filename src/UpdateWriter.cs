/*
 * Updates existing object cards in an XML document instead of creating new ones. Each per-type
 * override from CardWriter builds two tables: a search table keyed by the inventory-number
 * element, and a sync table that maps a name element to the imported value and a caption. It
 * passes both, with the type's root element name, to the abstract WriteObjectInfo that subclasses
 * implement. The protected helpers serve that implementation: CheckBeforeWrite validates,
 * CheckPropertiesSync logs mismatches, SetElement overwrites values and AppendModifiedToHistory
 * records changes. They share the _outDoc and _outHistoryDoc documents and the logger from
 * CardWriter.
 */
using NLog;
namespace EstateCardImport
{
    public abstract class UpdateWriter: CardWriter
    {
        protected abstract void WriteObjectInfo(ObjectInfo info, UpdateWriteOptions options);       

        /// <summary>
        /// Both file names go unchanged to the CardWriter constructor, and no state of this class
        /// is set here.
        /// </summary>
        public UpdateWriter(string xmlFileName, string xmlHistoryFileName)
            : base(xmlFileName, xmlHistoryFileName)
        {
        }

        protected void AppendModifiedToHistory(string nodeName, string before, string after)
        {
            // A null or empty node name means no history record is added, and no error is raised.
            if (string.IsNullOrEmpty(nodeName)) return;

            // The record element is created by the history document so that it can be appended to
            // that document's root after its four children are filled in.
            var elem = _outHistoryDoc.CreateElement(nodeName);

            // The timestamp is the current local time, formatted with the current culture's
            // default DateTime pattern.
            CreateHistoryElement("datetime", System.DateTime.Now.ToString(), elem);
            CreateHistoryElement("type", "modify", elem);
            CreateHistoryElement("before", before, elem);
            CreateHistoryElement("after", after, elem);

            // This needs the history document to already have a root element; otherwise
            // DocumentElement is null.
            _outHistoryDoc.DocumentElement.AppendChild(elem);
        }

        /// <summary>
        /// Returns false to skip the row when the list element is absent or the inventory number is
        /// empty, and throws when the option field names do not fit the document.
        /// </summary>
        protected bool CheckBeforeWrite(ObjectInfo info, UpdateWriteOptions options)
        {
            // The field-name checks run first, so a bad SearchFields or SyncFields key throws
            // before any row-specific test.
            CheckFields(options.Path, options.SearchFields);
            CheckFields(options.Path, options.SyncFields);

            if (options == null) throw new System.ArgumentNullException("options");
            // The XmlElement string indexer returns the first child element with that name, or
            // null if there is none.
            var listElem = _outDoc.DocumentElement[options.RootListElemName];
            if (listElem == null) return false;

            // The search tables key on the inventory number, so a row without one is logged with
            // its row number and rejected.
            if (string.IsNullOrEmpty(info.InvNo)) {
                _logger.Log(NLog.LogLevel.Error, _logRowTemplate, info.RowNum,
                    "Не заполнено поле \"Инвентарный номер\".");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Метод, осуществляющий проверку полей, содержащихся в словаре fields, на наличие в структуре xml-документа
        /// </summary>
        /// <param name="path">Путь поиска по документа</param>
        /// <param name="fields">Названия полей</param>
        private void CheckFields(string path, System.Collections.Hashtable fields)
        {
            // The path must be non-empty and the table must hold at least one key; otherwise the
            // argument exceptions stop the write.
            if (string.IsNullOrEmpty(path)) throw new System.ArgumentNullException("path");
            if (fields == null || fields.Keys.Count == 0) throw new System.ArgumentException("Не передано ни одного поля", "fields");

            // If the path matches no node, for example in a document with no cards yet, the check
            // passes without validating any field.
            var pathElem = _outDoc.SelectSingleNode(path);
            if (pathElem == null) return;

            // Each key is evaluated as an XPath relative to the node at the path, and the first
            // key with no match throws.
            foreach (string f in fields.Keys) {
                var fieldElem = pathElem.SelectSingleNode(f);
                if (fieldElem == null) throw new System.InvalidOperationException("Передано некорректное поле");
            }
        }

        /// <summary>
        /// For each sync field, reads the text of the matching child of elem and compares it with
        /// info.Name. When they differ it logs a warning with the caption, the imported value and
        /// the document value. Nothing in the document is changed.
        /// </summary>
        protected void CheckPropertiesSync(ObjectInfo info, System.Xml.XmlNode elem,
            UpdateWriteOptions options)
        {
            foreach (string fieldName in options.SyncFields.Keys) {
                // SelectSingleNode returns null for a missing child, so elem must contain every
                // sync key; CheckFields only checked the node at options.Path.
                string fieldValue = elem.SelectSingleNode(fieldName).InnerText;
                ImportWriteInfo writeInfo = (ImportWriteInfo)options.SyncFields[fieldName];

                if (fieldValue != info.Name) {
                    _logger.Log(NLog.LogLevel.Warn, _logRowTemplate, info.RowNum,
                        string.Format("Значение поля \"{0}\" \"{1}\" из файла не совпадает со значением \"{2}\" из карты.",
                            writeInfo.Caption, writeInfo.ImportValue, fieldValue));
                }
            }
        }

        protected System.Xml.XmlNode SetElement(string elemName, string elemValue, System.Xml.XmlNode elem)
        {
            // A missing child makes this line throw a NullReferenceException; elem itself is
            // returned so calls can be chained.
            elem.SelectSingleNode(elemName).InnerText = elemValue;
            return elem;
        }

        #region CardWriter Members

        /// <summary>
        /// The overrides differ only in the search key spelling, the sync element and caption, and
        /// the root element name. Each key must match the element names in the target document, for
        /// example InventoryNo for Communication and Stuff but InventaryNo elsewhere.
        /// </summary>
        protected override void WriteApartmentInfo(ObjectInfo info)
        {
            var search = new System.Collections.Hashtable();
            var sync = new System.Collections.Hashtable();

            search.Add("InventaryNo", info.InvNo);
            // Apartments sync the ApartmentName element rather than Name.
            sync.Add("ApartmentName", new ImportWriteInfo { ImportValue = info.Name, Caption = "Наименование" });

            WriteObjectInfo(info, new UpdateWriteOptions(){
                SearchFields = search,
                SyncFields = sync,
                RootElemName = "Apartment"
            });
        }

        protected override void WriteBarnInfo(ObjectInfo info)
        {
            var search = new System.Collections.Hashtable();
            var sync = new System.Collections.Hashtable();

            search.Add("InventaryNo", info.InvNo);
            sync.Add("Name", new ImportWriteInfo { ImportValue = info.Name, Caption = "Наименование" });

            WriteObjectInfo(info, new UpdateWriteOptions()
            {
                SearchFields = search,
                SyncFields = sync,
                RootElemName = "Barn"
            });
        }

        protected override void WriteBuildingInfo(ObjectInfo info)
        {
            var search = new System.Collections.Hashtable();
            var sync = new System.Collections.Hashtable();

            search.Add("InventaryNo", info.InvNo);
            sync.Add("Name", new ImportWriteInfo { ImportValue = info.Name, Caption = "Наименование" });

            WriteObjectInfo(info, new UpdateWriteOptions()
            {
                SearchFields = search,
                SyncFields = sync,
                RootElemName = "Building"
            });
        }

        protected override void WriteCommunicationInfo(ObjectInfo info)
        {
            var search = new System.Collections.Hashtable();
            var sync = new System.Collections.Hashtable();

            search.Add("InventoryNo", info.InvNo);
            sync.Add("Name", new ImportWriteInfo { ImportValue = info.Name, Caption = "Наименование" });

            WriteObjectInfo(info, new UpdateWriteOptions()
            {
                SearchFields = search,
                SyncFields = sync,
                RootElemName = "Communication"
            });
        }

        protected override void WriteIntellectualPropertyItemInfo(ObjectInfo info)
        {
            var search = new System.Collections.Hashtable();
            var sync = new System.Collections.Hashtable();

            search.Add("InventaryNo", info.InvNo);
            sync.Add("Name", new ImportWriteInfo { ImportValue = info.Name, Caption = "Наименование" });

            WriteObjectInfo(info, new UpdateWriteOptions()
            {
                SearchFields = search,
                SyncFields = sync,
                RootElemName = "IntellectualPropertyItem"
            });
        }

        protected override void WriteMotorRoadInfo(ObjectInfo info)
        {
            var search = new System.Collections.Hashtable();
            var sync = new System.Collections.Hashtable();

            search.Add("InventaryNo", info.InvNo);
            sync.Add("Name", new ImportWriteInfo { ImportValue = info.Name, Caption = "Наименование" });

            WriteObjectInfo(info, new UpdateWriteOptions()
            {
                SearchFields = search,
                SyncFields = sync,
                RootElemName = "MotorRoad"
            });
        }

        protected override void WriteStuffInfo(ObjectInfo info)
        {
            var search = new System.Collections.Hashtable();
            var sync = new System.Collections.Hashtable();

            search.Add("InventoryNo", info.InvNo);
            sync.Add("Name", new ImportWriteInfo { ImportValue = info.Name, Caption = "Наименование" });

            WriteObjectInfo(info, new UpdateWriteOptions()
            {
                SearchFields = search,
                SyncFields = sync,
                RootElemName = "Stuff"
            });
        }

        protected override void WriteTransportInfo(ObjectInfo info)
        {
            var search = new System.Collections.Hashtable();
            var sync = new System.Collections.Hashtable();

            search.Add("InventaryNo", info.InvNo);
            // Transport syncs its Model element against the imported name, using a make-and-model
            // caption in warnings.
            sync.Add("Model", new ImportWriteInfo { ImportValue = info.Name, Caption = "Марка, модель" });

            WriteObjectInfo(info, new UpdateWriteOptions()
            {
                SearchFields = search,
                SyncFields = sync,
                RootElemName = "Transport"
            });
        }

        protected override void WriteUnderConstructionInfo(ObjectInfo info)
        {
            var search = new System.Collections.Hashtable();
            var sync = new System.Collections.Hashtable();

            search.Add("InventaryNo", info.InvNo);
            sync.Add("Name", new ImportWriteInfo { ImportValue = info.Name, Caption = "Наименование" });

            WriteObjectInfo(info, new UpdateWriteOptions()
            {
                SearchFields = search,
                SyncFields = sync,
                RootElemName = "UnderConstruction"
            });
        }

        #endregion

        /// <summary>
        /// Stored as a value in the SyncFields Hashtable and cast back in CheckPropertiesSync,
        /// where Caption and ImportValue appear in the mismatch warning.
        /// </summary>
        private class ImportWriteInfo
        {
            // Описательный заголовок значения поля.
            public string Caption { get; set; }
            // Значение из файла.
            public string ImportValue { get; set; }
        }
    }
}
