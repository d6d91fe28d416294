using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Linq;

namespace Ixviro.Core.Data
{
    /// <summary>
    /// Provides singular information for various settings desired to be extracted from the connection string
    /// of MS SqlServer(s).
    /// </summary>
    public class SqlServerConnectionStringInfo : System.ICloneable
    {
        /// <summary>
        /// Extracts the server part of a connection string
        /// </summary>
        private static readonly Regex ServerRegex = new Regex(@"(server|data source|address|addr|network address)=\s*(?<server>.*?)(;|$)",RegexOptions.Compiled | RegexOptions.IgnoreCase);

        /// <summary>
        /// Detects the integrated security setting of a connection string
        /// </summary>
        private static readonly Regex IntegratedSecurityRegex = new Regex(@"(Integrated Security|integrated security|trusted_connection)=true",RegexOptions.Compiled);
        
        /// <summary>
        /// Extracts the database part of a connection string
        /// </summary>
        private static readonly Regex DatabaseRegex = new Regex(@"(database|initial catalog)=\s*(?<db>.*?)(;|$)",RegexOptions.Compiled | RegexOptions.IgnoreCase);

        /// <summary>
        /// Extracts the password part of a connection string
        /// </summary>
        private static readonly Regex PasswordRegex = new Regex(@"(Password|pwd)=(?<pwd>.*?)(;|$)",RegexOptions.Compiled | RegexOptions.IgnoreCase);

        /// <summary>
        /// Extracts the user id part of a connection string
        /// </summary>
        private static readonly Regex UserIDRegex = new Regex(@"(User ID|uid)=(?<uid>.*?)(;|$)",RegexOptions.Compiled | RegexOptions.IgnoreCase);

        /// <summary>
        /// Intializes a new instance of connection string information
        /// </summary>
        public SqlServerConnectionStringInfo()
        {
        }

        /// <summary>
        /// Initializes a new instance of the connection string information.
        /// </summary>
        /// <param name="connectionString">Initialization chunk for string information manipulation</param>
        public SqlServerConnectionStringInfo(string connectionString)
        {
            // Parses the string into the component properties; a null string throws from
            // Regex.Match.
            ConnectionString = connectionString;
        }


        /// <summary>
        /// Gets/Sets the server information component
        /// </summary>
        /// <remarks>It may contain optional port/instance information, switching there to server part to null</remarks>
        public string Server
        {
            get
            {
                return _server;
            }
            set
            {
                _server = value; 
            }
        }

        /// <summary>
        /// Gets/Sets the instance information component
        /// </summary>
        public string Instance
        {
            get
            {
                return _instance;
            }
            set
            {
                _instance = value;
            }
        }

        /// <summary>
        /// Gets/Sets the port information component
        /// </summary>
        /// <remarks>Negative values leave the port out of the connection string</remarks>
        public int Port
        {
            get
            {
                return _port;
            }
            set
            {
                _port = value;
            }
        }

        /// <summary>
        /// Gets/Sets the database specification
        /// </summary>
        public string Database
        {
            get
            {
                return _database;
            }
            set
            {
                _database = value;
            }
        }

        /// <summary>
        /// Gets/Sets the user information
        /// </summary>
        public string UserID
        {
            get
            {
                return _userID;
            }
            set
            {
                _userID = value;
            }
        }

        /// <summary>
        /// Gets/Sets the password specification
        /// </summary>
        public string Password
        {
            get
            {
                return _password;
            }
            set
            {
                _password = value;
            }
        }

        /// <summary>
        /// Gets/Sets if client intends to use integrated security or not
        /// </summary>
        public bool IsAuthentication
        {
            get
            {
                return _isAuthentication;
            }
            set
            {
                _isAuthentication = value;
            }
        }
        
