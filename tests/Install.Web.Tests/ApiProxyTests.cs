using System;
using System.Configuration;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Ixviro.Cooltweak.Install.Web;
using Xunit;

namespace Install.Web.Tests
{
	public class ApiProxyTests
	{
		// Points the OnlineWebHandlerUrl setting at a listener on this machine that answers one request with the given body.
		private static Task<string> ServeOnce(Func<string, string> answer)
		{
			var tcp = new TcpListener(IPAddress.Loopback, 0);
			tcp.Start();
			int port = ((IPEndPoint)tcp.LocalEndpoint).Port;
			tcp.Stop();
			string url = string.Format("http://127.0.0.1:{0}/WebInstall.ashx/", port);
			var listener = new HttpListener();
			listener.Prefixes.Add(url);
			listener.Start();
			var settings = (ApplicationSettingsBase)typeof(ApiProxy).Assembly
				.GetType("Ixviro.Cooltweak.Install.Web.Properties.Settings").GetProperty("Default").GetValue(null);
			settings["OnlineWebHandlerUrl"] = url.TrimEnd('/');
			return Task.Run(() =>
			{
				var context = listener.GetContext();
				string query = context.Request.Url.Query;
				byte[] body = Encoding.UTF8.GetBytes(answer(query));
				context.Response.ContentLength64 = body.Length;
				context.Response.OutputStream.Write(body, 0, body.Length);
				context.Response.Close();
				listener.Stop();
				return query;
			});
		}

		[Fact]
		public void GetAvailableInstallPackages_SendsInstallerInfoAndReadsPackagesFromTheEnvelope()
		{
			var served = ServeOnce(query =>
			{
				string culture = query.Contains("l=fr-FR") ? "fr-FR" : "en-GB";
				string data = "{\"IsSupportedWebInstaller\":true,\"IsSupportedSystem\":true,\"Packages\":[{\"Version\":\"3.1.0\",\"Culture\":\"" + culture
					+ "\",\"PackageFileSize\":12,\"PackageCheckSum\":\"ABC\",\"PackageType\":1,\"Title\":\"CoolTweak\"}]}";
				return "{\"IsSuccess\":true,\"Code\":0,\"Data\":\"" + data.Replace("\"", "\\\"") + "\"}";
			});

			var result = new ApiProxy("3.0.0", new CultureInfo("fr-FR"), "FR").GetAvailableInstallPackages();

			string sent = served.Result;
			Assert.Contains("v=3.0.0", sent);
			Assert.Contains("c=FR", sent);
			Assert.True(result.IsSupportedSystem && result.IsSupportedWebInstaller);
			var package = Assert.Single(result.Packages);
			Assert.Equal("fr-FR", package.Culture);
			Assert.Equal(12, package.PackageFileSize);
			Assert.Equal(ApiProxy.WebInstallPackageResponseData.PackageTypes.StandAloneInstaller, package.PackageType);
		}

		[Fact]
		public void GetAvailableInstallPackages_EmptyAnswer_GivesNullSoTheWindowRetries()
		{
			var served = ServeOnce(query => "");

			var result = new ApiProxy("3.0.0", new CultureInfo("en-GB"), "GB").GetAvailableInstallPackages();

			served.Wait();
			Assert.Null(result);
		}
	}
}
