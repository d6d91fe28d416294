using System;
using System.Configuration;
using System.Globalization;
using System.IO;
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
		// The port stays held from the start, so no other test process can take it in between.
		private static Task<string> ServeOnce(Func<string, string> answer)
		{
			// Port 0 lets the system pick a free port, read back from LocalEndpoint.
			var tcp = new TcpListener(IPAddress.Loopback, 0);
			tcp.Start();
			var settings = (ApplicationSettingsBase)typeof(ApiProxy).Assembly
				.GetType("Ixviro.Cooltweak.Install.Web.Properties.Settings").GetProperty("Default").GetValue(null);
			settings["OnlineWebHandlerUrl"] = string.Format("http://127.0.0.1:{0}/WebInstall.ashx", ((IPEndPoint)tcp.LocalEndpoint).Port);
			return Task.Run(() =>
			{
				string query;
				using (var client = tcp.AcceptTcpClient())
				using (var stream = client.GetStream())
				{
					var reader = new StreamReader(stream, Encoding.ASCII);
					// The request line is "GET <target> HTTP/1.1"; the headers are read up to the
					// blank line before answering.
					string target = reader.ReadLine().Split(' ')[1];
					while (!string.IsNullOrEmpty(reader.ReadLine())) { }
					// The query keeps its "?"; a target without one makes Substring throw, and
					// .Result rethrows it.
					query = target.Substring(target.IndexOf('?'));
					byte[] body = Encoding.UTF8.GetBytes(answer(query));
					byte[] head = Encoding.ASCII.GetBytes(string.Format("HTTP/1.1 200 OK\r\nContent-Length: {0}\r\nConnection: close\r\n\r\n", body.Length));
					stream.Write(head, 0, head.Length);
					stream.Write(body, 0, body.Length);
				}
				tcp.Stop();
				return query;
			});
		}

		[Fact]
		public void AvailablePackagesAreAskedWithTheInstallerInfoAndReadFromTheEnvelope()
		{
			var served = ServeOnce(query =>
			{
				// The answer echoes the asked culture, so the assert on Culture shows the "l"
				// parameter was sent.
				string culture = query.Contains("l=fr-FR") ? "fr-FR" : "en-GB";
				string data = "{\"IsSupportedWebInstaller\":true,\"IsSupportedSystem\":true,\"Packages\":[{\"Version\":\"3.1.0\",\"Culture\":\"" + culture
					+ "\",\"PackageFileSize\":12,\"PackageCheckSum\":\"ABC\",\"PackageType\":1,\"Title\":\"CoolTweak\"}]}";
				// Data is a JSON string holding escaped JSON: every quote inside becomes \".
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
		public void AnEmptyPackagesAnswerGivesNullSoTheWindowRetries()
		{
			var served = ServeOnce(query => "");

			var result = new ApiProxy("3.0.0", new CultureInfo("en-GB"), "GB").GetAvailableInstallPackages();

			served.Wait();
			Assert.Null(result);
		}
	}
}
