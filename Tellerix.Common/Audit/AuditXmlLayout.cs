/*
 * Writes each log4net event as an XML element named after its logger, with a round-trip timestamp
 * attribute and the already rendered message inserted unescaped between two newlines.
 */
namespace Tellerix.Common.Audit {
    using System;
    using System.Xml;

    using log4net.Layout;
    using log4net.Core;

    public class AuditXmlLayout : XmlLayoutBase {
        public AuditXmlLayout() {
        }

		protected override void FormatXml(XmlWriter writer, LoggingEvent loggingEvent) {
			// EncodeLocalName escapes characters not allowed in an XML name, so any logger name
			// still gives a well-formed element.
			writer.WriteStartElement(XmlConvert.EncodeLocalName(loggingEvent.LoggerName));
			writer.WriteAttributeString("TimeStamp", XmlConvert.ToString(loggingEvent.TimeStamp, XmlDateTimeSerializationMode.RoundtripKind));
			writer.WriteWhitespace(Environment.NewLine);

			// and then add in our preformatted message to the middle of the element
			writer.WriteRaw(loggingEvent.RenderedMessage);

			writer.WriteWhitespace(Environment.NewLine);
			writer.WriteEndElement();
		}
    }
}
