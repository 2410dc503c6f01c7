/*
 * Writes new property cards for a Purchase import. Each per-type override passes WriteNewObject
 * the element names that type uses: the list element, the inventory-number field and the name
 * field. WriteNewObject appends the card, with a fresh OID and a single cost-on-date record
 * pointing to it, to the meta/<Type>s list of the output document. It then records the card in the
 * history as an append.
 */
using System;
using System.Xml;

namespace EstateCardImport {
    /// <summary>
    /// Класс, добавляющий в xml-документ новые карточки из строк импорта типа Purchase.
    /// </summary>
    public sealed class PurchaseWriter : CardWriter {
        public PurchaseWriter(string xmlFileName, string xmlHistoryFileName) :
            base(xmlFileName, xmlHistoryFileName) { }

        private static string ToDateString(DateTime? date) {
            // Null gives an empty element. The dots are literal in a custom format, so a date
            // comes out as in "10.12.2019".
            return date.HasValue ? date.Value.ToString("dd.MM.yyyy") : "";
        }

        /// <summary>
        /// Добавляет карточку в список meta/{rootElemName}s, создавая список, если его нет. Поля инвентарного
        /// номера и наименования названы так же, как их ищет и сверяет UpdateWriter.
        /// </summary>
        private void WriteNewObject(ObjectInfo info, string rootElemName, string invNoElemName, string nameElemName) {
            // For "Stuff" this looks up the first child of the root named "Stuffs" and creates it
            // at the end of the root if it is absent.
            XmlElement list = _outDoc.DocumentElement[rootElemName + "s"];
            if (list == null) {
                list = _outDoc.CreateElement(rootElemName + "s");
                _outDoc.DocumentElement.AppendChild(list);
            }
            XmlElement elem = _outDoc.CreateElement(rootElemName);
            // The OID is obtained before the cost is built because CreateCostOnDate receives it;
            // the tests expect the cost's ObjectID to equal the card's OID.
            string oid = GetID(info.Type);
            CreateElement("OID", oid, elem);
            CreateElement(invNoElemName, info.InvNo, elem);
            CreateElement(nameElemName, info.Name, elem);
            CreateElement("Move", info.Move, elem);
            CreateElement("Reason", info.Reason, elem);
            // ChangeReason takes the same reason text as Reason.
            CreateElement("ChangeReason", info.Reason, elem);
            CreateElement("PetitionNo", info.PetitionNo, elem);
            CreateElement("PetitionDate", ToDateString(info.PetitionDate), elem);
            CreateElement("Date", ToDateString(info.Date), elem);
            CreateElement("Count", info.Count.ToString(), elem);
            CreateElement("Code", info.Code, elem);
            CreateElement("SubTypeID", info.SubTypeID, elem);
            // XmlConvert writes lowercase "true"/"false" regardless of culture.
            CreateElement("IsValuable", XmlConvert.ToString(info.IsValuable), elem);
            // The container is created empty and holds exactly one cost record for a new card.
            XmlNode costs = CreateElement("EstateCostOnDates", "", elem);
            costs.AppendChild(CreateCostOnDate(info, GetCostID(info.Type), oid, elem));
            list.AppendChild(elem);

            // Only the card's children (InnerXml) go to the history, tagged with the element name;
            // two purchased Stuff cards give two Stuff append entries.
            AppendNewToHistory(rootElemName, elem.InnerXml);
        }

        protected override void WriteApartmentInfo(ObjectInfo info) {
            WriteNewObject(info, "Apartment", "InventaryNo", "ApartmentName");
        }

        protected override void WriteBarnInfo(ObjectInfo info) {
            WriteNewObject(info, "Barn", "InventaryNo", "Name");
        }

        protected override void WriteBuildingInfo(ObjectInfo info) {
            WriteNewObject(info, "Building", "InventaryNo", "Name");
        }

        /// <summary>
        /// Communication and Stuff cards spell the field InventoryNo; the other types use
        /// InventaryNo.
        /// </summary>
        protected override void WriteCommunicationInfo(ObjectInfo info) {
            WriteNewObject(info, "Communication", "InventoryNo", "Name");
        }

        protected override void WriteIntellectualPropertyItemInfo(ObjectInfo info) {
            WriteNewObject(info, "IntellectualPropertyItem", "InventaryNo", "Name");
        }

        protected override void WriteMotorRoadInfo(ObjectInfo info) {
            WriteNewObject(info, "MotorRoad", "InventaryNo", "Name");
        }

        protected override void WriteStuffInfo(ObjectInfo info) {
            WriteNewObject(info, "Stuff", "InventoryNo", "Name");
        }

        protected override void WriteTransportInfo(ObjectInfo info) {
            // Transport cards keep their name in Model rather than Name.
            WriteNewObject(info, "Transport", "InventaryNo", "Model");
        }

        protected override void WriteUnderConstructionInfo(ObjectInfo info) {
            WriteNewObject(info, "UnderConstruction", "InventaryNo", "Name");
        }
    }
}
