/*
 * Updates an object already in the output XML from a change-of-cost row. WriteObjectInfo passes
 * the base checks, finds the node by path and search fields, and copies the reason into Reason and
 * ChangeReason. It then makes sure a cost record exists for the balance date held in _options.
 * WriteCostOnDate looks that record up by its CostDate text and either overwrites it through
 * UpdateCostOnDate or appends a new one from CreateCostOnDate. The inner XML captured before and
 * after these writes goes to the history, followed by the property sync check.
 */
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
        /// Matches CostDate by exact text in dd.MM.yyyy form, with day and month always two digits,
        /// so a stored date written any other way is not found and a second record is added.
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
            // No node means the row changes nothing; this writer never creates an object.
            if (objNode == null)
                return;

            // Taken before any SetElement so the history gets the old state to compare with the
            // new one.
            string objBeforeWrite = objNode.InnerXml;
            
            // А это доступны только для объекта "Здание"
            SetElement("Reason", info.Reason, objNode);
            SetElement("ChangeReason", info.Reason, objNode);

            WriteCostOnDate(info, objNode);

            AppendModifiedToHistory(options.RootElemName, objBeforeWrite, objNode.InnerXml);
            CheckPropertiesSync(info, objNode, options);
        }

        private void UpdateCostOnDate(ObjectInfo info, XmlNode elem) {
            SetElement("IsCopy", "", elem);
            SetElement("IsModified", "", elem);
            SetElement("CostKindID", "Действительная стоимость", elem);
            // Costs go out with two decimals and a dot whatever the machine culture, e.g. 1234.5
            // becomes 1234.50; a missing value becomes 0.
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

        private void WriteCostOnDate(ObjectInfo info, XmlNode @object) {
            string objID = @object.SelectSingleNode("OID").InnerText;
            DateTime balanceDate = _options.BalanceDate;
            // Created when absent so a new cost record has a parent to be appended to.
            XmlElement estateCosts = @object["EstateCostOnDates"];
            if (estateCosts == null) {
                estateCosts = _outDoc.CreateElement("EstateCostOnDates");
                @object.AppendChild(estateCosts);
            }
            // Ищем запись со стоимостью на дату баланса
            XmlNode realCost = FindEstateCostOnDate(@object, balanceDate);
            if (realCost == null) {
                realCost = CreateCostOnDate(info, "", objID, @object); // Объекты с ObjectID равным null не добавятся в бд.
                estateCosts.AppendChild(realCost);
            } else {
                UpdateCostOnDate(info, realCost);
            }
        }
    }
}
