/*
 * Represents one file or folder as a node in a selectable, expandable tree for a WPF view.
 * Children live in Items, and adding one through that collection sets its Parent, gives it a Depth
 * one more than this node and subscribes this node to its selection event. Setting IsSelected
 * cascades down to every child, while a single child's change travels upward through
 * IsSelectedChanged and clears each ancestor's cached SelectedItemCount. Assigning MetaInfo
 * derives the format fields, and ErrorMessage or the depth-limit flag feed the combined Message.
 */
using Ixviro.Wpf.ViewModels;

namespace Ixviro.Cooltweak.UI.Windows;

using System;
using System.Diagnostics.CodeAnalysis;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.IO;
using Core.Enums;
using Core.Utils;
using Common;
using Configuration;


public class FileSystemEntryVM : BaseVM, INotifyPropertyChanged
{
 private EventHandler<EventArgs<bool>>? isSelectedChanged;

 public event EventHandler<EventArgs<bool>>? IsSelectedChanged
 {
		// Lock-free subscription: the combined delegate is stored only if the field still holds
		// the value just read; otherwise another thread changed it, and the loop rereads and
		// retries so no handler is lost.
		add
		{
			EventHandler<EventArgs<bool>>? initial, nue;

			do
			{
				initial = isSelectedChanged;

				nue = (EventHandler<EventArgs<bool>>?)Delegate.Combine(initial, value);
			}
			while (Interlocked.CompareExchange(ref isSelectedChanged, nue, initial) != initial);
		}
		// Same compare-and-retry loop as add, removing the handler instead of combining it.
		remove
		{
			EventHandler<EventArgs<bool>>? initial, nue;

			do
			{
				initial = isSelectedChanged;

				nue = (EventHandler<EventArgs<bool>>?)Delegate.Remove(initial, value);
			}
			while (Interlocked.CompareExchange(ref isSelectedChanged, nue, initial) != initial);
		}
}
/// <summary>
/// A parent listening to this event clears its own count and re-raises it, so the notification
/// climbs to the root.
/// </summary>
protected void OnIsSelectedChanged()
{
	OnPropertyChanged(nameof(IsSelected));
	
	isSelectedChanged?.Invoke(this, new(IsSelected));
}

 /// <summary>
 /// True only while this node pushes a new IsSelected value down to its children, so their echoed
 /// events are not re-raised individually.
 /// </summary>
 private bool isMultipleSelection;
private FileSystemEntryVM? parent;
public FileSystemEntryVM? Parent
{
	get { return parent; }
	protected set { parent = value; OnPropertyChanged(nameof(Parent));}
}

private readonly object itemsLock = new();
private readonly ObservableCollection<FileSystemEntryVM> items = new();
public ObservableCollection<FileSystemEntryVM> Items
{
	get { return items; }
	// Copies into the existing collection instead of replacing it, so the constructor's
	// CollectionChanged subscription stays attached; null just leaves the collection empty.
	set
	{
		items.Clear();

		if (value != null) foreach (FileSystemEntryVM item in value) items.Add(item);
			

		OnPropertyChanged(nameof(Items));
	}
}

private string? path;
public string? Path
{
	get { return path; }
	 private set
	{
		path = value;
		
		// Name is computed from Path, so both are announced.
		OnPropertyChanged(nameof(Name));
		OnPropertyChanged(nameof(Path));
	}
}

public int Depth { get; protected set; }

public string? Name
{
	// For a path like C:\a\b.txt this yields b.txt; a null path yields null.
	get	{	return System.IO.Path.GetFileName(Path);	}
}

