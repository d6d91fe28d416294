/*
 * Backs a message dialog whose title and message raise change notifications. Whenever Buttons
 * changes, LocalizedButtons is rebuilt as button and label pairs for display. Each label comes
 * from ButtonsLabels when present, otherwise from the translator. A click is reported through
 * ButtonClick with the message id fixed at construction and the caller's Data string.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Text;
using Ixviro.Cooltweak.Common;
using Ixviro.Core.Utils;
using Ixviro.Wpf.ViewModels;

namespace Ixviro.Cooltweak.UI.Controls.Dialogs
{
	public class UserMessageBoxVM : BaseVM, INotifyPropertyChanged
	{
		#region events

		public event EventHandler<global::Ixviro.Core.Utils.EventArgs<ButtonClickInfo>> ButtonClick;

		/// <summary>
		/// This method is too difficult to process in XAML files directly in ControlTemplates. This is a special case.
		/// That's why it is being handled right now.
		/// </summary>
		public void OnButtonClick(DialogButtons button)
		{
			// With no subscribers, the click is dropped.
			if (ButtonClick != null)
				ButtonClick(this, new global::Ixviro.Core.Utils.EventArgs<ButtonClickInfo>(
					                  new ButtonClickInfo {
						                  Button = button,
						                  MessageId = MessageId,
						                  Data = Data
					                  }
				             ));
		}

		#endregion events

		private string title;
		public string Title
		{
			get { return title; }
			set
			{
				title = value;
				OnPropertyChanged("Title");
			}
		}

		private string message;
		public string Message
		{
			get { return message; }
			set
			{
				message = value;
				OnPropertyChanged("Message");
			}
		}

		public string MessageId { get; private set; }

		public string Data { get; set; }

		private readonly ObservableCollection<DialogButtons> buttons = new ObservableCollection<DialogButtons>();

		public ObservableCollection<DialogButtons> Buttons { get { return buttons; } }

		protected readonly IDictionary<DialogButtons, string> buttonsLabels = new Dictionary<DialogButtons, string>();

		public IDictionary<DialogButtons, string> ButtonsLabels { get { return buttonsLabels; } }

		private readonly ObservableCollection<DialogButtonData> localizedButtons = new ObservableCollection<DialogButtonData>();

		public ObservableCollection<DialogButtonData> LocalizedButtons { get { return localizedButtons; } }

		private bool isInternalErrorVisible;
		public bool IsInternalErrorVisible
		{
			// Returns false while InternalError is null, whatever flag was stored. InternalError
			// raises no change notification, so a bound view re-reads this only when the flag is
			// set again.
			get { return InternalError == null ? false : isInternalErrorVisible; }
			set
			{
				isInternalErrorVisible = value;
				OnPropertyChanged("IsInternalErrorVisible");
			}
		}

		public Exception InternalError { get; set; }

		public UserMessageBoxVM(string messageId)
		{
			this.MessageId = messageId;

			// Keeps LocalizedButtons in step with every later add, remove or clear on Buttons.
			Buttons.CollectionChanged += Buttons_CollectionChanged;
		}

		private void Buttons_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			// Rebuilding the whole list on each change keeps its order matching Buttons. For
			// example, adding Cancel to [Ok] yields entries for Ok and Cancel.
			LocalizedButtons.Clear();
			foreach (var button in Buttons)
				LocalizedButtons.Add(new DialogButtonData { Button = button, Label = GetButtonLabel(button) });
		}

		/// <summary>
		/// Labels are read only during a rebuild, so entries added to ButtonsLabels after the
		/// buttons leave existing labels unchanged until Buttons changes again.
		/// </summary>
		private string GetButtonLabel(DialogButtons button)
		{
			return ButtonsLabels.ContainsKey(button)
				       ? ButtonsLabels[button]
				       : Translator.GetString(button);
		}

		#region subclasses

		/// <summary>
		/// Values are powers of two so they can be combined. For example, Yes | No is 6.
		/// </summary>
		[Flags]
		public enum DialogButtons
		{
			None = 0,
			Ok = 1,
			Yes = 2,
			No = 4,
			Cancel = 8,
			Close = 16,
			Retry = 32,
			Continue = 64,
		}

		public class DialogButtonData
		{
			public DialogButtons Button { get; set; }
			public string Label { get; set; }
		}

		public class ButtonClickInfo
		{

			public DialogButtons Button { get; set; }
			public string Data { get; set; }
			public string MessageId { get; set; }
		}

		#endregion subclasses
	}
}
