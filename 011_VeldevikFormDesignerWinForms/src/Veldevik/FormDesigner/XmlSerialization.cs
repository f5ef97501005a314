using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;

using System.CodeDom;

using System.Drawing;
using System.Drawing.Imaging;

using System.ComponentModel.Design;
using Veldevik.Common;

namespace Veldevik.FormDesigner
{
	/// <summary>
	/// Provides the implementation of serialization.
	/// </summary>
	public static class XmlSerialization
	{
		/// <summary>
		/// The reserved Keyword to denote the prefix of the "Character Data."
		/// </summary>
		public const string PrefixCDATA = @"<![CDATA[";

		/// <summary>
		/// The termination of Keyword "Character Data."
		/// </summary>
		public const string SuffixCDATA = @"]]>";

		/// <summary>
		/// The CFDESIGNER const.
		/// </summary>
		public const string CFDESIGNER = "VeldevikStudio10PersistentObject";

		private const string UIXmlNamespace = @"http://schemas.ui-designer.example/ui/2021/uixml";

		private const string FormsDesignerNamespace = @"http://schemas.datacontract.org/2004/07/Veldevik.FormDesigner";

		/// <summary>
		/// Gets or sets a value indicating whether debug assert in all <see
		/// cref="LogError(Exception, string)" /> calls or not.
		/// </summary>
		/// <value>
		/// <c>true</c> if debug assert in all debug write line; otherwise, <c>false</c>.
		/// </value>
		public static bool DebugWriteLineInLogError { get; set; } = true;

		/// <summary>
		/// Resolved aliases that can be used to substitute type for <see
		/// cref="ITypeResolutionService.GetType(string, bool)" /> if failed.
		/// </summary>
		/// <value>The resolver aliases.</value>
		public static Dictionary<string, Type> ResolverAliases { get; set; } =
			new Dictionary<string, Type>();

		/// <summary>
		/// Gets or sets the serializer settings.
		/// </summary>
		/// <value>The serializer settings.</value>
		public static DataContractSerializerSettings SerializerSettings { get; set; }

		/// <summary>
		/// Gets or sets the resolve type alias.
		/// </summary>
		/// <value>The resolve type alias.</value>
		public static XmlSerializationResolveTypeAliasDelegate ResolveTypeAlias
		{
			get; set;
		}

		/// <summary>
		/// Gets or sets the log serialization error.
		/// </summary>
		/// <value>The log serialization error.</value>
		public static XmlSerializationErrorDelegate LogSerializationError
		{
			get; set;
		}

		/// <summary>
		/// Gets the serializer known types.
		/// </summary>
		/// <value>The serializer known types.</value>
		public static List<Type> SerializerKnownTypes { get; }

		/// <summary>
		/// If <c>true</c> - binary serialization is used for copy to clipboard.
		/// </summary>
		internal static bool UseBinaryFormatter { get => false; }

		internal static string ClipboardSerializationFormat
		{
			get
			{
				if (UseBinaryFormatter)
					return DataFormats.Serializable;
				else
					return CFDESIGNER;
			}
		}

		private static readonly XmlDictionaryString RootNamespaceItem;

		private const string NullableKey = "@null";

		private static readonly XmlDictionary Dictionary = new XmlDictionary();

		private static readonly Regex RestoreEscapedTypeNamePattern =
			new Regex("_(?<hex>[0-9A-Fa-f]{2,4})_", RegexOptions.Compiled);

		static XmlSerialization()
		{
			SerializerKnownTypes = new List<Type>(30)
			{
				typeof(CodeExpression),
				typeof(CodeAssignStatement),
				typeof(CodeVariableReferenceExpression),
				typeof(CodeVariableDeclarationStatement),
				typeof(CodeExpressionStatement),
				typeof(CodeCommentStatement),
				typeof(CodeMethodInvokeExpression),
				typeof(CodeArrayCreateExpression),
				typeof(CodePropertyReferenceExpression),
				typeof(CodeObjectCreateExpression),
				typeof(CodePrimitiveExpression),
				typeof(CodeCastExpression),
				typeof(CodeAttachEventStatement),
				typeof(CodeDelegateCreateExpression),
				typeof(CodeTypeReference),
				typeof(CodeEventReferenceExpression),
				typeof(CodeAttachEventStatementXmlExtender),
				typeof(CollectionBaseXmlExtender),
				typeof(ArrayList),
				typeof(List<string>),
				typeof(string[]),
				typeof(Bitmap),
				typeof(System.Collections.Specialized.ListDictionary),
				typeof(Delegate),
				typeof(AssemblyNameXmlExtender),
				typeof(HashTableXmlExtender),
				typeof(XmlDictionaryItem),
				typeof(ArrayXmlExtender),
				typeof(ArrayListXmlExtender),
				typeof(ImageXmlExtender),
			};

			RootNamespaceItem = Dictionary.Add("default");
			RegisterResolverAlias(
				nameof(XmlSerialization) + "." + nameof(HashTableXmlExtender),
				typeof(HashTableXmlExtender));
			RegisterResolverAlias(
				typeof(HashTableXmlExtender).FullName,
				typeof(HashTableXmlExtender));

			SerializerSettings = new DataContractSerializerSettings
			{
				KnownTypes = SerializerKnownTypes,
				RootNamespace = RootNamespaceItem,
				DataContractResolver = new DefaultDataContractResolver()
			};
		}

