/*
 * Turns string keys and enum values into localized text from the current WPF application's
 * resources. Each key is first passed through _KeyMappings, and enum values become
 * "TypeName_Value" strings before that lookup. The TryGetString overloads fall back quietly to the
 * resolved key. The GetString overloads use FindResource, log a failure through ErrorManager, and
 * then return the original key or the enum value's name.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Core.Enums;
using Ixviro.Media.Metadata;
using System.Threading;

namespace Ixviro.Cooltweak.Common
{
	public static class Translator
	{
		/// <summary>
		/// Keys are either "EnumTypeName_Value" strings from GetEnumKey or bare property names;
		/// several properties share one resource key, for example Subject and Title both resolve to
		/// "MetaData.Title".
		/// </summary>
		private static readonly IDictionary<string, string> _KeyMappings = new Dictionary<string, string>
		{
			{ GetEnumKey(CommonMetaFields.Authors), "FileMetaProperties_Authors" },
			{ GetEnumKey(CommonMetaFields.Copyright), "FileMetaProperties_Copyright" },
			{ GetEnumKey(CommonMetaFields.DateTaken), "FileMetaProperties_DateTaken" },
			{ GetEnumKey(CommonMetaFields.Description),  "FileMetaProperties_Description" },
			{ GetEnumKey(CommonMetaFields.GpsLocation), "FileMetaProperties_GpsLocation" },
			{ GetEnumKey(CommonMetaFields.Keywords), "FileMetaProperties_Keywords" },
			{ GetEnumKey(CommonMetaFields.Rating), "FileMetaProperties_Rating" },
			{ GetEnumKey(CommonMetaFields.Subject), "FileMetaProperties_Subject"},
			{ GetEnumKey((CommonMetaFields.Title)), "FileMetaProperties_Title" },

			{ MetaCommonProperties.Title.ToString(), "MetaData.Title" },
			{ MetaCommonProperties.Subject.ToString(), "MetaData.Title" },
			{ MetaCommonProperties.Author.ToString(), "MetaData.Authors" },
			{ MetaCommonProperties.Authors.ToString(), "MetaData.Authors" },
			{ MetaCommonProperties.Keywords.ToString(), "MetaData.Keywords" },
			{ MetaCommonProperties.Rating.ToString(), "MetaData.Rating" },
			{ MetaCommonProperties.RatingPercent.ToString(), "MetaData.RatingPercent" },
			{ MetaCommonProperties.Comment.ToString(), "MetaData.Comment" },
			{ MetaCommonProperties.Description.ToString(), "MetaData.Comment" },
			{ MetaCommonProperties.Copyright.ToString(), "MetaData.Copyright" },
			{ MetaCommonProperties.DateTaken.ToString(), "Metadata.DateTaken" },
			{ MetaCommonProperties.DateDigitized.ToString(), "MetaData.Digitized" },
			{ MetaCommonProperties.DateCreated.ToString(), "MetaData.DateCreated" },
			{ MetaCommonProperties.DateModified.ToString(), "MetaData.DateModified" },
			{ MetaCommonProperties.Manufacturer.ToString(), "MetaData.Manufacturer" },
			{ MetaCommonProperties.ModelCode.ToString(), "MetaData.ModelCode" },
			{ MetaCommonProperties.ModelDescription.ToString(), "MetaData.Model" },
			{ MetaCommonProperties.ProductName.ToString(), "MetaData.ProductName" },
			{ MetaCommonProperties.ProductVersion.ToString(), "MetaData.ProductVersion" },
            { MetaCommonProperties.Software.ToString(), "MetaData.Software" },
            { MetaCommonProperties.ApplicationName.ToString(), "MetaData.ApplicationName" },
            { MetaCommonProperties.CameraSerialNumber.ToString(), "MetaData.CameraSerialNumber" },
			{ MetaCommonProperties.CameraOwnerName.ToString(), "MetaData.CameraOwnerName" },
			{ MetaCommonProperties.LensMaker.ToString(), "MetaData.Lens" },
			{ MetaCommonProperties.LensMake.ToString(), "MetaData.Lens" },
			{ MetaCommonProperties.LensManufacturer.ToString(), "MetaData.Lens" },
			{ MetaCommonProperties.LensModel.ToString(), "MetaData.LensModel" },
			{ MetaCommonProperties.LensSerialNumber.ToString(), "MetaData.LensSerialNumber" },
			{ MetaCommonProperties.MakerNote.ToString(), "MetaData.MakerNote" },
			{ MetaCommonProperties.Flash.ToString(), "MetaData.Flash" },
			{ MetaCommonProperties.GpsLatitude.ToString(), "MetaData.GpsLatitude" },
			{ MetaCommonProperties.GpsLatitudeRef.ToString(), "MetaData.GpsLatitudeRef" },
			{ MetaCommonProperties.GpsLongitude.ToString(), "MetaData.GpsLongitude" },
			{ MetaCommonProperties.GpsLongitudeRef.ToString(), "MetaData.GpsLongitudeRef" },
		};

			/// <summary>
			/// Builds "TypeName_Value", for example "CommonMetaFields_Title", then passes it
			/// through the key mappings so it becomes "FileMetaProperties_Title".
			/// </summary>
			public static string GetEnumKey(Enum e)
		{
			// An enum value with no entry in the mappings keeps its raw "TypeName_Value" string as
			// the lookup key.
			return GetResolvedKey(e.GetType().Name + "_" + e);
		}

		public static string TryGetString(string key, string fallbackKey = null)
		{
			// A null or empty key is handed back unchanged, without touching Application.Current.
			if (string.IsNullOrEmpty(key))
				return key;
			var translationKey = GetResolvedKey(key);
			try
			{
				// TryFindResource yields null for a missing key and string.Concat turns that into
				// "", so a missing resource and an empty one are treated alike; a resource that is
				// not a string becomes its ToString text.
				var str = string.Concat(Application.Current.TryFindResource(translationKey));
				// The order is the found text, then the fallback key looked up with no further
				// fallback, then the resolved key. For example, "Subject" with no resource and no
				// fallback returns "MetaData.Title".
				return string.IsNullOrEmpty(str) ? (string.IsNullOrEmpty(fallbackKey) ? translationKey : TryGetString(fallbackKey)) : str;
			}
			catch
			{
				// Any failure, such as Application.Current being null outside a WPF application,
				// returns the resolved key instead of throwing.
				return translationKey;
			}
		}

		public static string TryGetString(Enum key)
		{
			string returnValue;
			// Sits outside the try, so a null key throws from GetEnumKey; this overload has no
			// fallback key.
			var translationKey = GetEnumKey(key);
			try
			{
				var str = string.Concat(Application.Current.TryFindResource(translationKey));
				returnValue = (string.IsNullOrEmpty(str) ? translationKey : str);
			}
			catch
			{
				returnValue = translationKey;
			}
			return returnValue;
		}

		public static string GetString(string key)
		{
			if (string.IsNullOrEmpty(key))
				return key;
			var translationKey = GetResolvedKey(key);
			try
			{
				// FindResource throws when the key is missing, which sends control to the logging
				// branch.
				return string.Concat(Application.Current.FindResource(translationKey));
			}
			catch (Exception ex)
			{
				// The message adds the original key, prefixed "MetaField.", only when the mapping
				// changed it.
				ErrorManager.TraceErrorAsync(ex, "Ixviro.Policia.Recovery.Common.Translator.GetString(string key)",
					string.Format("Could not find a string resource for the key '{0}' in the current culture : {1}, for the original key : '{2}'", 
						translationKey, Thread.CurrentThread.CurrentCulture, 
						key !=  translationKey ? "MetaField."+key : null), ErrorGravities.Error);

				// Returns the caller's original key, not the resolved one that TryGetString would
				// return.
				return key;
			}
		}

		public static string GetString(Enum key)
		{
			try
			{
				// The resolved enum key is looked up with FindResource, so a missing entry throws
				// into the logging branch.
				return string.Concat(Application.Current.FindResource(GetEnumKey(key)));
			}
			catch (Exception ex)
			{
				ErrorManager.TraceErrorAsync(ex, "Ixviro.Policia.Recovery.Common.Translator.GetString(Enum key)",
					string.Format("Could not find a string resource for the enum value '{0}' in the current culture : {1}", GetEnumKey(key), 
					Thread.CurrentThread.CurrentCulture, key), ErrorGravities.Error);
			}
			// Reached only after a failure; it yields the bare value name, such as "Title", rather
			// than the "TypeName_Value" key.
			return key.ToString();
		}

		private static string GetResolvedKey(string key)
		{
			string translationKey;

			if (string.IsNullOrEmpty(key))
				return key;

			// _KeyMappings is still null while its own initializer calls GetEnumKey, so this check
			// lets those calls return raw "TypeName_Value" strings as the dictionary keys. An
			// entry mapped to an empty value also falls back to the key.
			return _KeyMappings != null && _KeyMappings.TryGetValue(key, out translationKey) && !string.IsNullOrEmpty(translationKey) ? translationKey : key;
		}
	}
}
