namespace EstateCardImport
{
    /// <summary>
    /// Import settings for one classification code: object type, subtype, whether the row is loaded
    /// at all, and the movement kind.
    /// </summary>
    public struct CodeInfo
    {
        public ObjectType ObjType;
        public bool IsValuable;
        public string SubTypeID;
        /// <summary>
        /// When false, rows with this code are not imported.
        /// </summary>
        public bool DoLoad;
        public MoveType MoveType;

    }

    /// <summary>
    /// Записыватель карточек.
    /// </summary>
    public interface ICardWriter
    {
        /// <summary>
        /// Инициализация записывателя карточек.
        /// </summary>
        /// <remarks>
        /// Метод должен вызываться единиажды перед работой с записывателем.
        /// </remarks>
        void Init(ImportOptions options);
        /// <summary>
        /// Записать информацию об объекте в карточку.
        /// </summary>
        /// <param name="info">Информация об объекте.</param>
        void WriteRowInfo(ObjectInfo info);
        /// <summary>
        /// Сохранить подготовленные к записи данные.
        /// </summary>
        void Save();
    }

    /// <summary>
    /// Интерфейс для объекта, выбирающего подтипы объектов импорта.
    /// </summary>
    public interface ITypeSelector
    {
        /// <summary>
        /// Определить тип объекта импорта по коду ОКОФ.
        /// </summary>
        /// <param name="codes">Коды типов, они же коды ОКОФ.</param>
        /// <returns>Тип объекта импорта.</returns>
        System.Collections.Generic.Dictionary<string, CodeInfo> GetCodeInfo(System.Collections.Generic.IEnumerable<string> codes,
            ImportOptions options);
    }
}