 private bool isVisible;

public bool IsVisible
{
	get { return isVisible; }
	set
	{
		isVisible = value;

	OnPropertyChanged(nameof(IsVisible));
	}
}

private bool isSelected = true;

public bool IsSelected
{
	get { return isSelected; }
	set
	{
			// Selecting an unselectable node is silently ignored, but deselecting is always
			// allowed.
			if (value == true && IsSelectable==false) return;

			bool changed = false;

			if (IsSelected != value)
			{
				isSelected = value;
				selectedItemCount = null;

				changed = true;
			}

			// The flag is raised only when this node actually changed; if it did not, children
			// that still differ report through Item_IsSelectedChanged, which then raises this
			// node's event.
			isMultipleSelection = changed;

			foreach (var item in items)	item.IsSelected = IsSelected;

			isMultipleSelection = false;

			// Raised after the cascade, so listeners see the children already updated.
			if (changed)
			{
				OnPropertyChanged(nameof(SelectedItemCount));
		
				OnIsSelectedChanged();
			}
	}
}

private bool isSelectable = true;

public bool IsSelectable
{
	get { return isSelectable; }
	set
	{
		isSelectable = value;

		OnPropertyChanged(nameof(IsSelectable));

		// Deselection goes through the IsSelected setter, so the cached counts are reset and the
		// selection event is raised.
		if (!isSelectable) IsSelected = false;
		
	}
}

private bool isExpanded = true;

public bool IsExpanded
{
	get { return isExpanded; }
	set { isExpanded = value; OnPropertyChanged(nameof(IsExpanded));}
}

