/*
 * Declares contracts for objects that hold editable metadata keyed by CommonMetaFields with string
 * values, keep each field's initial value apart from its current one, and raise an event carrying
 * the changed field and value. File and image variants add creation and modification dates, a
 * rotation angle and an observable color palette.
 */
using System;
using System.Collections.Generic;
using Ixviro.Cooltweak.Common;
using Ixviro.Core.Utils;

namespace Ixviro.Cooltweak.UI.Controls.LiveEditor
{
	public interface IMetaContainer
	{
		event EventHandler<EventArgs<KeyValuePair<CommonMetaFields, string>>> MetaValueChanged;

		string Id { get; }
		string FilePath { get; }

		bool HasEditableMeta { get; }
		bool HasModifiedMeta();
		bool IsModifiedMeta(CommonMetaFields meta);

		string GetInitialValue(CommonMetaFields meta);
		string Get(CommonMetaFields meta);
		void Set(CommonMetaFields meta, string value);
		void Set(IDictionary<CommonMetaFields, string> values);
		void Clear();
	}

	public interface IFileMetaContainer : IMetaContainer
	{
		DateTime CreationDate { get; }
		DateTime ModificationDate { get; }
	}

	public interface IImageMetaContainer : IMetaContainer, IFileMetaContainer
	{
		double RotationAngle { get; }
		System.Collections.ObjectModel.ObservableCollection<System.Windows.Media.Color> ImagePalette { get; }
	}
}
