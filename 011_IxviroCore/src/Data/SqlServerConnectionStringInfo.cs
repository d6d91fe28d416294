/*
 * Holds the parts of a SQL Server connection string as separate properties and converts between
 * those parts and a single string. Assigning ConnectionString parses the text with five static
 * regular expressions, each read through one named group. Reading ConnectionString rebuilds the
 * text from formatted segments, one for each part that is set. The regexes are built once in the
 * static constructor, so parsing works from either instance constructor. Clone copies all seven
 * properties into a new instance.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;

namespace Ixviro.Core.Data
{
	public class SqlServerConnectionStringInfo : ICloneable
	{
		static readonly Regex serverRegex;

		static readonly Regex authenticationRegex;

		static readonly Regex databaseRegex;

		static readonly Regex passwordRegex;

		static readonly Regex userIdRegex;

		string server;

		string instance;

		int port;

		string database;

		string userId;

		string password;

		bool isAuthentication;

		public string Server
		{
			get
			{
				return this.server;
			}
			set
			{
				this.server = value;
			}
		}

		public string Instance
		{
			get
			{
				return this.instance;
			}
			set
			{
				this.instance = value;
			}
		}

		public int Port
		{
			get
			{
				return this.port;
			}
			set
			{
				this.port = value;
			}
		}

		public string Database
		{
			get
			{
				return this.database;
			}
			set
			{
				this.database = value;
			}
		}

		public string UserID
		{
			get
			{
				return this.userId;
			}
			set
			{
				this.userId = value;
			}
		}

		public string Password
		{
			get
			{
				return this.password;
			}
			set
			{
				this.password = value;
			}
		}

		public bool IsAuthentication
		{
			get
			{
				return this.isAuthentication;
			}
			set
			{
				this.isAuthentication = value;
			}
		}

		/// <summary>
		/// Returns an empty string when both Server and Database are empty. Otherwise each later
		/// segment is appended only if its value is set, so an unset user, password or
		/// authentication flag adds nothing.
		/// </summary>
		public string ConnectionString
		{
			get
			{
				if (string.IsNullOrEmpty(Server) && string.IsNullOrEmpty(Database))
				{
					return string.Empty;
				}
				StringBuilder builder = new StringBuilder();
				if (!string.IsNullOrEmpty(Server))
				{
					// The format takes three arguments: the server, an instance suffix made of a
					// prefix string plus Instance, and a port suffix. The port suffix is left
					// empty when Port is negative, as it is after parsing a server part that had
					// no port.
					builder.AppendFormat(Module.bc<string>(755218261u), Server, string.IsNullOrEmpty(Instance) ? string.Empty : (Module.bb<string>(2311152560u) + Instance), Port < 0 ? string.Empty : string.Concat(Module.bd<string>(681312144u), Port));
				}
				if (!string.IsNullOrEmpty(Database))
				{
					builder.AppendFormat(Module.bb<string>(3316992501u), Database);
				}
				if (!string.IsNullOrEmpty(UserID))
				{
					builder.AppendFormat(Module.bb<string>(4008317766u), UserID);
				}
				if (!string.IsNullOrEmpty(Password))
				{
					builder.AppendFormat(Module.bc<string>(437600970u), Password);
				}
				if (IsAuthentication)
				{
					builder.Append(Module.bc<string>(1906475311u));
				}
				return builder.ToString();
			}
			set
			{
				// An unmatched group yields an empty Value, so text without a server part leaves
				// Server, Instance and Port as they were.
				string serverPart = serverRegex.Match(value).Groups[Module.bd<string>(170747495u)].Value;
				if (!string.IsNullOrEmpty(serverPart))
				{
					bool hasPort = serverPart.IndexOf(Module.bc<string>(1847465256u)) > 0;
					// Replacing the instance prefix before splitting on commas lets the instance
					// and the port come out as separate parts.
					serverPart = serverPart.Replace(Module.bb<string>(2311152560u), Module.be<string>(1650276278u));
					string[] parts = serverPart.Split(new char[1]
					{
						','
					});
					Server = parts[0];
					// Example: the parts "a", "b", "1433" give Server a, Instance b and Port 1433.
					// Two parts are read as a port only when hasPort is true; otherwise the second
					// part becomes Instance. int.Parse throws on a non-numeric port.
					if (parts.Length == 2 & hasPort)
					{
						Instance = null;
						Port = int.Parse(parts[1].Trim());
					}
					else
					{
						Instance = ((parts.Length > 1) ? parts[1].Trim() : null);
						Port = ((parts.Length > 2) ? int.Parse(parts[2].Trim()) : (-1));
					}
				}
				Database = databaseRegex.Match(value).Groups[Module.bd<string>(1404370272u)].Value;
				// An empty Database forces IsAuthentication to true, whatever the authentication
				// group holds.
				IsAuthentication = (string.IsNullOrEmpty(Database) || authenticationRegex.Match(value).Groups[Module.bd<string>(1400876053u)].Value.Length > 0);
				UserID = userIdRegex.Match(value).Groups[Module.bc<string>(3933628287u)].Value;
				Password = passwordRegex.Match(value).Groups[Module.bd<string>(761352241u)].Value;
			}
		}

		public object Clone()
		{
			return new SqlServerConnectionStringInfo
			{
				IsAuthentication = IsAuthentication,
				Database = Database,
				Password = Password,
				Server = Server,
				Instance = Instance,
				Port = Port,
				UserID = UserID
			};
		}

		public SqlServerConnectionStringInfo()
		{
		}

		public SqlServerConnectionStringInfo(string connectionString)
		{
			ConnectionString = connectionString;
		}

		static SqlServerConnectionStringInfo()
		{
			// Each regex is compiled once per process and shared by every instance; the patterns
			// come from Module lookups.
			serverRegex = new Regex(Module.bc<string>(2876677074u), RegexOptions.Compiled);
			authenticationRegex = new Regex(Module.bf<string>(2322279060u), RegexOptions.Compiled);
			databaseRegex = new Regex(Module.be<string>(3273950341u), RegexOptions.Compiled);
			passwordRegex = new Regex(Module.be<string>(64877650u), RegexOptions.Compiled);
			userIdRegex = new Regex(Module.be<string>(3524703638u), RegexOptions.Compiled);
		}
	}
}
