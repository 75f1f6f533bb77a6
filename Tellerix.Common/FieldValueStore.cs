/*
 * Keeps named values of a fixed set of types (booleans, integers, floating and decimal numbers,
 * characters, dates, GUIDs, strings and byte arrays) in a case-insensitive, name-sorted map and
 * converts that map to and from XML. Every typed setter writes through SetFieldValueCore. The
 * struct getters read through GetFieldValueCore and, when the stored type differs, through
 * ChangeNumericType. A null entry means "marked for removal", which is distinct from a missing
 * key. WriteXml emits a Fields element with one typed child per field, and ToString, Serialize and
 * both hash methods build on it. Deserialize clears the map and refills it through the same
 * setters, so subclass overrides see restored values too.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

using Tellerix.Common.Exceptions;
using Tellerix.Util.Common;
using Tellerix.Common.Properties;

namespace Tellerix.Common
{
	/// <summary>
	/// Subclasses can change storage, the value written and the handling of unknown types through
	/// the virtual SetFieldValueCore, GetFieldValueHashInput, DeserializeTopLevelProperties and
	/// DeserializeInternalProperties.
	/// </summary>
	public class FieldValueStore : IFieldValueStore, IFormattable
	{
		/// <summary>
		/// SerializeType writes this attribute and Deserialize reads it to choose a parser; a child
		/// element without it is read back as a field marked for removal.
		/// </summary>
		protected const string FieldsSerializationTypeAttribute = "type";
		/// <summary>
		/// Entries marked for removal hold null but still count here.
		/// </summary>
		public long FieldCount
		{
			get
			{
				return fieldValueMap.Count;
			}
		}
		/// <summary>
		/// Deserialize accepts this element either as the document root or as a direct child of
		/// another root.
		/// </summary>
		private const string FieldsSerializationSection = "Fields";
		/// <summary>
		/// UTF-16 little-endian with no byte-order mark, so no BOM character ends up ahead of the
		/// XML in the string returned by GetXMLforObject.
		/// </summary>
		readonly UnicodeEncoding bomLessUnicodeEncoding = new UnicodeEncoding(false, false);
		readonly UTF8Encoding bomLessUtf8Encoding = new UTF8Encoding(false);
		/// <summary>
		/// Keys compare ordinally ignoring case, so "Amount" and "AMOUNT" name one field.
		/// Enumeration is sorted, which keeps WriteXml output, and hence the hash, independent of
		/// insertion order.
		/// </summary>
		readonly SortedDictionary<string, object> fieldValueMap = new SortedDictionary<string, object>(StringComparer.OrdinalIgnoreCase);
		/// <summary>
		/// Also true for a field marked for removal, because its null entry is still a key.
		/// </summary>
		public bool HasField(string fieldName)
		{
			ErrorCheck.NotEmpty(fieldName, "fieldName");

			return fieldValueMap.ContainsKey(fieldName);
		}
		/// <summary>
		/// Returns the live key collection; changing the map while it is enumerated throws, which
		/// is why CopyFrom copies it into a list first.
		/// </summary>
		public IEnumerable<string> GetFields()
		{
			return fieldValueMap.Keys;
		}
		/// <summary>
		/// Returns null both for an absent field and for one marked for removal; CopyFieldFrom and
		/// CopyFieldsFrom rely on this to turn either case into a removal mark.
		/// </summary>
		public Type GetFieldType(string fieldName)
		{
			ErrorCheck.NotEmpty(fieldName, "fieldName");

			object fieldValue = GetFieldValueCore(fieldName);

			if (fieldValue != null)
			{
				return fieldValue.GetType();
			}
			return null;
		}
		/// <summary>
		/// Deletes the key entirely, unlike SetFieldToBeRemoved, which keeps a null entry that
		/// still serializes.
		/// </summary>
		public bool RemoveField(string fieldName)
		{
			ErrorCheck.NotEmpty(fieldName, "fieldName");

			return fieldValueMap.Remove(fieldName);
		}

		/// <summary>
		/// Each struct getter returns null for an absent or marked field. A stored value of another
		/// numeric type is converted: an Int32 of 5 read with GetInt64 yields 5L. A stored string
		/// or DateTime raises InvalidCastException.
		/// </summary>
		public bool? GetBoolean(string fieldName)
		{
			ErrorCheck.NotEmpty(fieldName, "fieldName");

			return GetFieldValueCore<bool>(fieldName);
		}
		public byte? GetByte(string fieldName)
		{
			ErrorCheck.NotEmpty(fieldName, "fieldName");

			return GetFieldValueCore<byte>(fieldName);
		}
		public char? GetChar(string fieldName)
		{
			ErrorCheck.NotEmpty(fieldName, "fieldName");

			return GetFieldValueCore<char>(fieldName);
		}
		public DateTime? GetDateTime(string fieldName)
		{
			ErrorCheck.NotEmpty(fieldName, "fieldName");

			return GetFieldValueCore<DateTime>(fieldName);
		}
		public decimal? GetDecimal(string fieldName)
		{
			ErrorCheck.NotEmpty(fieldName, "fieldName");

			return GetFieldValueCore<decimal>(fieldName);
		}
		public double? GetDouble(string fieldName)
		{
			ErrorCheck.NotEmpty(fieldName, "fieldName");

			return GetFieldValueCore<double>(fieldName);
		}
		public float? GetFloat(string fieldName)
		{
			ErrorCheck.NotEmpty(fieldName, "fieldName");

			return GetFieldValueCore<float>(fieldName);
		}
		public Guid? GetGuid(string fieldName)
		{
			ErrorCheck.NotEmpty(fieldName, "fieldName");

			return GetFieldValueCore<Guid>(fieldName);
		}
		public Int16? GetInt16(string fieldName)
		{
			ErrorCheck.NotEmpty(fieldName, "fieldName");

			return GetFieldValueCore<Int16>(fieldName);
		}
		public Int32? GetInt32(string fieldName)
		{
			ErrorCheck.NotEmpty(fieldName, "fieldName");

			return GetFieldValueCore<Int32>(fieldName);
		}
		public Int64? GetInt64(string fieldName)
		{
			ErrorCheck.NotEmpty(fieldName, "fieldName");

			return GetFieldValueCore<Int64>(fieldName);
		}
		/// <summary>
		/// The direct cast raises InvalidCastException if the field holds a non-string value; an
		/// absent or marked field gives null.
		/// </summary>
		public string GetString(string fieldName)
		{
			ErrorCheck.NotEmpty(fieldName, "fieldName");

			return (string)GetFieldValueCore(fieldName);
		}
		/// <summary>
		/// The array held in the map is returned without copying.
		/// </summary>
		public byte[] GetBytes(string fieldName)
		{
			ErrorCheck.NotEmpty(fieldName, "fieldName");

			return (byte[])GetFieldValueCore(fieldName);
		}
		/// <summary>
		/// True only when the key exists with a null value; an absent field gives false.
		/// </summary>
		public bool IsFieldSetToBeRemoved(string fieldName)
		{
			ErrorCheck.NotEmpty(fieldName, "fieldName");

			return HasField(fieldName) && GetFieldValueCore(fieldName).IsNull();
		}
		/// <summary>
		/// Each setter replaces any earlier value under the same name, even one of a different
		/// type.
		/// </summary>
		public void SetBoolean(string fieldName, bool value)
		{
			ErrorCheck.NotEmpty(fieldName, "fieldName");

			SetFieldValueCore(fieldName, value);
		}
		public void SetByte(string fieldName, byte value)
		{
			ErrorCheck.NotEmpty(fieldName, "fieldName");

			SetFieldValueCore(fieldName, value);
		}
		public void SetChar(string fieldName, char value)
		{
			ErrorCheck.NotEmpty(fieldName, "fieldName");

			SetFieldValueCore(fieldName, value);
		}
		public void SetDateTime(string fieldName, DateTime value)
		{
			ErrorCheck.NotEmpty(fieldName, "fieldName");

			SetFieldValueCore(fieldName, value);
		}
		public void SetDecimal(string fieldName, decimal value)
		{
			ErrorCheck.NotEmpty(fieldName, "fieldName");

			SetFieldValueCore(fieldName, value);
		}
		public void SetDouble(string fieldName, double value)
		{
			ErrorCheck.NotEmpty(fieldName, "fieldName");

			SetFieldValueCore(fieldName, value);
		}
		public void SetFloat(string fieldName, float value)
		{
			ErrorCheck.NotEmpty(fieldName, "fieldName");

			SetFieldValueCore(fieldName, value);
		}
		public void SetGuid(string fieldName, Guid value)
		{
			ErrorCheck.NotEmpty(fieldName, "fieldName");

			SetFieldValueCore(fieldName, value);
		}
		public void SetInt16(string fieldName, Int16 value)
		{
			ErrorCheck.NotEmpty(fieldName, "fieldName");

			SetFieldValueCore(fieldName, value);
		}
		public void SetInt32(string fieldName, Int32 value)
		{
			ErrorCheck.NotEmpty(fieldName, "fieldName");

			SetFieldValueCore(fieldName, value);
		}
		public void SetInt64(string fieldName, Int64 value)
		{
			ErrorCheck.NotEmpty(fieldName, "fieldName");

			SetFieldValueCore(fieldName, value);
		}
		public void SetBytes(string fieldName, byte[] value)
		{
			ErrorCheck.NotEmpty(fieldName, "fieldName");
			ErrorCheck.NotNull(value, "value");

			// The copy stops later changes to the caller's array from altering the stored value.
			byte[] newByteArray = new byte[value.LongLength];
			value.CopyTo(newByteArray, 0);
			SetFieldValueCore(fieldName, newByteArray);
		}
		public void SetString(string fieldName, string value)
		{
			ErrorCheck.NotEmpty(fieldName, "fieldName");

			// A null or empty string is never stored; the field is marked instead, so after
			// SetString(name, "") GetString returns null, and an empty string does not survive a
			// round trip.
			if (string.IsNullOrEmpty(value))
			{
				// Mark this field to be removed
				SetFieldToBeRemoved(fieldName);
			}                                 
			else
			{
				SetFieldValueCore(fieldName, value);
			}
		}
		/// <summary>
		/// The null entry is written by WriteXml as an empty element with no type attribute, which
		/// Deserialize maps back to this same mark.
		/// </summary>
		public void SetFieldToBeRemoved(string fieldName)
		{
			ErrorCheck.NotEmpty(fieldName, "fieldName");

			SetFieldValueCore(fieldName, null);
		}

		/// <summary>
		/// Names are upper-cased and XML-encoded: "order id" becomes ORDER_x0020_ID. Deserialize
		/// decodes it to "ORDER ID", which matches the original key case-insensitively.
		/// </summary>
		public virtual void WriteXml(XmlWriter writer, IEnumerable<string> fields)
		{
			ErrorCheck.NotNull(writer, "writer");

			writer.WriteStartElement(FieldsSerializationSection);

			object fieldValue;// it is dictionary, read it locally. 

			// With no list, every stored field is written in sorted order. With a list, names are
			// written in the given order, and a name that is not stored still gets an empty
			// element, indistinguishable from a removal mark.
			if (fields == null)
			{
				foreach (KeyValuePair<string, object> fieldValuePair in fieldValueMap)
				{
					writer.WriteStartElement(XmlConvert.EncodeLocalName(fieldValuePair.Key.ToUpperInvariant()));
					if (fieldValuePair.Value != null)
					{
						// The hook may replace the value written; both serialization and
						// GetCryptoHash pass through it.
						SerializeType(writer, GetFieldValueHashInput(fieldValuePair.Key, fieldValuePair.Value));
					}
					writer.WriteEndElement();
				}
			}
			else 
			{
				foreach (string fieldName in fields) 
				{
					writer.WriteStartElement(XmlConvert.EncodeLocalName(fieldName.ToUpperInvariant()));
					if (fieldValueMap.TryGetValue(fieldName, out fieldValue))
					{
						if (fieldValue != null)
						{
							SerializeType(writer, GetFieldValueHashInput(fieldName, fieldValue));
						}
					}

					writer.WriteEndElement();
				}
			}

			writer.WriteEndElement();
		}
		public virtual string Serialize()
		{
			// Indented UTF-16 text, which Deserialize reads back.
			return ToString("X16", CultureInfo.InvariantCulture);
		}
		public virtual void Deserialize(string xml)
		{
			// The map is cleared only after the document has loaded and
			// DeserializeTopLevelProperties has run, so a parse error there leaves existing fields
			// intact. A failure inside the field loop leaves the map partly refilled.
			ErrorCheck.NotEmpty(xml, "xml");

			try
			{
				XmlDocument xdoc = new XmlDocument();
				// Without a resolver, no external DTDs or entities are fetched while loading.
				xdoc.XmlResolver = null;

				xdoc.LoadXml(xml);

				XmlElement fieldsElement = xdoc.DocumentElement;

				DeserializeTopLevelProperties(fieldsElement);

				XmlNodeList fields;

				// The name comparison is case-sensitive, so a root named "fields" is treated as an
				// outer element and its Fields child is searched instead.
				if (fieldsElement.Name.Equals(FieldsSerializationSection))
				{
					fields = fieldsElement.SelectNodes("*");
				}
				else
				{
					fields = fieldsElement.SelectNodes("Fields/*");
				}

				fieldValueMap.Clear();

				foreach (XmlNode field in fields)
				{
					XmlAttribute typeAttribute = field.Attributes[FieldsSerializationTypeAttribute];
					string fieldName = XmlConvert.DecodeName(field.Name);

					// Matches WriteXml, which omits the type attribute for null entries.
					if (typeAttribute == null)
					{
						SetFieldToBeRemoved(fieldName);
					}
					else if (typeAttribute.Value.Equals(typeof(DateTime).Name))
					{
						// RoundtripKind keeps the UTC, local or unspecified kind carried in the
						// text.
						SetDateTime(fieldName, XmlConvert.ToDateTime(field.InnerText, XmlDateTimeSerializationMode.RoundtripKind));
					}
					else if (typeAttribute.Value.Equals(typeof(Int16).Name))
					{
						SetInt16(fieldName, Int16.Parse(field.InnerText, CultureInfo.InvariantCulture));
					}
					else if (typeAttribute.Value.Equals(typeof(Int32).Name))
					{
						SetInt32(fieldName, Int32.Parse(field.InnerText, CultureInfo.InvariantCulture));
					}
					else if (typeAttribute.Value.Equals(typeof(Int64).Name))
					{
						SetInt64(fieldName, Int64.Parse(field.InnerText, CultureInfo.InvariantCulture));
					}
					else if (typeAttribute.Value.Equals(typeof(bool).Name))
					{
						SetBoolean(fieldName, bool.Parse(field.InnerText));
					}
					else if (typeAttribute.Value.Equals(typeof(string).Name))
					{
						// Empty inner text goes through SetString and becomes a removal mark
						// again.
						SetString(fieldName, field.InnerText);
					}
					else if (typeAttribute.Value.Equals(typeof(byte).Name))
					{
						SetByte(fieldName, byte.Parse(field.InnerText, CultureInfo.InvariantCulture));
					}
					else if (typeAttribute.Value.Equals(typeof(char).Name))
					{
						// SerializeType writes a char as a one-character string, which is exactly
						// what char.Parse requires.
						SetChar(fieldName, char.Parse(field.InnerText));
					}
					else if (typeAttribute.Value.Equals(typeof(decimal).Name))
					{
						// Decimal, byte[] and Guid go through XmlSerializer in SerializeType,
						// which nests an element such as decimal, base64Binary or guid inside the
						// field. That is why InnerXml rather than InnerText is parsed here.
						XmlSerializer serializer = new XmlSerializer(typeof(decimal));

						SetDecimal(fieldName, (decimal)serializer.Deserialize(new StringReader(field.InnerXml)));
					}
					else if (typeAttribute.Value.Equals(typeof(double).Name))
					{
						SetDouble(fieldName, double.Parse(field.InnerText, CultureInfo.InvariantCulture));
					}
					else if (typeAttribute.Value.Equals(typeof(float).Name))
					{
						SetFloat(fieldName, float.Parse(field.InnerText, CultureInfo.InvariantCulture));
					}
					else if (typeAttribute.Value.Equals(typeof(byte[]).Name))
					{
						XmlSerializer serializer = new XmlSerializer(typeof(byte[]));

						SetBytes(fieldName, (byte[])serializer.Deserialize(new StringReader(field.InnerXml)));
					}
					else if (typeAttribute.Value.Equals(typeof(Guid).Name))
					{
						XmlSerializer serializer = new XmlSerializer(typeof(Guid));

						SetGuid(fieldName, (Guid)serializer.Deserialize(new StringReader(field.InnerXml)));
					}
					else
					{
						// Type names not listed above go to the hook; the base version throws, and
						// that exception is wrapped again by the catch below.
						DeserializeInternalProperties(typeAttribute.Value, fieldName, field.InnerText);
					}
				}
			}
			catch (Exception ex)
			{
				// Every failure, whether XML syntax, parse format or the hook, surfaces as one
				// exception type with the original kept as inner exception.
				throw new FieldValueStoreDeserializationException(ex.Message, ex);
			}
		}
		public string ToString(string format)
		{
			return ToString(format, null);
		}
		/// <summary>
		/// X or X16 gives indented UTF-16, X8 indented UTF-8, lowercase forms unindented. G falls
		/// through to the parameterless ToString, which gives the type name unless overridden.
		/// </summary>
		public string ToString(string format, IFormatProvider formatProvider)
		{
			if (string.IsNullOrEmpty(format)) 
			{
				format = "G";
			}
			
			if (formatProvider == null) 
			{
				formatProvider = CultureInfo.InvariantCulture;
			}

			switch (format)
			{
				case "X":
				case "X16":
					return GetXMLforObject(bomLessUnicodeEncoding, true, null);  
				case "X8":
					return GetXMLforObject(bomLessUtf8Encoding, true, null);  
				case "x":
				case "x16":
					return GetXMLforObject(bomLessUnicodeEncoding, false, null);  
				case "x8":
					return GetXMLforObject(bomLessUtf8Encoding, false, null);  
				case "G":
					return ToString();
				default:
					throw new FormatException(string.Format(CultureInfo.InvariantCulture, Tellerix.Common.Properties.Resource.FormatStringIsNotSupported, format));
			}
		}

		/// <summary>
		/// Hashes the unindented UTF-16 XML of the listed fields, or of all of them when the list
		/// is null. Because names are upper-cased and the map is sorted, equal contents give the
		/// same 16-byte MD5 value whatever the key casing or insertion order.
		/// </summary>
		public virtual byte[] GetCryptoHash(IEnumerable<string> fields)
		{
			using (MD5CryptoServiceProvider md5CryptoServiceProvider = new MD5CryptoServiceProvider())
			{
				Encoding encoding = Encoding.Unicode;

				return	md5CryptoServiceProvider.ComputeHash(encoding.GetBytes(GetXMLforObject(encoding, false, fields)));
			}
		}

		/// <summary>
		/// Hashes the UTF-16 bytes of the passed text itself; the store's contents are not read.
		/// </summary>
		public virtual byte[] GetCryptoHashForField(string field) 
		{
			using (MD5CryptoServiceProvider md5CryptoServiceProvider = new MD5CryptoServiceProvider())
			{
				Encoding encoding = Encoding.Unicode;

				return md5CryptoServiceProvider.ComputeHash(encoding.GetBytes(field));
			}
		}

		public virtual void CopyFrom(IFieldValueStore source)
		{
			ErrorCheck.NotNull(source, "source");

			// The snapshot keeps the source's key collection from being enumerated while it is
			// read. Fields present here but absent in the source are left as they are.
			IEnumerable<string> fieldNames = new List<string>(source.GetFields());
	
			foreach (string fieldName in fieldNames)
			{
				CopyFieldFrom(source, fieldName);
			}
		}

		public virtual void CopyFieldsFrom(IFieldValueStore source, IEnumerable<string> fieldNames)
		{
			ErrorCheck.NotNull(source, "source");
			ErrorCheck.NotEmpty(fieldNames, "fieldNames");

			Type fieldType;

			foreach (string fieldName in fieldNames)
			{
				// An absent or marked field in the source becomes a removal mark here, not a
				// deletion.
				fieldType = source.GetFieldType(fieldName);
				if (fieldType == null)
				{
					SetFieldToBeRemoved(fieldName);
				}
				else
				{
					CopyField(source, fieldName, fieldType);
				}
			}
		}

		public virtual void CopyFieldFrom(IFieldValueStore source, string fieldName)
		{
			ErrorCheck.NotNull(source, "source");
			ErrorCheck.NotEmpty(fieldName, "fieldName");

			Type fieldType = source.GetFieldType(fieldName);

			if (fieldType == null)
			{
				SetFieldToBeRemoved(fieldName);
				return;
			}

			CopyField(source, fieldName, fieldType);
		}
						
		/// <summary>
		/// Null covers both a missing key and a removal mark.
		/// </summary>
		protected object GetFieldValueCore(string fieldName)
		{
			object data = null;
			
			fieldValueMap.TryGetValue(fieldName, out data);

			return data;
		}

		/// <summary>
		/// The base version returns the value unchanged, so WriteXml serializes exactly what is
		/// stored.
		/// </summary>
		protected virtual object GetFieldValueHashInput(string fieldName, object value)
		{
			return value;
		}

		[SuppressMessage("Microsoft.Design", "CA1004", Justification = "Do want to write for each struct type")]
		protected Nullable<T> GetFieldValueCore<T>(string fieldName)
			where T : struct
		{
			// An exact type match is unboxed directly; only mismatches pay for ChangeNumericType.
			object data = GetFieldValueCore(fieldName);

			if (data.IsNotNull())
			{
				if (data is T)
				{
					return (T)data;
				}
				return ChangeNumericType<T>(data);
			}
			return null;
		}

		/// <summary>
		/// ChangeNumericType accepts only numeric source values and converts them through Convert
		/// with the invariant culture. Double 2.5 to Int32 gives 2 and 3.5 gives 4 by
		/// round-half-to-even. Int64 300 to Byte overflows and comes back as InvalidCastException.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1004", Justification = "we do require explicit type parameter 'T' in all calls")]
		public static T ChangeNumericType<T>(object value)
			where T : struct
		{
			ErrorCheck.NotNull(value, "value is null");

			if (value is T)
			{
				return (T)value;
			}
			//else - not T, so let's do standard conversion

			TypeCode valueTypeCode = Type.GetTypeCode(value.GetType());
			T newValue;

			try
			{
				// According to System.Convert.ChangeType MSDN documentation: The conversion will throw an exception for the following conversions: 
				// * Char to Boolean, Byte, Int16, Int32, Int64,SByte UInt16, UInt32, UInt64, Single, Double, or Decimal.
				// * Boolean, DateTime, or Decimal to Char.
				// * Boolean, Single, Double, or Decimal to DateTime; SByte, Int16, Int32, Int64, Single, Double, or Decimal to Byte; and Single, Double, or Decimal to SByte.
				// The Double and Single to Decimal conversion is unsupported and will throw an exception.
				switch (valueTypeCode)
				{
					case TypeCode.SByte:
					case TypeCode.Byte:
					case TypeCode.Int16:
					case TypeCode.UInt16:
					case TypeCode.Int32:
					case TypeCode.UInt32:
					case TypeCode.Int64:
					case TypeCode.UInt64:	
					case TypeCode.Single:
					case TypeCode.Double:
					case TypeCode.Decimal:
						// Convert must use CultureInfo.InvariantCulture because we need to read what was persisted with CultureInfo.InvariantCulture as well
						newValue = (T)Convert.ChangeType(value, Type.GetTypeCode(typeof(T)), CultureInfo.InvariantCulture);  
						break;
						//This will be the line of convert an unsupported type, exception
					default:
						// Char, Boolean, DateTime, String and other non-numeric sources land here.
						throw new InvalidCastException(string.Format(CultureInfo.InvariantCulture, "Cannot Convert to {0}", typeof(T).Name));
				}
			}
			catch (OverflowException overflowEx)
			{
				// Re-thrown so callers of the typed getters handle one exception type for both
				// overflow and unsupported conversion.
				throw new InvalidCastException(overflowEx.Message, overflowEx);
			}

			return newValue;
		}

		protected virtual void SetFieldValueCore(string fieldName, object value)
		{
			// The single write point for all setters and for Deserialize; assignment through the
			// indexer replaces an existing entry instead of throwing on duplicates.
			fieldValueMap[fieldName] = value;
		}

		/// <summary>
		/// fieldType came from a non-null source value, so each .Value below has a value to read. A
		/// type outside these branches matches no branch, and nothing is copied.
		/// </summary>
		protected virtual void CopyField(IFieldValueStore source, string fieldName, Type fieldType) 
		{
			ErrorCheck.NotNull(source, "source");
			ErrorCheck.NotNull(fieldName, "fieldName");
			ErrorCheck.NotNull(fieldType, "fieldType");

			// Please keep these if-else blocks in this order (aligned with C# keyword priorities)

			if (fieldType.Equals(typeof(Boolean)))
			{
				SetBoolean(fieldName, source.GetBoolean(fieldName).Value);
				return;
			}

			if (fieldType.Equals(typeof(Byte)))
			{
				SetByte(fieldName, source.GetByte(fieldName).Value);
				return;
			}

			if (fieldType.Equals(typeof(Char)))
			{
				SetChar(fieldName, source.GetChar(fieldName).Value);
				return;
			}

			if (fieldType.Equals(typeof(DateTime)))
			{
				SetDateTime(fieldName, source.GetDateTime(fieldName).Value);
				return;
			}

			if (fieldType.Equals(typeof(Decimal)))
			{
				SetDecimal(fieldName, source.GetDecimal(fieldName).Value);
				return;
			}

			if (fieldType.Equals(typeof(Double)))
			{
				SetDouble(fieldName, source.GetDouble(fieldName).Value);
				return;
			}

			if (fieldType.Equals(typeof(Single)))
			{
				SetFloat(fieldName, source.GetFloat(fieldName).Value);
				return;
			}

			if (fieldType.Equals(typeof(Guid)))
			{
				SetGuid(fieldName, source.GetGuid(fieldName).Value);
				return;
			}

			if (fieldType.Equals(typeof(Int16)))
			{
				SetInt16(fieldName, source.GetInt16(fieldName).Value);
				return;
			}

			if (fieldType.Equals(typeof(Int32)))
			{
				SetInt32(fieldName, source.GetInt32(fieldName).Value);
				return;
			}

			if (fieldType.Equals(typeof(Int64)))
			{
				SetInt64(fieldName, source.GetInt64(fieldName).Value);
				return;
			}

			if (fieldType.Equals(typeof(String)))
			{
				SetString(fieldName, source.GetString(fieldName));
				return;
			}

			if (fieldType.Equals(typeof(Byte[])))
			{
				Byte[] sourceArray = source.GetBytes(fieldName);
				Byte[] targetArray = new Byte[sourceArray.Length];
				// SetBytes copies again, so the target store never shares an array with the
				// source.
				Array.Copy(sourceArray, targetArray, sourceArray.Length); // SetBytes() create the array again anyway
				SetBytes(fieldName, targetArray);
				return;
			}
		}

		/// <summary>
		/// Primitives, strings and DateTime are written as text. Everything else goes through
		/// XmlSerializer as a nested element. In both cases the type attribute holds the CLR short
		/// name, for example Int32 or Byte[], which Deserialize compares against typeof(...).Name.
		/// </summary>
		protected virtual void SerializeType(XmlWriter writer, object value)
		{
			ErrorCheck.NotNull(writer, "writer");
			ErrorCheck.NotNull(value, "value");

			Type valueType = value.GetType();
			TypeCode valueTypeCode = Type.GetTypeCode(valueType);

			// switch can not be used because System.DateTime when cast to System.ValueType can not be used as a switch parameter
			if (valueType.IsPrimitive || valueTypeCode == TypeCode.String || valueTypeCode == TypeCode.DateTime) // Do not serialize with on XmlSerializer because that does not work for all the primitive types and "string"
			{
				// An attribute can only be written before any element content, so the type
				// attribute is completed first.
				writer.WriteStartAttribute(FieldsSerializationTypeAttribute); // all the attributes should start before any Xml.WriteValue(*)
				writer.WriteValue(valueType.Name);
				writer.WriteEndAttribute(); // all the attributes should be written ending before any Xml.WriteValue(*)
				if (valueTypeCode == TypeCode.Char) 
				{
					// The char is written as a one-character string, matching char.Parse on the
					// reading side.
					writer.WriteValue(new string((char)value,1));
				}
				else 
				{
					writer.WriteValue(value);
				}
			}
			else 
			{
				writer.WriteStartAttribute(FieldsSerializationTypeAttribute);
				writer.WriteValue(valueType.Name);
				writer.WriteEndAttribute();
				XmlSerializer serializer = new XmlSerializer(valueType);

				serializer.Serialize(writer, value);	// Serialize
			}
		}

		[SuppressMessage("Microsoft.Design", "CA1059", Justification = "XmlElement is a much more clearer choice for what we need out of it.  Namely an attribute and a value.")]
		protected virtual void DeserializeTopLevelProperties(XmlElement root)
		{
		}

		/// <summary>
		/// Receives the raw type name and inner text of each unrecognized field; overriding it is
		/// the way to support extra types.
		/// </summary>
		protected virtual void DeserializeInternalProperties(string fieldType, string fieldName, string fieldValue)
		{
			throw new FieldValueStoreDeserializationException(string.Format(CultureInfo.InvariantCulture, "Unsupported type during deserialization: {0}", fieldType));
		}

		private string GetXMLforObject(Encoding encoding, bool formatted, IEnumerable<string> fields)
		{
			using (MemoryStream memStream = new MemoryStream())
			{
				// The writer is disposed before ToArray so its buffered output reaches the stream;
				// decoding uses the same encoding that wrote the bytes.
				using (XmlTextWriter xmlWriter = new XmlTextWriter(memStream, encoding))
				{
					xmlWriter.Formatting = formatted ? Formatting.Indented : Formatting.None;
					this.WriteXml(xmlWriter, fields);
				}
				return encoding.GetString(memStream.ToArray());
			}
		}
	}
}