		/// <summary>
		/// Registers type resolver alias.
		/// </summary>
		/// <param name="alias">Alias.</param>
		/// <param name="type">Type that will be used if alias found.</param>
		public static void RegisterResolverAlias(string alias, Type type)
		{
			ResolverAliases.Add(alias, type);
		}

		/// <summary>
		/// Creates the memory stream.
		/// </summary>
		/// <param name="stream">The stream.</param>
		/// <returns>MemoryStream with stream content. Can be empty, but never null.
		/// Stream position is set on zero.</returns>
		public static MemoryStream CreateMemoryStream(Stream stream)
		{
			MemoryStream result = new MemoryStream();

			if (stream == null)
				return result;

			stream.CopyTo(result);
			result.Seek(0, SeekOrigin.Begin);

			return result;
		}

		/// <summary>
		/// Converts <see cref="Stream"/> to <see cref="string"/>.
		/// </summary>
		/// <param name="stream">Stream that must be converted.</param>
		/// <param name="encoding">Specifies stream encoding name.</param>
		/// <returns>Resulting string or null if stream is null or exception occured.</returns>
		public static string StringFromStreamOrNull(
			Stream stream,
			Encoding encoding = null)
		{
			if (stream == null)
				return null;

			string result = null;

			try
			{
				result = new StreamReader(
							stream,
							encoding ?? Encoding.UTF8).ReadToEnd();
			}
			catch (Exception e)
			{
				LogError(e);
			}

			return result;
		}

		/// <summary>
		/// Converts <see cref="string"/> to <paramref name="stream"/>.
		/// </summary>
		/// <param name="stream">Stream where to write string.</param>
		/// <param name="s">The string.</param>
		/// <param name="encoding">Encoding used to convert string to <see cref="byte"/>.</param>
		public static void StringToStream(
			Stream stream,
			string s,
			Encoding encoding = null)
		{
			StreamWriter sw = new StreamWriter(
				stream,
				encoding ?? Encoding.UTF8);

			sw.Write(s);
			sw.Flush();

			stream.Flush();
		}

		/// <summary>
		/// Serializes a data object.
		/// </summary>
		/// <param name="stream">The <see cref="System.IO.Stream"/> to which the object is serialized.</param>
		/// <param name="dataObject">The object containing the data to serialize.</param>
		/// <param name="settings">Contains settings for serialization.</param>
		public static void SerializeDataObject(
			Stream stream,
			object dataObject,
			XmlWriterSettings settings = null)
		{
			if (dataObject == null)
				dataObject = NullableKey;
			else
				dataObject = DataObjectToXmlExtender(dataObject);

			XmlRootAttribute xmlRootAttribute = new XmlRootAttribute();
			xmlRootAttribute.ElementName = dataObject.GetType().FullName;
			xmlRootAttribute.Namespace = string.Empty;
			xmlRootAttribute.IsNullable = false;

			var xmlSerializerNamespaces = new XmlSerializerNamespaces();
			xmlSerializerNamespaces.Add(string.Empty, string.Empty);

			if(settings == null)
				settings = new XmlWriterSettings();

			// Config XML format
			settings.Encoding = Encoding.UTF8;
			settings.CloseOutput = false;
			settings.WriteEndDocumentOnClose = true;
			settings.Indent = true; // 设置XML格式缩进
			settings.IndentChars = "  "; // 用两个空格作为缩进
			settings.OmitXmlDeclaration = true;

			try
			{
				XmlWriter xw = XmlWriter.Create(stream, settings);
				try
				{
					DataContractSerializer sr = new DataContractSerializer(
						dataObject.GetType(),
						SerializerSettings);

					sr.WriteStartObject(xw, dataObject);
					sr.WriteObjectContent(xw, dataObject);
					sr.WriteEndObject(xw);
				}
				finally
				{
					xw.Flush();
					stream.Flush();
				}
			}
			catch (Exception e)
			{
				LogError(e, "SerializeDataObject: " + dataObject?.GetType().FullName);
			}
		}

		/// <summary>
		/// Deserializes a data object.
		/// </summary>
		/// <param name="typeResolutionService">Helper object provided that exposes the System.ComponentModel.Design.ITypeResolutionService over a given set of assemblies.</param>
		/// <param name="stream">The <see cref="System.IO.Stream"/> from which the object is deserialized.</param>
		/// <returns>Type: <see cref="System.Object"/>The object provided by the serialized data.</returns>
		public static object DeserializeDataObject(
			ITypeResolutionService typeResolutionService,
			Stream stream)
		{
			try
			{
				return InternalDeserializeDataObject(typeResolutionService, stream);
			}
			catch (Exception e)
			{
				LogError(e);
				return null;
			}
		}

