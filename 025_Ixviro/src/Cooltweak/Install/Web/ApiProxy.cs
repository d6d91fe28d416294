/*
 * Queries an online web handler for the install packages on offer to this installer and turns the
 * reply into the nested model classes. The constructor fixes the version, culture and country that
 * GetAvailableInstallPackages sends as query parameters, along with the OS bitness and version
 * details. The reply is a JSON envelope whose Data string is itself JSON, so it is deserialized
 * twice.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Web.Script.Serialization;

namespace Ixviro.Cooltweak.Install.Web
{
	public class ApiProxy
	{
		public string InstallerVersion { get; private set; }
		public CultureInfo Culture { get; private set; }
		public string Country { get; private set; }
		private static string OnlineWebHandlerUrl { get { return Properties.Settings.Default.OnlineWebHandlerUrl; } }

		/// <param name="version">installer version</param>
		/// <param name="culture">installer culture (os culture)</param>
		/// <param name="country">installer country (os country)</param>
		public ApiProxy(string version, CultureInfo culture, string country)
		{
			this.InstallerVersion = version;
			this.Culture = culture;
			this.Country = country;
		}

		public GetWebInstallPackageListResponseData GetAvailableInstallPackages()
		{
			string responseContent = null;
			GetWebInstallPackageListResponseData resultData = null;
			// Builds the query from the handler URL in settings. p is 8 on a 64-bit OS and 4
			// otherwise, and s joins the numeric platform, OS version and service pack with
			// dashes, so Win32NT gives a value starting with 2-.
			WebRequest request = WebRequest.Create(string.Format("{0}?v={1}&l={2}&p={3}&c={4}&s={5}", OnlineWebHandlerUrl, InstallerVersion, this.Culture, Environment.Is64BitOperatingSystem ? 8 : 4, Country, string.Format("{0}-{1}-{2}", (int)Environment.OSVersion.Platform, Environment.OSVersion.Version, Environment.OSVersion.ServicePack)));
			// Timeout is in milliseconds, so the request gives up after 15 seconds.
			request.Timeout = 15000;
			request.Method = "GET";

			using(HttpWebResponse httpResponse = request.GetResponse() as HttpWebResponse)
			{
				// Only a 200 response is read; any other status leaves responseContent null, so
				// the method returns null.
				if(httpResponse.StatusCode == HttpStatusCode.OK)
				{
					using(Stream responseStream = httpResponse.GetResponseStream())
					{
						using(StreamReader streamReader = new StreamReader(responseStream))
						{
							responseContent = streamReader.ReadToEnd();
						}
					}
				}
			}

			if(!string.IsNullOrEmpty(responseContent))
			{
				JavaScriptSerializer jss = new JavaScriptSerializer();
				ApiResponse response = jss.Deserialize<ApiResponse>(responseContent);

				// Data is a JSON string inside the envelope, so it is parsed a second time into
				// the package list.
				resultData = jss.Deserialize<GetWebInstallPackageListResponseData>(response.Data);
			}

			return resultData;
		}

		#region Api serialization model classes

		[Serializable]
		public class ApiResponse
		{
			public bool IsSuccess { get; set; }
			public int Code { get; set; }
			public string Message { get; set; }
			public string Error { get; set; }
			public string Data { get; set; }
		}

		[Serializable]
		public class ApiResponseData
		{
			public string Internal { get; set; }
			public Int64 Ticks { get; set; }
		}

		[Serializable]
		public class GetWebInstallPackageListResponseData : ApiResponseData
		{
			public bool IsSupportedWebInstaller { get; set; }
			public bool IsSupportedSystem { get; set; }
			public IList<WebInstallPackageResponseData> Packages { get; set; }
		}

		[Serializable]
		public class WebInstallPackageResponseData
		{
			public enum PackageTypes { GlobalWebInstaller, StandAloneInstaller, CoreInstaller };

			public string Version { get; set; }
			public string Culture { get; set; }
			public int Architecture { get; set; }
			public Int64 PackageFileSize { get; set; }
			public string PackageDownloadUrl { get; set; }
			public string PackageCheckSum { get; set; }
			public PackageTypes PackageType { get; set; }
			public string Title { get; set; }
			public string Description { get; set; }
			public string State { get; set; }
		}

		#endregion
	}
}