        /// <summary>
        /// Gets/Sets the underlying connection string of the data source to be used during initialization of the connection
        /// </summary>
        /// <remarks>
        /// On request complementic values will be retrieved to individual component part, whereas upon setting a value to this property,
        /// individual component parts will be consedered as a component of the connection string.
        /// </remarks>
        public string ConnectionString
        {
            get
            {
                // With neither server nor database the result is empty, even when credentials are
                // set.
                if (string.IsNullOrEmpty(Server) && string.IsNullOrEmpty(Database))
                    return string.Empty;    // oops, that wouldn't work out..

                StringBuilder connectionString = new StringBuilder();
                // Instance follows a backslash and port a comma: Server "db", Instance "SQL", Port
                // 1433 give "Server=db\SQL,1433;". A negative port is left out.
                if (!string.IsNullOrEmpty(Server))
                    connectionString.AppendFormat("Server={0}{1}{2};", Server, string.IsNullOrEmpty(Instance) ? string.Empty : @"\" + Instance, Port < 0 ? string.Empty : "," + Port);
                
                if (!string.IsNullOrEmpty(Database))
                    connectionString.AppendFormat("Database={0};", Database);
                
                 // Always written as UID and PWD, whatever keywords the parsed string used.
                 if (!string.IsNullOrEmpty(UserID))
                    connectionString.AppendFormat("UID={0};", UserID);
                
                if (!string.IsNullOrEmpty(Password))
                    connectionString.AppendFormat("PWD={0};", Password);
                
                if (IsAuthentication)
                    connectionString.Append("Integrated Security=true;");
                
                return connectionString.ToString();
            }
            set
            {
                // Each keyword value runs to the first semicolon or the end, so a value holding a
                // semicolon is cut there. With no server keyword the group is empty and
                // DoServerExpansion leaves Server, Instance and Port as they were.
                string server = ServerRegex.Match(value).Groups["server"].Value;
                DoServerExpansion(server);

                Database = DatabaseRegex.Match(value).Groups["db"].Value;
                // The integrated security pattern is case sensitive and needs the literal "true",
                // so "Integrated Security=True" or "=SSPI" do not match. The flag also turns true
                // whenever no database keyword is found.
                IsAuthentication = (string.IsNullOrEmpty(Database) || IntegratedSecurityRegex.Match(value).Groups[0].Value.Length > 0);
                // Missing keys give empty strings, not null, which the getter then leaves out.
                UserID = UserIDRegex.Match(value).Groups["uid"].Value;
                Password = PasswordRegex.Match(value).Groups["pwd"].Value;
            }
        }

        #region ICloneable Members

        public object Clone()
        {
            // Strings are immutable, so copying each property gives an independent clone.
            SqlServerConnectionStringInfo clone = new SqlServerConnectionStringInfo();
            clone.IsAuthentication = this.IsAuthentication;
            clone.Database = this.Database;
            clone.Password = this.Password;
            clone.Server = this.Server;
            clone.Instance = this.Instance;
            clone.Port = this.Port;
            clone.UserID = this.UserID;
            return clone;
        }

        #endregion

        #region Private Contract Members

        /// <summary>
        /// Extracts the <see cref="Server"/>, <see cref="Port"/> and <see cref="Instance"/>
        /// instances for specified server string.
        /// </summary>
        private void DoServerExpansion(string server)
        {
            // sometimes, the server segment can contain NetworkAddress\RemoteInstance,Port format
            if (!string.IsNullOrEmpty(server))
            {
                // A comma after the first character marks a port; this is read before backslashes
                // turn into commas, since afterwards both separators look alike.
                bool hasPortIndicator = server.IndexOf(',') > 0;
                server = server.Replace('\\', ',');
                var serverComponent = server.Split(',');    // eg: server,instance,port
                Server = serverComponent[0];
                
                // Two parts with a comma mean server,port: "host,1433" gives Server "host", Port
                // 1433 and no instance. Two parts without one mean server\instance.
                if (serverComponent.Length == 2 && hasPortIndicator != false)
                {
                    // only port
                    Instance = null;
                    Port = int.Parse(serverComponent[1].Trim());
                }
                else
                {
                    Instance = serverComponent.Length > 1 ? serverComponent[1].Trim() : null;
                    // Three parts mean server\instance,port. Port text that is not a number throws
                    // FormatException from int.Parse.
                    Port = serverComponent.Length > 2 ? int.Parse(serverComponent[2].Trim()) : -1;
                }
            }
        }

        #endregion

        private string _server;
        private string _instance;
        /// <summary>
        /// -1 means no port, so a fresh instance writes none.
        /// </summary>
        private int _port = -1;
        private string _database;
        private string _userID;
        private string _password;
        private bool _isAuthentication;
    }
}