		internal static object DeserializeDataObjectFromXmlString(
			ITypeResolutionService typeResolutionService,
			string s)
		{
			if (s == null)
				return null;

			MemoryStream ms = new MemoryStream();

			StringToStream(ms, s);
			ms.Seek(0, SeekOrigin.Begin);

			return DeserializeDataObject(typeResolutionService, ms);
		}

		internal static string RestoreEscapedTypeName(string input)
		{
			return RestoreEscapedTypeNamePattern.Replace(
				input,
				match => ((char)Convert.ToInt32(match.Groups["hex"].Value, 16)).ToString());
		}

		internal static string EscapeTypeName(Type type)
		{
			return EscapeTypeName(type.AssemblyQualifiedName);
		}

		internal static string EscapeTypeName(string input)
		{
			bool IsStringOk(string o)
			{
				foreach (char ch in o)
				{
					if(!IsCharOk(ch))
						return false;
				}

				return true;
			}

			bool IsCharOk(char ch)
			{
				if ((ch >= 'A' && ch <= 'Z') ||
					(ch >= 'a' && ch <= 'z') ||
					(ch >= '0' && ch <= '9'))
					return true;
				return false;
			}

			if(IsStringOk(input))
				return input;

			StringBuilder sb = new StringBuilder(input.Length);

			foreach(char ch in input)
			{
				if (IsCharOk(ch))
					sb.Append(ch);
				else
					sb.Append(string.Format("_{0:X2}_", (int)ch));
			}

			return sb.ToString();
		}

		internal static MemoryStream DataObjectToXmlMemoryStream(
			object dataObject,
			XmlWriterSettings settings = null)
		{
			MemoryStream result = new MemoryStream();

			SerializeDataObject(result, dataObject, settings);
			result.Seek(0, SeekOrigin.Begin);

			return result;
		}

		internal static Type ResolveType(string typeName, ITypeResolutionService typeResolutionService)
		{
			typeName = RestoreEscapedTypeName(typeName);

			var type = ResolveTypeAlias?.Invoke(typeName, typeResolutionService);
			if (type != null)
				return type;

			type = typeResolutionService?.GetType(typeName, false);

			if (type == null)
				ResolverAliases.TryGetValue(typeName, out type);

			return type;
		}

		internal static object InternalDeserializeDataObject(
			ITypeResolutionService typeResolutionService,
			Stream stream)
		{
			if (stream == null || stream.Length == 0)
				return null;

			Type serializedType = null;

			var ms = CreateMemoryStream(stream);

			// 从XML中获取要序列化的类型
			XmlReader tmpReader = XmlReader.Create(new StreamReader(ms, Encoding.UTF8));
			tmpReader.MoveToContent();
			while (!tmpReader.EOF && tmpReader.ReadState == ReadState.Interactive)
			{
				if (tmpReader.NodeType == XmlNodeType.Element
					&& tmpReader.NamespaceURI == FormsDesignerNamespace)
				{

					serializedType = ResolveType(tmpReader.Name, typeResolutionService);
					break;
				}
				tmpReader.Read();
			}
			if (serializedType == null)
				return null;

			XmlRootAttribute xmlRootAttribute = new XmlRootAttribute();
			xmlRootAttribute.ElementName = serializedType.FullName;
			xmlRootAttribute.Namespace = UIXmlNamespace;
			xmlRootAttribute.IsNullable = false;

			ms.Seek(0, SeekOrigin.Begin);

			XmlReader xmlReader = XmlReader.Create(new StreamReader(ms, Encoding.UTF8));

			DataContractSerializer serializer = new DataContractSerializer(
				serializedType,
				SerializerSettings);

			object data = serializer.ReadObject(xmlReader, false);
			data = DataObjectFromXmlExtender(data, typeResolutionService);

			if (data is string s && s == NullableKey)
				return null;

			return data;
		}

		internal static string WithCDATA(string s)
		{
			if (string.IsNullOrEmpty(s))
				return string.Empty;
			return PrefixCDATA + s + SuffixCDATA;
		}

		internal static string DataObjectToCDataXmlString(
			object dataObject,
			XmlWriterSettings settings = null)
		{
			return WithCDATA(DataObjectToXmlString(dataObject, settings));
		}

		internal static string DataObjectToXmlString(
			object dataObject,
			XmlWriterSettings settings = null)
		{
			return StringFromStreamOrNull(DataObjectToXmlMemoryStream(dataObject, settings));
		}

		private static void LogError(Exception e, string additionalInfo = null)
		{
			LogSerializationError?.Invoke(e);
			if (DebugWriteLineInLogError)
			{
			}
		}

