namespace Ixviro.Cooltweak.Configuration
{
	#region Usings

	using System;
	using System.Xml.Linq;
	using System.Linq;
	using System.Web;
	using System.Collections.Generic;
	using Ixviro.Core;
	using Ixviro.Core.Exceptions;

	#endregion

	/// <summary>
	/// Provides the path and arguments for the engine used by the application.
	/// </summary>
	[Serializable]
	public class AppEngineInfo : SettingsInfo
	{
		#region Types

		/// <summary>
		/// Defines arguments that can be passed to the cmd engine.
		/// </summary>
		public enum EngineArguments
		{
			/// <summary>
			/// The menu id that gets executed.
			/// </summary>
			CommandId,

			/// <summary>
			/// The stand alone action file that gets executes by user.
			/// </summary>
			ActionFile
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets the full valid path of the engine used by the application.
		/// </summary>
		public string EnginePath { get; set; }

		#endregion

		#region Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="AppEngineInfo"/> class.
		/// </summary>
		public AppEngineInfo()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="AppEngineInfo"/> class.
		/// </summary>
		/// <param name="node">Element value of the xml serialization this instance.</param>
		/// <param name="version">Version of xml serialization of this instance.</param>
		public AppEngineInfo(XElement node, int version)
			: base(node, version)
		{
		}

		#endregion

		#region Methods

		/// <summary>
		/// Loads this instance from a XML node.
		/// </summary>
		/// <param name="node">The node that contains the information to load.</param>
		/// <param name="version">The version of the serialized data.</param>
		protected override void LoadFromXmlNodeInternal(XElement node, int version)
		{
			XElement xchildNode = null;

			// Reset first so a missing or empty element leaves an empty path rather than the
			// previous value.
			this.EnginePath = string.Empty;

			switch (version)
			{
				case 1:
					xchildNode = node.Element(XName.Get("enginePath"));

					if (xchildNode != null && !string.IsNullOrEmpty(xchildNode.Value))
					{
						this.EnginePath = xchildNode.Value;
					}
					break;

				default:
					// Only version 1 is readable; any other version must get its own case here and
					// in SaveToXmlNodeInternal.
					throw new InvalidArgumentException("version", string.Format(Resources.Internal.Invariant.InvalidSerializationVersion, version));
			}
		}

		/// <summary>
		/// Create a xml node representing the data state of this instance.
		/// </summary>
		/// <param name="version">The version of the serialized data.</param>
		/// <returns>The serialized data.</returns>
		protected override XElement SaveToXmlNodeInternal(int version)
		{
			if (version == 1)
			{
				// A null path is saved as an empty CDATA section, which loading turns back into an
				// empty string.
				return new XElement(XName.Get("settingAppEngine"), new XElement(XName.Get("enginePath"), new XCData(this.EnginePath ?? "")));
			}

			throw new InvalidArgumentException("version", string.Format(Resources.Internal.Invariant.InvalidSerializationVersion, version));
		}

		/// <summary>
		/// Serializes the specified arguments.
		/// </summary>
		/// <param name="arguments">The arguments to serialize.</param>
		/// <returns>
		/// Serialized string of <paramref name="arguments"/>.
		/// </returns>
		public static string SerializeArguments(IDictionary<EngineArguments, string> arguments)
		{
			if (arguments == null || arguments.Count == 0)
			{
				// Returns null, not an empty string, for an empty or null dictionary;
				// DeserializeArguments maps both back to an empty dictionary.
				return null;
			}

			IList<string> listArguments = new List<string>();
			foreach(KeyValuePair<EngineArguments, string> item in arguments)
			{
				// Keys are written by enum name, e.g. "CommandId=12&ActionFile=a%5cb.xml", so
				// renaming an enum member breaks reading strings saved before the rename.
				listArguments.Add(string.Format("{0}={1}", item.Key, HttpUtility.UrlEncode(item.Value)));
			}

			return string.Join("&", listArguments.ToArray());
		}

		/// <summary>
		/// Unserializes the specified arguments to an instance of <see cref="IDictionary{Key,Value}"/> using K=EngineArguments and V=string.
		/// </summary>
		/// <param name="arguments">The arguments to unserialize.</param>
		/// <returns>
		/// An instance of <see cref="IDictionary{Key,Value}"/> using K=<see cref="EngineArguments"/> and V=<see cref="string"/>.
		/// </returns>
		public static IDictionary<EngineArguments, string> DeserializeArguments(string arguments)
		{
			if (string.IsNullOrEmpty(arguments))
			{
				return new Dictionary<EngineArguments, string>();
			}

			// Empty segments from "&&" or a trailing "&" are dropped rather than treated as
			// malformed.
			string[] allArgumentsStr = arguments.Split(new string[] { "&" }, StringSplitOptions.RemoveEmptyEntries);
			IDictionary<EngineArguments, string> allArguments = new Dictionary<EngineArguments, string>();
			for (int i = 0; i < allArgumentsStr.Length; i++)
			{
				string currentArgument = allArgumentsStr[i];
				try
				{
					// Split on "=" drops empty parts, so "CommandId=" gives one part and is
					// skipped, and a value holding a raw "=" gives three and is skipped; values
					// must arrive URL-encoded, as SerializeArguments writes them.
					string[] currentArgumentArray = currentArgument.Split(new string[] { "=" }, StringSplitOptions.RemoveEmptyEntries);

					if (currentArgumentArray.Length != 2)
					{
						continue;
					}

					if (string.IsNullOrEmpty(currentArgumentArray[0]))
					{
						continue;
					}

					// Add throws on a repeated key; the catch below drops that item, so the first
					// occurrence wins. An unknown key name that fails conversion is dropped the
					// same way.
					allArguments.Add(currentArgumentArray[0].ConvertTo<EngineArguments>(), HttpUtility.UrlDecode(currentArgumentArray[1]));
				}
				catch
				{
					// Ignore failing item.
				}
			}

			return allArguments;
		}

		#endregion
	}
}
