using System;

namespace Ixviro.Cooltweak.UI.Data
{
	public enum EditorCommandArgumentNames
	{
		None = 0,
		AfterInstall = 1,
		AfterUpdate = 2,
		AfterFailedInstall = 3,
		/// <summary>
		/// Values from 1000 up are separate from the install-state values 1 to 3, so both groups
		/// can coexist without clashing.
		/// </summary>
		Action = 1000,
		Notification = 1001,
		Ping = 1002,
		ViewActionReport = 1003
	}

	/// <summary>
	/// These numbers differ from the editor names of the same word, so Action is 1 here but 1000
	/// there.
	/// </summary>
	public enum EngineCommandArgumentNames
	{
		None = 0,
		Action = 1,
		Ping = 2,
		UpdateCheck = 3
	}

	// <summary>Enumeration for desktop notification item</summary>
	public enum CommonNotificationTypes
	{
		/// <summary>
		/// Later members are unnumbered, so inserting one in the middle shifts every value after
		/// it.
		/// </summary>
		None = 0,

		/// <summary>
		/// Uygulama yükseltme durumu hakkında
		/// </summary>
		ApplicationUpgrade,

		/// <summary>
		/// Uygun bir dosya bulunmamasından dolayı hatalı operasyon hakkında
		/// </summary>
		NoSupportedFile,

		/// <summary>
		/// Haber bilgisi hakkında
		/// </summary>
		NewsNotification,

		ApplicationUpgradeEnd,
	}
}