		/// <summary>
		/// Converts data from xml extender object to a real object.
		/// </summary>
		/// <param name="data">
		/// Should be <see cref="BaseXmlExtender"/>; If not, data will not be converted and
		/// return as is.
		/// </param>
		/// <param name="typeResolutionService">The type resolution service.</param>
		/// <returns>Converted input object data.</returns>
		public static object DataObjectFromXmlExtender(
			object data,
			ITypeResolutionService typeResolutionService)
		{
			if (data is BaseXmlExtender extender)
				data = extender.AsDataObject(typeResolutionService);
			return data;
		}

		/// <summary>
		/// Wraps <paramref name="dataObject"/> in <see cref="BaseXmlExtender"/> if possible.
		/// Not wrapped if wrapper is not possible.
		/// </summary>
		/// <param name="dataObject">Object to be wrapped.</param>
		/// <param name="settings">My (tm) xml settings.</param>
		/// <returns>Wrapped object/<c>null</c> (from <c>null</c>)/<paramref name="dataObject"/>
		/// as is.</returns>
		public static object DataObjectToXmlExtender(
			object dataObject,
			XmlWriterSettings settings = null)
		{
			if (dataObject is null)
				return null;

			if (dataObject is Hashtable hashtable)
				return new HashTableXmlExtender(hashtable, settings);

			if (dataObject is Array array)
				return new ArrayXmlExtender(array, settings);

			if (dataObject is Image image)
				return new ImageXmlExtender(image, settings);

			if (dataObject is AssemblyName assemblyName)
				return new AssemblyNameXmlExtender(assemblyName, settings);

			if (dataObject is CodeStatementCollection codeStatementCollection)
				return new CollectionBaseXmlExtender(codeStatementCollection, settings);

			if (dataObject is ArrayList arrayList)
				return new ArrayListXmlExtender(arrayList, settings);

			if (dataObject is CodeAttachEventStatement codeAttachEventStatement)
				return new CodeAttachEventStatementXmlExtender(
					codeAttachEventStatement,
					settings);

			return dataObject;
		}

		/// <summary>
		/// Serialization wrapper around <see cref="CodeAttachEventStatement"/>. Due to
		/// internal memberly-hidden functionalities in the base type, the default
		/// serialization is incapable of yielding valid <see
		/// cref="CodeAttachEventStatement"/> when deserialized. This class fixes the problem
		/// by casting all inner members into its own known casting.
		/// </summary>
		public class CodeAttachEventStatementXmlExtender : BaseXmlExtender
		{
			/// <summary>
			/// Deserialization constructor.
			/// </summary>
			public CodeAttachEventStatementXmlExtender()
			{
			}

			/// <summary>
			/// Initializes a new instance of the <see
			/// cref="CodeAttachEventStatementXmlExtender" /> class.
			/// </summary>
			/// <param name="statement">
			/// The statement to use to initialize this serialization wrapper.
			/// </param>
			/// <param name="settings">My (tm) xml settings.</param>
			public CodeAttachEventStatementXmlExtender(
				CodeAttachEventStatement statement,
				XmlWriterSettings settings = null)
			{
				// 获取原始语句的各个属性
				CodeEventReferenceExpression @event = statement.Event;
				CodeDelegateCreateExpression delegateCreation = statement.Listener as CodeDelegateCreateExpression;

				// 设置本对象的属性

				Event = @event;

				string delegateType = delegateCreation?.DelegateType.BaseType;

				MethodName = delegateCreation?.MethodName;

				TargetObject = delegateCreation?.TargetObject;

				if (delegateType != null)
					DelegateTypeName = EscapeTypeName(delegateType);
			}

			/// <summary>
			/// Gets or sets the event referce expression for this statement.
			/// </summary>
			/// <value>The event referece expression for this statement.</value>
			public CodeEventReferenceExpression Event
			{
				get; set;
			}

			/// <summary>
			/// Gets or sets the target method name.
			/// </summary>
			/// <value>The target method name.</value>
			public string MethodName
			{
				get; set;
			}

			/// <summary>
			/// Gets or sets the casted delegate type name.
			/// </summary>
			/// <value>The casted delegate type name.</value>
			public string DelegateTypeName
			{
				get; set;
			}

			/// <summary>
			/// Gets or sets the delegate implementation object. This should mirror the event
			/// signature.
			/// </summary>
			/// <value>The target object.</value>
			public CodeExpression TargetObject
			{
				get; set;
			}

			/// <summary>
			/// Converts this serializatino wrapper object back into its correct form.
			/// </summary>
			/// <param name="typeResolutionService">
			/// Used to resolve in-built types during serialization.
			/// </param>
			/// <returns>
			/// The object with all properties filled with the appropriate values. If the
			/// type failed to resolve by the passed type resolution service, a null statement
			/// will be returned.
			/// </returns>
			public override object AsDataObject(ITypeResolutionService typeResolutionService)
			{
				if (DelegateTypeName == null)
					return new CodeAttachEventStatement();

				// 获取被删除的_符号标志
				var typeName = RestoreEscapedTypeName(DelegateTypeName);

				var type = ResolveType(DelegateTypeName, typeResolutionService);
				if (type == null)
					return new CodeAttachEventStatement();
				var delegateCreation = new CodeDelegateCreateExpression(
					new CodeTypeReference(typeName),
					TargetObject,
					MethodName);

				return new CodeAttachEventStatement(Event, delegateCreation);
			}
		}

