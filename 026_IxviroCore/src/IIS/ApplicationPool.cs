/*
 * Recycles the IIS application pool of the current app domain through the IIS metabase over ADSI,
 * and reports any failure as false instead of throwing.
 */
using System;
using System.DirectoryServices;
using System.Web;

namespace Ixviro.Core.IIS
{
	public static class ApplicationPool
	{
		public static bool RecycleCurrentApplicationPool()
		{
			try
			{
				if (!Exists())
					return false;
			
				var pool_name = GetCurrent();
				Recycle(pool_name);

				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		private static bool Exists()
		{
			// Only app domains whose friendly name starts with /LM/ are treated as IIS-hosted.
			if (!AppDomain.CurrentDomain.FriendlyName.StartsWith("/LM/", StringComparison.Ordinal))
				return false;

			if (!DirectoryEntry.Exists("IIS://LocalHost/W3SVC/AppPools"))
				return false;

			return true;
		}

		private static string GetCurrent()
		{
			var appName = AppDomain.CurrentDomain.FriendlyName;
			// After the first four characters are dropped, the path is cut before its
			// second-to-last '/', so "W3SVC/1/ROOT/app" becomes "W3SVC/1", whose AppPoolId names
			// the pool.
			appName = appName.Substring(4);

			int i = 1 + appName.Length;

			i = appName.LastIndexOf("/", i - 1, i - 1, StringComparison.Ordinal);
			i = appName.LastIndexOf("/", i - 1, i - 1, StringComparison.Ordinal);

			appName = "IIS://localhost/" + appName.Remove(i);

			var site = new DirectoryEntry(appName);
			return site.Properties["AppPoolId"].Value.ToString();
		}

		private static void Recycle(string app)
		{
			string path = "IIS://localhost/W3SVC/AppPools/" + app;

			var apppool = new DirectoryEntry(path);
			apppool.Invoke("Recycle", new object[] { });
		}
	}
}
