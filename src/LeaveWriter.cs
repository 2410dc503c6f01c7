/*
 * Updates an object already in the output XML from a leaving row: after the base checks and
 * lookup, Move and Reason are written, the reason also into ChangeReason, and the before and after
 * inner XML go to the history before the property sync check.
 */
using System.Xml;

namespace EstateCardImport {
    public sealed class LeaveWriter : UpdateWriter {
        public LeaveWriter(string xmlFileName, string xmlHistoryFileName) : base(xmlFileName, xmlHistoryFileName) { }

        protected override void WriteObjectInfo(ObjectInfo info, UpdateWriteOptions options) {
            if (!CheckBeforeWrite(info, options))
                return;
            XmlNode objNode = FindElement(options.Path, options.SearchFields);
            // Rows with no matching node are skipped.
            if (objNode == null)
                return;

            string objBeforeWrite = objNode.InnerXml;

            // Дополнительный поля, необходимые для добавления информации
            SetElement("Move", info.Move, objNode);
            SetElement("Reason", info.Reason, objNode);
            
            // А это доступны только для объекта "Здание"
            SetElement("ChangeReason", info.Reason, objNode);

            AppendModifiedToHistory(options.RootElemName, objBeforeWrite, objNode.InnerXml);
            CheckPropertiesSync(info, objNode, options);
        }
    }
}