		/// <summary>
		/// These classes illustrate some ways to serialize and deserialize collections and
		/// generycs that are not serializable straight out of the box.
		/// </summary>
		[Serializable]
		public abstract class BaseXmlExtender
		{
			/// <summary>
			/// Converts the instance to the proper type.
			/// </summary>
			/// <param name="typeResolutionService">
			/// Instance representing the resolved type.
			/// </param>
			/// <returns>The object back if required.</returns>
			public abstract object AsDataObject(ITypeResolutionService typeResolutionService);
		}

		/// <summary>
		/// The base serialization extender that all the other collection-type extenders
		/// extend upon.
		/// </summary>
		/// <typeparam name="T">
		/// Any class type that is either a <see cref="ICollection" /> or a <see
		/// cref="IDictionary" />
		/// </typeparam>
		public abstract class CollectionXmlExtender<T> : BaseXmlExtender
		{
			/// <summary>
			/// Initializes a new instance of the <see cref="CollectionXmlExtender{T}" /> class.
			/// </summary>
			public CollectionXmlExtender()
			{
			}

			/// <summary>
			/// Gets or sets the items that must be serialized, serialized as a collection of
			/// items.
			/// </summary>
			/// <value>The items.</value>
			[XmlArray("Items")]
			[XmlArrayItem("Item")]
			public ObservableCollection<XmlDictionaryItem> Items
			{
				get; set;
			} = new ObservableCollection<XmlDictionaryItem>();

			/// <summary>
			/// Gets or sets the name of the serialized target type name.
			/// </summary>
			/// <value>The name of the serialized type.</value>
			[XmlElement("SerializedDataType")]
			public string SerializedTypeName
			{
				get; set;
			} = string.Empty;

			/// <summary>
			/// Converts the items into the appropriate <see cref="IDictionary" /> collection
			/// data types.
			/// </summary>
			/// <param name="dictionary">The dictionary to modify.</param>
			/// <param name="typeResolutionService">
			/// Instance representing the resolved type.
			/// </param>
			protected virtual void ItemsToDictionary(
				IDictionary dictionary,
				ITypeResolutionService typeResolutionService)
			{
				dictionary.Clear();

				foreach (XmlDictionaryItem item in Items)
				{
					var key = DataObjectFromXmlExtender(item.Key, typeResolutionService);
					var value = DataObjectFromXmlExtender(item.Value, typeResolutionService);

					if (value?.ToString() == NullableKey)
					{
						value = null;
					}

					dictionary.Add(key, value);
				}
			}

			/// <summary>
			/// Ensures that the XmlWriterSettings are to our satisfaction.
			/// </summary>
			/// <param name="settings">Used to write Xml information.</param>
			/// <returns>The object wuth the settings coerced.</returns>
			protected virtual XmlWriterSettings CoerceSettings(XmlWriterSettings settings)
			{
				if (settings is null)
					settings = new XmlWriterSettings();

				settings.Indent = true;
				settings.OmitXmlDeclaration = true;

				return settings;
			}

			/// <summary>
			/// Creates the instance of the collection type.
			/// </summary>
			/// <param name="typeResolutionService">
			/// Instance representing the resolved type.
			/// </param>
			/// <returns>The instance of the collection type.</returns>
			protected virtual object CreateInstance(ITypeResolutionService typeResolutionService)
			{
				var type = ResolveType(SerializedTypeName, typeResolutionService);
				if (type == null)
					return null;

				return Activator.CreateInstance(type);
			}
		}

		/// <summary>
		/// A simple extender for an <see cref="AssemblyName" />.
		/// </summary>
		[Serializable]
		public class AssemblyNameXmlExtender : BaseXmlExtender
		{
			/// <summary>
			/// Deserialization constructor.
			/// </summary>
			public AssemblyNameXmlExtender()
			{
			}

			/// <summary>
			/// Initializes a new instance of the <see cref="AssemblyNameXmlExtender" /> class.
			/// </summary>
			/// <param name="assemblyName">
			/// The assemblyName this instance will serialize / deserialize.
			/// </param>
			/// <param name="settings">My (tm) xml settings.</param>
			public AssemblyNameXmlExtender(
				AssemblyName assemblyName,
				XmlWriterSettings settings = null)
			{
				Name = assemblyName.Name;

				Version = assemblyName.Version?.ToString();

				Culture = assemblyName.CultureName;

				byte[] publicKeyToken = assemblyName.GetPublicKeyToken();

				PublicKeyToken = BitConverter.ToString(publicKeyToken ?? Array.Empty<byte>()).Replace("-", string.Empty);
			}

