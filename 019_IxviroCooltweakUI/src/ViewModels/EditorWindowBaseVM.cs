/*
 * Provides bindable state for editor windows: an event-args type that pairs a context menu item
 * with the kind of change made to it, and an abstract base view model holding flags for unsaved
 * changes, modal mode and each modal overlay, plus the wait message's text and optional abort
 * action. Each setter stores its value and then raises a change notification under the property's
 * name. Hiding the wait message also clears its abort action. Subclasses supply Clear.
 */
using System;
using Ixviro.Cooltweak.UI.Controls;
using Ixviro.Wpf.ViewModels;

namespace Ixviro.Cooltweak.UI.ViewModels {
	/// <summary>
	/// Both properties keep public setters, so a handler can still change the kind or item after
	/// the args are built.
	/// </summary>
	public class ContextMenuItemChangeEventArgs : EventArgs {
		public ContextMenuVM.ItemChangeTypes ItemChangeType { get; set; }
		public ContextMenuItemControlVM Item { get; set; }

		public ContextMenuItemChangeEventArgs(ContextMenuVM.ItemChangeTypes itemChange, ContextMenuItemControlVM item) {
			ItemChangeType = itemChange;
			Item = item;
		}
	}

	public abstract class EditorWindowBaseVM : BaseLocalizedVM, IEditorWindowVM {
		protected bool hasUnsavedChanges;
		/// <summary>
		/// The notification is raised on every assignment, even when the value is unchanged.
		/// </summary>
		public bool HasUnsavedChanges { get { return hasUnsavedChanges; } set { hasUnsavedChanges = value; OnPropertyChanged("HasUnsavedChanges"); } }

		protected bool isInModalMode;
		public bool IsInModalMode { get { return isInModalMode; } set { isInModalMode = value; OnPropertyChanged("IsInModalMode"); } }


		protected bool isModalColorPickerVisible;
		public bool IsModalColorPickerVisible { get { return isModalColorPickerVisible; } set { isModalColorPickerVisible = value; OnPropertyChanged("IsModalColorPickerVisible"); } }

        protected bool isModalFontPickerVisible;
        public bool IsModalFontPickerVisible { get { return isModalFontPickerVisible; } set { isModalFontPickerVisible = value; OnPropertyChanged("IsModalFontPickerVisible"); } }

        protected bool isModalUserPreferencesVisible;
        public bool IsModalUserPreferencesVisible { get { return isModalUserPreferencesVisible; } set { isModalUserPreferencesVisible = value; OnPropertyChanged("IsModalUserPreferencesVisible"); } }

		protected bool isModalTweakPickerVisible;
		public bool IsModalTweakPickerVisible {
			get { return isModalTweakPickerVisible; }
			set {isModalTweakPickerVisible = value; OnPropertyChanged("IsModalTweakPickerVisible"); }
		}

		protected bool isModalWaitMessageVisible;
		public bool IsModalWaitMessageVisible {
			get { return isModalWaitMessageVisible; }
			set {
				isModalWaitMessageVisible = value;
				OnPropertyChanged("IsModalWaitMessageVisible");
				// This runs after the visibility notification. Clearing the abort action means a
				// later wait message starts without a leftover abort link, and it also announces
				// the link's visibility change.
				if (!value) ModalWaitMessageAbortAction = null;
			}
		}

		protected bool isModalNetworkCheckerVisible;
		public bool IsModalNetworkCheckerVisible {
			get { return isModalNetworkCheckerVisible; }
			set { isModalNetworkCheckerVisible = value; OnPropertyChanged("IsModalNetworkCheckerVisible"); }
		}

		protected string modalWaitMessageText;

		public string ModalWaitMessageText {
			get { return modalWaitMessageText; }
			set { modalWaitMessageText = value; OnPropertyChanged("ModalWaitMessageText"); }
		}

		protected Action modalWaitMessageAbortAction;
		public Action ModalWaitMessageAbortAction { 
			get { return modalWaitMessageAbortAction; }
			// The abort link's visibility has no setter, so within this class this setter is where
			// its change is announced to bindings.
			set { modalWaitMessageAbortAction = value; OnPropertyChanged("ModalWaitMessageAbortAction"); OnPropertyChanged("IsModalWaitMessageAbortLinkVisible"); }
		}

		/// <summary>
		/// This is true only while an abort action is set.
		/// </summary>
		public bool IsModalWaitMessageAbortLinkVisible { get { return ModalWaitMessageAbortAction != null; } }

		/// <summary>
		/// Tooltips start out enabled.
		/// </summary>
		protected bool isTooltipEnabled = true;
		public bool IsTooltipEnabled {
			get { return isTooltipEnabled; }
			set { isTooltipEnabled = value; OnPropertyChanged("IsTooltipEnabled"); }
		}

		/// <summary>
		/// Each subclass decides which of its state is reset here.
		/// </summary>
		public abstract void Clear();
	}
}
