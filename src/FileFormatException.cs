using System;

namespace EstateCardImport
{
    /// <summary>
    /// Файл не соответствует ожидаемому формату отчета
    /// </summary>
    public class FileFormatException : Exception
    {
        public FileFormatException(string message) : base(message)
        {
        }
    }
}