			/// <summary>
			/// Gets or sets the name.
			/// </summary>
			/// <value>The name.</value>
			public string Name
			{
				get; set;
			}

			/// <summary>
			/// Gets or sets the version.
			/// </summary>
			/// <value>The version.</value>
			public string Version
			{
				get; set;
			}

			/// <summary>
			/// Gets or sets the culture.
			/// </summary>
			/// <value>The culture.</value>
			public string Culture
			{
				get; set;
			}

			/// <summary>
			/// Gets or sets the public key token.
			/// </summary>
			/// <value>The public key token.</value>
			public string PublicKeyToken
			{
				get; set;
			}

			/// <summary>
			/// Initializes an instance of <see cref="AssemblyName" /> with proper properties.
			/// </summary>
			/// <returns>The converted <see cref="AssemblyName" /> instance.</returns>
			public AssemblyName ToAssemblyName()
			{
				var result = new AssemblyName
				{
					Name = Name,
					CultureName = Culture,
				};

				if (Version != null)
				{
					result.Version = new Version(Version);
				}

				if (!string.IsNullOrEmpty(PublicKeyToken))
				{
					result.SetPublicKeyToken(StringToByteArray(PublicKeyToken));
				}

				return result;
			}

			/// <summary>
			/// Converts the instance to the proper type.
			/// </summary>
			/// <param name="typeResolutionService">
			/// Instance representing the resolved type.
			/// </param>
			/// <returns>The object back if required.</returns>
			public override object AsDataObject(ITypeResolutionService typeResolutionService)
			{
				return ToAssemblyName();
			}

			private static byte[] StringToByteArray(string hex)
			{
				int length = hex.Length / 2;
				byte[] byteArray = new byte[length];

				for (int i = 0; i < length; i++)
				{
					byteArray[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
				}

				return byteArray;
			}
		}

		/// <summary>
		/// A simple extender for an <see cref="Image" />.
		/// </summary>
		public class ImageXmlExtender : BaseXmlExtender
		{
			/// <summary>
			/// Deserialization constructor.
			/// </summary>
			public ImageXmlExtender()
			{
			}

			/// <summary>
			/// Initializes a new instance of the <see cref="ImageXmlExtender" /> class.
			/// </summary>
			/// <param name="image">
			/// The image that this instance will serialize during the serialization process.
			/// </param>
			/// <param name="settings">My (tm) xml settings.</param>
			public ImageXmlExtender(Image image, XmlWriterSettings settings = null)
			{
				try
				{
					ImagePixels = ImageToString(image);
				}
				catch
				{
				}
			}

			/// <summary>
			/// Gets or sets a string image.
			/// </summary>
			/// <value>The image pixels.</value>
			public string ImagePixels
			{
				get; set;
			}

			/// <summary>
			/// Converts the instance to the proper type.
			/// </summary>
			/// <param name="typeResolutionService">
			/// Instance representing the resolved type.
			/// </param>
			/// <returns>The object back if required.</returns>
			public override object AsDataObject(ITypeResolutionService typeResolutionService)
			{
				MemoryStream ConvertBase64ToStream(string base64String)
				{
					byte[] bytes = Convert.FromBase64String(base64String);
					return new MemoryStream(bytes);
				}

				var s = ImagePixels;

				if (s == null || s.Length == 0)
					return null;

				s = Uri.UnescapeDataString(s);

				var ms = ConvertBase64ToStream(s);

				try
				{
					return new Bitmap(ms);
				}
				catch
				{
					return null;
				}
			}

			private static string ImageToString(Image image)
			{
				string ConvertStreamToBase64(MemoryStream stream)
				{
					return Convert.ToBase64String(stream.ToArray());
				}

				if (image is null)
					return null;

				try
				{
					MemoryStream streamResult = new MemoryStream();
					ImageFormat imgFormat = image.RawFormat ?? ImageFormat.Png;

					if (imgFormat == ImageFormat.MemoryBmp)
						imgFormat = ImageFormat.Png;

					try
					{
						image.Save(streamResult, imgFormat);
					}
					catch
					{
						streamResult.Seek(0, SeekOrigin.Begin);
						image.Save(streamResult, ImageFormat.Png);
					}

					streamResult.Seek(0, SeekOrigin.Begin);

					return Uri.EscapeDataString(ConvertStreamToBase64(streamResult));
				}
				catch (Exception e)
				{
					Utilities.Nop(e);
					throw;
				}
			}
		}

		/// <summary>
		/// The extender for collection bases.
		/// </summary>
		public class CollectionBaseXmlExtender : ArrayXmlExtender
		{
			/// <summary>
			/// Deserialization constructor.
			/// </summary>
			public CollectionBaseXmlExtender()
			{
			}

