using System;
using System.Globalization;
using System.Xml;

namespace EstateCardImport {
    /// <summary>
    /// Класс, записывающий в xml-документ строки импорта типа ChangeCost.
    /// </summary>
    public sealed class ChangeCostWriter : UpdateWriter {
        public ChangeCostWriter(string xmlFileName, string xmlHistoryFileName) :
            base(xmlFileName, xmlHistoryFileName) { }

        /// <summary>
        /// Cost records are matched by exact text in dd.MM.yyyy format, so a date stored in another
        /// format is not found and a second record is added.
        /// </summary>
        private XmlNode FindEstateCostOnDate(XmlNode estate, DateTime date) {
            return estate.SelectSingleNode(string.Format("EstateCostOnDates/EstateCostOnDate[CostDate/text()=\"{0}\"]",
                date.ToString("dd.MM.yyyy")));
        }

        /// <summary>
        /// Записывает информацию об объекте в xml-документ.
        /// </summary>
        /// <param name="info">Информация об объекте</param>
        /// <param name="options">Параметры поиска и записи объекта</param>
        protected override void WriteObjectInfo(ObjectInfo info, UpdateWriteOptions options) {
            if (!CheckBeforeWrite(info, options))
                return;
            XmlNode objNode = FindElement(options.Path, options.SearchFields);
            if (objNode == null)
                return;

            string objBeforeWrite = objNode.InnerXml;
            
            // А это доступны только для объекта "Здание"
            SetElement("Reason", info.Reason, objNode);
            SetElement("ChangeReason", info.Reason, objNode);

            WriteCostOnDate(info, objNode);

            AppendModifiedToHistory(options.RootElemName, objBeforeWrite, objNode.InnerXml);
            CheckPropertiesSync(info, objNode, options);
        }

        private XmlNode CreateCostOnDate(ObjectInfo info, string objectID, XmlNode @object) {
            XmlElement elem = _outDoc.CreateElement("EstateCostOnDate");
            // OID is left empty on purpose; a record whose ObjectID is null is not added to the
            // database.
            CreateElement("OID", "", elem); // Объекты с ObjectID равным null не добавятся в бд.
            CreateElement("ObjectID", objectID, elem);
            // ObjectKindID зависит от типа объекта.
            string objKindID = "";
            // An object type not listed here leaves ObjectKindID empty and does not throw.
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
            // Costs are written with two decimals and a dot separator whatever the current
            // culture; a missing cost is written as "0", so 1234.5 becomes "1234.50".
            CreateElement("BalanceCostValue", info.BalanceCost.HasValue ?
                info.BalanceCost.Value.ToString("F2", CultureInfo.InvariantCulture) : "0", elem);
            CreateElement("DepreciatedCostValue", info.RemainCost.HasValue ?
                info.RemainCost.Value.ToString("F2", CultureInfo.InvariantCulture) : "0", elem);
            CreateElement("AmortCostValue", info.AmortCost.HasValue ?
                info.AmortCost.Value.ToString("F2", CultureInfo.InvariantCulture) : "0", elem);
            // The record date is the global balance date, not the row's own date, so it matches
            // the lookup in WriteCostOnDate.
            CreateElement("CostDate", _options.BalanceDate.ToString("dd.MM.yyyy"), elem);
            CreateElement("ExhValue", "0", elem);
            CreateElement("ExhPercent", "0", elem);
            CreateElement("BalanceCostValuePerUnit", "0", elem);
            CreateElement("DepreciatedCostValuePerUnit", "0", elem);
            CreateElement("CadastreCostValue", "0", elem);
            return elem;
        }

        /// <summary>
        /// Only the cost fields are overwritten; the record's OID, ObjectID, ObjectKindID and
        /// CostDate are kept.
        /// </summary>
        private void UpdateCostOnDate(ObjectInfo info, XmlNode elem) {
            SetElement("IsCopy", "", elem);
            SetElement("IsModified", "", elem);
            SetElement("CostKindID", "Действительная стоимость", elem);
            SetElement("BalanceCostValue", info.BalanceCost.HasValue ?
                info.BalanceCost.Value.ToString("F2", CultureInfo.InvariantCulture) : "0", elem);
            SetElement("DepreciatedCostValue", info.RemainCost.HasValue ?
                info.RemainCost.Value.ToString("F2", CultureInfo.InvariantCulture) : "0", elem);
            SetElement("AmortCostValue", info.AmortCost.HasValue ?
                info.AmortCost.Value.ToString("F2", CultureInfo.InvariantCulture) : "0", elem);
            SetElement("ExhValue", "0", elem);
            SetElement("ExhPercent", "0", elem);
            SetElement("BalanceCostValuePerUnit", "0", elem);
            SetElement("DepreciatedCostValuePerUnit", "0", elem);
            SetElement("CadastreCostValue", "0", elem);
        }

        /// <summary>
        /// There is at most one cost record per balance date: it is updated if found and created
        /// otherwise, so importing the same row again does not duplicate it.
        /// </summary>
        private void WriteCostOnDate(ObjectInfo info, XmlNode @object) {
            // The object must have an OID child node, or this line throws.
            string objID = @object.SelectSingleNode("OID").InnerText;
            DateTime balanceDate = _options.BalanceDate;
            // The container node is created on demand, so objects without cost history can still
            // receive a record.
            XmlElement estateCosts = @object["EstateCostOnDates"];
            if (estateCosts == null) {
                estateCosts = _outDoc.CreateElement("EstateCostOnDates");
                @object.AppendChild(estateCosts);
            }
            // Ищем запись со стоимостью на дату баланса
            XmlNode realCost = FindEstateCostOnDate(@object, balanceDate);
            if (realCost == null) {
                realCost = CreateCostOnDate(info, objID, @object);
                estateCosts.AppendChild(realCost);
            } else {
                UpdateCostOnDate(info, realCost);
            }
        }
    }
}