 private FileMetaInfo? metaInfo;
public FileMetaInfo? MetaInfo
{
	get { return metaInfo; }
		set
	{
		metaInfo = value;
		
		OnPropertyChanged(nameof(MetaInfo));
		OnPropertyChanged(nameof(IsLoaded));

		// For example, a format whose DefaultExtension is jpg gets the label JPG, and it is
		// previewable only when it is an image that WPF supports.
		if (metaInfo?.Format != null)
		{
			Format		= metaInfo.Format.Format;
			FormatLabel	= metaInfo.Format.DefaultExtension?.ToUpperInvariant() ?? "";
			IsFile		= (Format != FileFormats.Folder);
			IsPreviewable = metaInfo.Format.MediaType == MediaTypes.Image && metaInfo.Format.IsWPFSupported;
		}
		else
		{
			// Without format information the entry is treated as a file of undefined format.
			Format		= FileFormats.Undefined;
			FormatLabel	= "";
			IsFile		= true;
		}
	}
}

public bool IsLoaded => MetaInfo != null;

private FileFormats format;
public FileFormats Format
{
	get { return format; }
	protected set
	{
		format = value;
		OnPropertyChanged(nameof(Format));
	}
}

private string? formatLabel;
public string? FormatLabel
{
	get { return formatLabel; }
	protected set
	{
		formatLabel = value;
		OnPropertyChanged(nameof(FormatLabel));
	}
}

private bool isFile;
public bool IsFile
{
	// A node with children never reports itself as a file, whatever the stored flag says.
	get { return isFile == true && items.Count == 0; }
	protected set
	{
		isFile = value; 
		
		OnPropertyChanged(nameof(IsFile));
	}
}

private bool isPreviewable;
public bool IsPreviewable
{
	// A load error hides the preview even if the format supports one.
	get { return isPreviewable == true && !IsLoadingError; }
	protected set 
	{
		isPreviewable = value;
		OnPropertyChanged(nameof(IsPreviewable));
	}
}

private int? selectedItemCount;

public int SelectedItemCount
{
	get
	{
		if (selectedItemCount == null)
		{
			
			// A file counts 1 or 0; a folder sums its children, so a folder holding two selected
			// files and one unselected file yields 1 + 1 + 0 = 2. Computing it recursively fills
			// every descendant's cache.
			selectedItemCount = IsFile ? (IsSelected ? 1 : 0) : items.Sum(i => i.SelectedItemCount);
			
			
			OnPropertyChanged(nameof(SelectedItemCount));
		}

		return selectedItemCount.Value;
	}
}

public bool HasMessage => !string.IsNullOrEmpty(Message);

public string? Message
{
	get
	{
		// An error message takes precedence over the depth-limit notice.
		string? err = ErrorMessage;

		if (!string.IsNullOrEmpty(err)) return err;

		if (IsDepthLimitatedFolder) return Translator.GetString("Depth limit has been exceeded");
		
		return null;
	}
}

public bool IsLoadingError => !string.IsNullOrEmpty(ErrorMessage);

private string? errorMessage;
public string? ErrorMessage
{
	get
	{
		if (string.IsNullOrEmpty(errorMessage)) return errorMessage;

		// The translated Spec_TAULWF text is the format string; the translated kind and the raw
		// message fill its placeholders.
		return string.Format(Translator.GetString("Spec_TAULWF"), 
				Translator.GetString(IsFile ? "Spec_TAULFR" : "Spec_TAULFFL"),
				errorMessage);
	}
	set 
	{ 
		errorMessage = value;
		
		OnPropertyChanged(nameof(ErrorMessage));

		OnPropertyChanged(nameof(Message));
		OnPropertyChanged(nameof(IsLoadingError));
		OnPropertyChanged(nameof(HasMessage));
	}
}

private bool isDepthLimitatedFolder;

public bool IsDepthLimitatedFolder
{
	get { return isDepthLimitatedFolder; }
	set
	{
		isDepthLimitatedFolder = value;
		OnPropertyChanged(nameof(Message));
		OnPropertyChanged(nameof(HasMessage));
		OnPropertyChanged(nameof(IsLoadingError));
		OnPropertyChanged(nameof(IsDepthLimitatedFolder));
	}
}


/// <summary>
/// A Depth of -1 makes the direct children of this node depth 0.
/// </summary>
internal FileSystemEntryVM() : this("Fake") => Depth = -1;

public FileSystemEntryVM(string path)
{
	Path = path;

	// Subscribed in the constructor so every child added later is wired to this node.
	Items.CollectionChanged += Items_CollectionChanged;
}

public void AddItem(FileSystemEntryVM item)
{
	if (item == null) return;

	lock (itemsLock)
	{
		Items.Add(item);
	}
}

public void Clear()
{
	lock (itemsLock)
	{
		// Descendants are cleared first, so the whole subtree is emptied depth first.
		foreach (var item in Items)	item.Clear();

		Items.Clear();
	}

	// Resetting MetaInfo also resets Format, FormatLabel and IsFile through its setter.
	MetaInfo = null;
}

public bool RemoveByPath(string path)
{
	// The path comparison is exact and case-sensitive; only the first match is removed.
	FileSystemEntryVM? item = Items.Where(i => i.Path == path).FirstOrDefault();

	if (item == null) return false;

	item.Clear();

	// Removal raises CollectionChanged with OldItems, which unsubscribes the child and clears its
	// Parent.
	Items.Remove(item);

	return true;
}

public void ExpandAll() => BrowseRecursive(i => i.IsExpanded = true);

public void CollapseAll() => BrowseRecursive(i => i.IsExpanded = false);

public void ResetSelectedItemCount()
{
	BrowseRecursive(i => i.selectedItemCount = null);

	// Reading the property recomputes the counts for the whole subtree and raises change
	// notifications along the way.
	_ = SelectedItemCount;
}

/// <summary>
/// Visits this node before its children, depth first; a null action does nothing.
/// </summary>
public void BrowseRecursive(Action<FileSystemEntryVM> action)
{
	if (action == null)	return;

	action(this);

	foreach (FileSystemEntryVM item in Items) item.BrowseRecursive(action);
}

/// <summary>
/// Checks only this node and its direct children; deeper descendants are not inspected.
/// </summary>
public bool HasErrors()
{
	if (HasMessage) return true;

	foreach (var item in Items)
	{
		if (item.HasMessage) return true;
	}
	return false;
}

public void FlagAsError(string message)
{
    ErrorMessage = message;
	
    // Made visible so the error is shown even if the entry was hidden.
    IsVisible = true;
}

void Items_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
{
	if (e.NewItems != null)
	{
		foreach (FileSystemEntryVM item in e.NewItems)
		{
			item.Parent = this;

			// For a root at depth 0, children become depth 1 and grandchildren depth 2 as they are
			// added.
			item.Depth = Depth + 1;

			item.IsSelectedChanged += Item_IsSelectedChanged;
		}

	}

	if (e.OldItems != null)
	{
		foreach (FileSystemEntryVM item in e.OldItems)
		{
			item.IsSelectedChanged -= Item_IsSelectedChanged;

			item.Parent = null;
		}
	}
}
void Item_IsSelectedChanged(object? sender, EventArgs<bool> args)
{
	// Any change below invalidates this node's cached count; the next read recomputes it.
	selectedItemCount = null;

	if (isMultipleSelection == false)
	{
		OnIsSelectedChanged();
	}
}

/// <summary>
/// Routes the interface's subscriptions to the PropertyChanged event this class uses for all of its
/// notifications.
/// </summary>
event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
{
	add { PropertyChanged += value; }
	remove { PropertyChanged -= value; }
}
}