			/// <summary>
			/// Initializes a new instance of the <see cref="CollectionBaseXmlExtender" /> class.
			/// </summary>
			/// <param name="collection">
			/// The collection base that will be serialized and deserialized with this
			/// instance.
			/// </param>
			/// <param name="settings">My (tm) xml settings.</param>
			public CollectionBaseXmlExtender(CollectionBase collection, XmlWriterSettings settings = null)
				: base(collection, settings)
			{
			}

			/// <summary>
			/// Converts the instance to the proper type.
			/// </summary>
			/// <param name="typeResolutionService">
			/// Instance representing the resolved type.
			/// </param>
			/// <returns>The object back if required.</returns>
			public override object AsDataObject(ITypeResolutionService typeResolutionService)
			{
				var data = base.AsDataObject(typeResolutionService) as IEnumerable;

				if (data is null)
					return null;

				var collection = CreateInstance(typeResolutionService) as IList;

				foreach (object o in data)
					collection.Add(o);

				return collection;
			}
		}

		/// <summary>
		/// The extender for array lists.
		/// </summary>
		public class ArrayListXmlExtender : ArrayXmlExtender
		{
			/// <summary>
			/// Deserialization constructor.
			/// </summary>
			public ArrayListXmlExtender()
			{
			}

			/// <summary>
			/// Initializes a new instance of the <see cref="ArrayListXmlExtender" /> class.
			/// </summary>
			/// <param name="collection">
			/// The collection base that will be serialized and deserialized with this
			/// instance.
			/// </param>
			/// <param name="settings">My (tm) xml settings.</param>
			public ArrayListXmlExtender(ArrayList collection, XmlWriterSettings settings = null)
				: base(collection, settings)
			{
			}

			/// <summary>
			/// Converts the instance to the proper type.
			/// </summary>
			/// <param name="typeResolutionService">
			/// Instance representing the resolved type.
			/// </param>
			/// <returns>The object back if required.</returns>
			public override object AsDataObject(ITypeResolutionService typeResolutionService)
			{
				var data = base.AsDataObject(typeResolutionService) as IEnumerable;

				if (data is null)
					return null;

				var collection = CreateInstance(typeResolutionService) as IList;

				foreach (object o in data)
					collection.Add(o);

				return collection;
			}
		}

		/// <summary>
		/// The extender for arrays.
		/// </summary>
		public class ArrayXmlExtender : CollectionXmlExtender<Array>
		{
			/// <summary>
			/// Gets or sets the array interior element type.
			/// </summary>
			/// <value>The array item type.</value>
			public string ArrayItemType
			{
				get; set;
			} = string.Empty;

			/// <summary>
			/// Deserialization construtor.
			/// </summary>
			public ArrayXmlExtender()
			{
			}

			/// <summary>
			/// Initializes a new instance of the <see cref="ArrayXmlExtender" /> class.
			/// </summary>
			/// <param name="array">The array that will be serialized.</param>
			/// <param name="settings">My (tm) xml settings.</param>
			public ArrayXmlExtender(IEnumerable array, XmlWriterSettings settings = null)
			{
				// 设置提取器对象表示Type
				SerializedTypeName = EscapeTypeName(array.GetType());

				settings = CoerceSettings(settings);
				int index = 0;

				// 设置内部元素的Type
				Type itemType;
				if (array is Array)
				{
					itemType = array.GetType().GetElementType();
				}
				else
				{
					itemType = typeof(object);
				}

				ArrayItemType = EscapeTypeName(itemType);

				// 设置内部元素的(key,value)
				foreach (object element in array)
				{
					object key = DataObjectToXmlExtender(index, null);
					object value = DataObjectToXmlExtender(element);

					Items.Add(new XmlDictionaryItem(key, value));

					++index;
				}
			}

			/// <summary>
			/// Converts the instance to the proper type.
			/// </summary>
			/// <param name="typeResolutionService">
			/// Instance representing the resolved type.
			/// </param>
			/// <returns>The object back if required.</returns>
			public override object AsDataObject(ITypeResolutionService typeResolutionService)
			{
				var t = ResolveType(ArrayItemType, typeResolutionService);

				if (t == null)
					return null;

				List<(object Key, object Value)> tempItems = new List<(object, object)>();

				// Prepare items list
				foreach (XmlDictionaryItem item in Items)
				{
					var key = DataObjectFromXmlExtender(item.Key, typeResolutionService);
					var value = DataObjectFromXmlExtender(item.Value, typeResolutionService);

					string s = value?.ToString();
					if (s == NullableKey)
					{
						value = null;
					}

					tempItems.Add((key, value));
				}

				var array = Array.CreateInstance(t, tempItems.Count);

				// Resolve items
				foreach (var tuple in tempItems)
				{
					if (tuple.Key is int i)
					{
						if (i < array.Length)
						{
							if (tuple.Value is null ||
								(tuple.Value != null &&
									t.IsAssignableFrom(tuple.Value.GetType())))
							{
								array.SetValue(tuple.Value, i);
							}
						}
					}
				}

				return array;
			}
		}

