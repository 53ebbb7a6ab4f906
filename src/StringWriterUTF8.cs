/*
 * Provides a string writer that formats with the invariant culture and reports UTF-8, so
 * XmlSerializer declares encoding utf-8 instead of StringWriter's default UTF-16.
 */
using System.Globalization;
using System.IO;
using System.Text;

namespace HeadSets.Fenlanix
{
    /// <summary>
    /// StringWriterUTF8
    /// </summary>
    internal class StringWriterUTF8 : StringWriter
    {
        /// <summary>
        /// StringWriterUTF8
        /// </summary>
        public StringWriterUTF8()
            : base(CultureInfo.InvariantCulture) 
        {}

        /// <summary>
        /// Encoding
        /// </summary>
        public override Encoding Encoding
        {
            get { return Encoding.UTF8; }
        }
    }
}