		/// <summary>
		/// The extender for the hashtable.
		/// </summary>
		public class HashTableXmlExtender : CollectionXmlExtender<Hashtable>
		{
			/// <summary>
			/// Initializes a new instance of the <see cref="HashTableXmlExtender" /> class.
			/// Deserialization constructor.
			/// </summary>
			public HashTableXmlExtender()
			{
			}

			/// <summary>
			/// Initializes a new instance of the <see cref="HashTableXmlExtender" /> class.
			/// </summary>
			/// <param name="dictionary">
			/// The dictionary that will be serialized and deserialized using this instance.
			/// </param>
			/// <param name="settings">My (tm) xml settings.</param>
			public HashTableXmlExtender(
				IDictionary dictionary,
				XmlWriterSettings settings = null)
			{

				SerializedTypeName = EscapeTypeName(dictionary.GetType());

				settings = CoerceSettings(settings);

				foreach (var k in dictionary.Keys)
				{
					var key = DataObjectToXmlExtender(k);
					var value = DataObjectToXmlExtender(dictionary[k]);

					if (key != null)
						Items.Add(new XmlDictionaryItem(key, value));
				}
			}

			/// <summary>
			/// Converts the instance to the proper type.
			/// </summary>
			/// <param name="typeResolutionService">
			/// Instance representing the resolved type.
			/// </param>
			/// <returns>The object back if required.</returns>
			public override object AsDataObject(ITypeResolutionService typeResolutionService)
			{
				var dictionary = CreateInstance(typeResolutionService) as Hashtable;

				if (dictionary is null)
					return null;

				ItemsToDictionary(dictionary, typeResolutionService);

				return dictionary;
			}
		}

		/// <summary>
		/// A wrapper object that loosely mimics <see cref="DictionaryEntry" />, except it is
		/// marked serializable.
		/// </summary>
		public class XmlDictionaryItem
		{
			/// <summary>
			/// Gets or sets the key.
			/// </summary>
			/// <value>The key.</value>
			public object Key { get; set; } = string.Empty;

			/// <summary>
			/// Gets or sets the value.
			/// </summary>
			/// <value>The value.</value>
			public object Value { get; set; } = string.Empty;

			/// <summary>
			/// Initializes a new instance of the <see cref="XmlDictionaryItem" /> class.
			/// </summary>
			/// <remarks>Deserialization constructor.</remarks>
			public XmlDictionaryItem()
			{
			}

			/// <summary>
			/// Initializes a new instance of the <see cref="XmlDictionaryItem" /> class.
			/// </summary>
			/// <param name="key">The key.</param>
			/// <param name="value">The value.</param>
			public XmlDictionaryItem(object key, object value)
			{
				Key = key;
				Value = value;
			}
		}

		internal class DefaultDataContractResolver : DataContractResolver
		{
			public DefaultDataContractResolver() { }

			public override Type ResolveName(
				string typeName,
				string typeNamespace,
				Type declaredType,
				DataContractResolver knownTypeResolver)
			{
				// 获取被删除的_符号标志
				typeName = RestoreEscapedTypeName(typeName);
				typeNamespace = RestoreEscapedTypeName(typeNamespace);

				Type result = null;

				// 尝试通过程序集名称解析类型
				Assembly remoteAssembly = AssemblyUtilities.GetAssemblyByName(typeNamespace);
				if (remoteAssembly != null)
				{
					result = remoteAssembly.GetType(typeName);
					if (IsSerializedType(result))
					{
						return result;
					}
				}

				result = ResolveType(typeName, null);

				return result;
			}

			/// <summary>
			/// The types this serializer writes: its known types and extenders, the CodeDom graph they
			/// hold, and primitive, string and enum values. Data naming any other type is not read.
			/// </summary>
			private static bool IsSerializedType(Type type)
			{
				return type != null
					&& (SerializerKnownTypes.Contains(type)
						|| type.DeclaringType == typeof(XmlSerialization)
						|| (type.Namespace == typeof(CodeObject).Namespace && type.Assembly == typeof(CodeObject).Assembly)
						|| Type.GetTypeCode(type) != TypeCode.Object);
			}

			public override bool TryResolveType(
				Type type,
				Type declaredType,
				DataContractResolver knownTypeResolver,
				out XmlDictionaryString typeName,
				out XmlDictionaryString typeNamespace)
			{
				typeNamespace = RootNamespaceItem;

				var fullName = type.FullName;
				var assemblyname = type.Assembly.GetName().Name;

				fullName = EscapeTypeName(fullName);
				assemblyname = EscapeTypeName(assemblyname);

				if (!Dictionary.TryLookup(assemblyname, out typeNamespace))
					typeNamespace = Dictionary.Add(assemblyname);

				if (!Dictionary.TryLookup(fullName, out typeName))
					typeName = Dictionary.Add(fullName);

				return true;
			}
		}
	}
}
