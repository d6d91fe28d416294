using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows.Media;
using Ixviro.Database.SQLite;
using SQLite;
using Ixviro.Media.Metadata.Gps;
using Ixviro.Messaging;

namespace Ixviro.Cooltweak.Common.MetaRepository {
    /// <summary/>
    public class SQLiteMetaDataRepository {
        /// <summary/>
        public enum RepositoryActions {
            /// <summary>
            /// These values key the timing statistics, and each one gets an entry when the type is
            /// initialized.
            /// </summary>
            Select,
            Insert,
            Update,
            Delete
        }

        /// <summary/>
        protected class ActionStats {
            /// <summary/>
            public long ActionCount { get; protected set; }

            /// <summary/>
            public int MinDuration { get; protected set; }

            /// <summary/>
            public int MaxDuration { get; protected set; }

            /// <summary/>
            protected IList<int> Durations {
                get {
                    return durations;
                }
            }

            /// <summary>
            /// Guards all fields of this instance. The statistics dictionary is static, so one
            /// ActionStats is shared by every repository instance and thread.
            /// </summary>
            private readonly object syncLock = new object();
            private readonly IList<int> durations = new List<int>();

            /// <summary/>
            public ActionStats() {
                // int.MaxValue marks "nothing recorded yet", so the first duration always becomes
                // the minimum.
                MinDuration = int.MaxValue;
                MaxDuration = 0;
            }

            /// <summary/>
            public void AddAction(int duration) {
                lock(syncLock) {
                    ActionCount = ActionCount + 1;

                    // Only the latest MaxActionCount (1000) durations are kept, and the 1001st
                    // call drops the oldest. The average covers this window. ActionCount,
                    // MinDuration and MaxDuration cover every call ever recorded.
                    if(Durations.Count == MaxActionCount) {
                        Durations.RemoveAt(0);
                    }

                    Durations.Add(duration);

                    MinDuration = duration < MinDuration ? duration : MinDuration;
                    MaxDuration = duration > MaxDuration ? duration : MaxDuration;
                }
            }

            /// <summary/>
            public RepositoryActionStats ToRepositoryActionStats() {
                RepositoryActionStats stats = new RepositoryActionStats();

                lock(syncLock) {
                    // The integer cast truncates: durations 1, 2 and 2 average 1.67 and report 1.
                    // An empty window reports 0, because Average() would throw on an empty list.
                    stats.AverageDuration = (Durations.Count > 0 ? (int)Durations.Average() : 0);
                    stats.Count = ActionCount;
                    stats.MaxDuration = MaxDuration;
                    // Reports 0 instead of the sentinel while no action has been recorded.
                    stats.MinDuration = (MinDuration == int.MaxValue ? 0 : MinDuration);
                }

                return stats;
            }
        }

        /// <summary>
        /// Size of the rolling duration window kept for each action type.
        /// </summary>
        private const int MaxActionCount = 1000;

        /// <summary>
        /// Shared by all repository instances in the process. It is filled once, with one entry per
        /// RepositoryActions value, and its keys never change afterwards. That is why the indexer
        /// in ExecuteRepositoryAction finds every defined value.
        /// </summary>
        private static readonly IDictionary<RepositoryActions, ActionStats> ActionStatistics = InitializeStats();

        /// <summary>
        /// Every entity type the repository stores. CreateDatabaseSchema and ClearDatabase both
        /// work through this list.
        /// </summary>
        private static readonly IList<Type> DataBaseTables = new List<Type> {
                typeof(DbMetaValue),
                typeof(DbMetaContext),
                typeof(DbMetaContextItem),
                typeof(DbMetaColor),
                typeof(DbMetaLocation),
                typeof(DbMetaLocalizedLabel)
            };

        /// <summary/>
        public SQLiteProxy Proxy { get; private set; }

        /// <summary/>
        public string SessionId { get; private set; }

        /// <summary/>
        public const float DefaultGeoLocationRadius = 0.0001f;

        /// <summary/>
        public SQLiteMetaDataRepository(SQLiteProxy proxy, string sessionId = null) {
            if(proxy == null) {
                throw new ArgumentNullException("proxy");
            }

            Proxy = proxy;
            // A null session id is stored as "". It becomes the SessionKey of every context this
            // instance creates.
            SessionId = (sessionId ?? "");
        }

        /// <summary>
        /// Gets the <see cref="DbMetaValue"/> matching the given <paramref name="id"/>.
        /// </summary>
        /// <param name="id">The <c>Id</c> of the <see cref="DbMetaValue"/> to retrieve.</param>
        /// <returns>
        /// The <see cref="DbMetaValue"/> matching the given <paramref name="id"/> or <c>null</c> if no match was found.
        /// </returns>
        public DbMetaValue GetMetaValueEntry(int id) {
            return ExecuteRepositoryAction(() => (from m in Proxy.Connection.Table<DbMetaValue>()
                                                  where m.Id == id
                                                  select m).FirstOrDefault(), RepositoryActions.Select);
        }

        /// <summary>
        /// Gets the <see cref="DbMetaValue"/> matching the given values.
        /// </summary>
        /// <param name="metaType">The <see cref="MetaTypes"/> value to retrieve the entry for.</param>
        /// <param name="label">The <see cref="DbMetaValue.Label"/> value of the entry.</param>
        /// <param name="culture">The culture information for the <see cref="DbMetaValue.Label"/> value.</param>
        /// <returns>
        /// The <see cref="DbMetaValue"/> matching the given <paramref name="metaType"/> and <paramref name="label"/> or <c>null</c> if no match was found.
        /// </returns>
        public DbMetaValue GetMetaValueEntry(MetaTypes metaType, string label, string culture = null) {
            // A null or empty label returns null without querying.
            if(string.IsNullOrEmpty(label)) {
                return null;
            }

            // All entries with this type and label are loaded, and any culture filter is applied
            // in memory.
            IList<DbMetaValue> entries = ExecuteRepositoryAction(() => (from m in Proxy.Connection.Table<DbMetaValue>()
                                                                        where m.MetaType == metaType && m.Label == label
                                                                        select m).ToList(), RepositoryActions.Select);

            if(!string.IsNullOrEmpty(culture)) {
                return (from e in entries
                        where e.Culture == culture
                        select e).FirstOrDefault();
            }

            // Without a culture, the first entry of any culture is returned.
            return entries.FirstOrDefault();
        }

        /// <summary>
        /// Adds the given <paramref name="context"/> to the repository, updating referenced <see cref="DbMetaValue"/> entries
        /// to reflect up to date <see cref="DbMetaValue.UseCount"/> metadata.
        /// <para/>
        /// If a referenced <see cref="DbMetaValue"/> isn't available, such an entry will be created.
        /// </summary>
        /// <param name="context">The <see cref="MetaValueContext"/> to add to the repository.</param>
        /// <param name="label">The label of the <see cref="DbMetaValue"/> to add the context for.</param>
        /// <returns>The affected <see cref="DbMetaValue"/> or <c>null</c> if <paramref name="context"/> or <paramref name="label"/> is missing.</returns>
        public DbMetaValue AddMetaValueEntry(MetaValueContext context, string label) {
            if(context == null || string.IsNullOrEmpty(label)) {
                return null;
            }

            // The lookup passes no culture. An existing label of this type is therefore reused
            // even when it was stored under a culture other than context.Culture.
            DbMetaValue meta = GetMetaValueEntry(context.MetaType, label, null);

            if(meta != null) {
                meta.DateLastUse = DateTime.Now;

                ExecuteRepositoryAction(() => Proxy.Connection.Update(meta), RepositoryActions.Update);
            }
            else {
                // The insert assigns meta.Id, and it must run before AddMetaContext, which returns
                // null for ids below 1.
                meta = new DbMetaValue(context.MetaType, label, context.Culture);

                ExecuteRepositoryAction(() => Proxy.Connection.Insert(meta), RepositoryActions.Insert);
            }

            // AddMetaContext reloads the value by id and updates its DateLastUse and UseCount
            // itself, once per use; the stored value is therefore what is returned.
            DbMetaContext metaContext = AddMetaContext(meta.Id);

            IList<DbMetaColor> colors = new List<DbMetaColor>();

            // context.Colors and context.Locations are enumerated directly. AddColorEntry returns
            // the stored row for an RGB value it already has, so equal colors end up with the same
            // Id.
            foreach(Color color in context.Colors) {
                colors.Add(AddColorEntry(color));
            }

            // The context was just created, so duplicates only need removing within this list.
            AddContextColors(metaContext, colors);

            IList<DbMetaLocation> locations = new List<DbMetaLocation>();

            foreach(GeoLocation location in context.Locations) {
                locations.Add(AddLocationEntry(location));
            }

            AddContextLocations(metaContext, locations);

            return GetMetaValueEntry(meta.Id);
        }

        /// <summary>
        /// Gets the list of <see cref="DbMetaValue"/> entries matching the <paramref name="word"/> value ordered by <c>Label</c>.
        /// </summary>
        /// <param name="metaType">An optional <see cref="MetaTypes"/> value to look for.</param>
        /// <param name="word">The word to query for.</param>
        /// <param name="excludedWords">A list of words that will exclude sub queries.</param>
        /// <param name="maxCount">The maximum number of records to return.</param>
        /// <returns>The resulting <see cref="DbMetaValue"/> entries or <c>null</c> when <paramref name="maxCount"/> is less than 1, <c>empty</c> if none were found.</returns>
        public IList<DbMetaValue> GetMetaValueEntriesByLabel(MetaTypes metaType, string word, IList<string> excludedWords, string culture, int maxCount = 5) {
            // A maxCount below 1 gives null, not an empty list, so callers must handle both.
            if(maxCount < 1) {
                return null;
            }

            return GetMetaValueByCriteria(metaType, word, excludedWords, culture).OrderBy(e => e.Label).Take(maxCount).ToList();
        }

        /// <summary>
        /// Gets the list of <see cref="DbMetaValue"/> entries matching the <paramref name="word"/> value ordered by most recently used first.
        /// </summary>
        /// <param name="metaType">An optional <see cref="MetaTypes"/> value to look for.</param>
        /// <param name="word">The word to query for.</param>
        /// <param name="excludedWords">A list of words that will exclude sub queries.</param>
        /// <param name="maxCount">The maximum number of records to return.</param>
        /// <returns>The resulting <see cref="DbMetaValue"/> entries or <c>null</c> when <paramref name="maxCount"/> is less than 1, <c>empty</c> if none were found.</returns>
        public IList<DbMetaValue> GetMetaValueEntriesByUseCount(MetaTypes metaType, string word, IList<string> excludedWords, string culture, int maxCount = 5) {
            if(maxCount < 1) {
                return null;
            }

            return GetMetaValueByCriteria(metaType, word, excludedWords, culture).OrderByDescending(e => e.UseCount).OrderByDescending(e => e.DateLastUse).Take(maxCount).ToList();
        }

        /// <summary>
        /// Gets the list of <see cref="DbMetaValue"/> entries matching the <paramref name="word"/> value ordered by most recently used first.
        /// </summary>
        /// <param name="metaType">An optional <see cref="MetaTypes"/> value to look for.</param>
        /// <param name="word">The word to query for.</param>
        /// <param name="excludedWords">A list of words that will exclude sub queries.</param>
        /// <param name="maxCount">The maximum number of records to return.</param>
        /// <returns>The resulting <see cref="DbMetaValue"/> entries or <c>null</c> when <paramref name="maxCount"/> is less than 1, <c>empty</c> if none were found.</returns>
        public IList<DbMetaValue> GetMetaValueEntriesByDate(MetaTypes metaType, string word, IList<string> excludedWords, string culture, int maxCount = 5) {
            if(maxCount < 1) {
                return null;
            }

            return GetMetaValueByCriteria(metaType, word, excludedWords, culture).OrderByDescending(e => e.DateLastUse).OrderByDescending(e => e.UseCount).Take(maxCount).ToList();
        }

        /// <summary>
        /// Gets the list of <see cref="DbMetaValue"/> entries matching the <paramref name="word"/> value with <paramref name="colors"/>
        /// in its <see cref="MetaValueContext"/> ordered by most recently used first.
        /// </summary>
        /// <param name="metaType">An optional <see cref="MetaTypes"/> value to look for.</param>
        /// <param name="colors">A list of colors to query for.</param>
        /// <param name="word">An optional word to query for.</param>
        /// <param name="excludedWords">A list of words that will exclude sub queries.</param>
        /// <param name="maxCount">The maximum number of records to return.</param>
        /// <returns>The resulting <see cref="DbMetaValue"/> entries or <c>null</c> when <paramref name="maxCount"/> is less than 1, <c>empty</c> if none were found.</returns>
        public IList<DbMetaValue> GetMetaValueEntriesByColor(MetaTypes metaType, IList<Color> colors, string word, IList<string> excludedWords, string culture, int maxCount = 5) {
            // A null or empty color list returns null rather than running an unfiltered search.
            if(maxCount < 1 || (colors == null || colors.Count == 0)) {
                return null;
            }

            // Built lazily. GetMetaValueByCriteria invokes it once while assembling the SQL.
            Func<string> getCriteria = () => {
                IList<string> cond = new List<string>();

                string colorTable = Proxy.Connection.GetMapping<DbMetaColor>().TableName;

                foreach(Color color in colors) {
                    // Color channels are bytes (0 to 255), so they go into the SQL unquoted. Two
                    // colors give "(R = 255 AND G = 0 AND B = 0) OR (R = 0 AND G = 0 AND B =
                    // 255)". Alpha is not part of the match.
                    cond.Add(string.Format("(R = {0} AND G = {1} AND B = {2})", color.R, color.G, color.B));
                }

                return string.Format("CTXI.ItemId IN (SELECT ID FROM {0} WHERE {1})", colorTable, string.Join(" OR ", cond));
            };

            return GetMetaValueByCriteria(metaType, DbMetaContextItem.ItemTypes.Color, getCriteria, word, excludedWords, culture, maxCount);
        }

        /// <summary>
        /// Gets the list of <see cref="DbMetaValue"/> entries matching the <paramref name="word"/> value with <paramref name="locations"/>
        /// in its <see cref="MetaValueContext"/> ordered by most recently used first.
        /// </summary>
        /// <param name="metaType">An optional <see cref="MetaTypes"/> value to look for.</param>
        /// <param name="locations">A list of locations to query for.</param>
        /// <param name="radius">An optional search radius when using <paramref name="locations"/>.</param>
        /// <param name="word">An optional word to query for.</param>
        /// <param name="excludedWords">A list of words that will exclude sub queries.</param>
        /// <param name="maxCount">The maximum number of records to return.</param>
        /// <returns>The resulting <see cref="DbMetaValue"/> entries or <c>null</c> when <paramref name="maxCount"/> is less than 1, <c>empty</c> if none were found.</returns>
        public IList<DbMetaValue> GetMetaValueEntriesByLocation(MetaTypes metaType, IList<GeoLocation> locations, float radius, string word, IList<string> excludedWords, string culture, int maxCount = 5) {
            if(maxCount < 1 || (locations == null || locations.Count == 0)) {
                return null;
            }

            Func<string> getCriteria = () => {
                string tableName = Proxy.Connection.GetMapping<DbMetaLocation>().TableName;

                IList<string> cond = new List<string>();

                foreach(GeoLocation loc in locations) {
                    // Null entries are skipped instead of failing the whole search.
                    if(loc == null) {
                        continue;
                    }

                    GeoLocation.LongitudeLatitude ll = loc.ToLongitudeLatitude();
                    // The invariant culture keeps the decimal point as ".", as in 48.1. A culture
                    // writing "48,1" would split the number inside the SQL.
                    cond.Add(string.Format("(Latitude = {0} AND Longitude = {1})", ll.Latitude.ToString(System.Globalization.CultureInfo.InvariantCulture), ll.Longitude.ToString(System.Globalization.CultureInfo.InvariantCulture)));

                    // A square box of plus or minus radius on both axes is ORed with the exact
                    // point. For example, latitude 48.0 with radius 0.0001 covers 47.9999 to
                    // 48.0001. A radius of 0 or below keeps only the exact clause.
                    if(radius > 0) {
                        float lat1 = ll.Latitude - radius;
                        float lat2 = ll.Latitude + radius;
                        float lon1 = ll.Longitude - radius;
                        float lon2 = ll.Longitude + radius;

                        cond.Add(string.Format("(Latitude >= {0} AND Latitude <= {1} AND Longitude >= {2} AND Longitude <= {3})", lat1.ToString(System.Globalization.CultureInfo.InvariantCulture), lat2.ToString(System.Globalization.CultureInfo.InvariantCulture), lon1.ToString(System.Globalization.CultureInfo.InvariantCulture), lon2.ToString(System.Globalization.CultureInfo.InvariantCulture)));
                    }
                }

                return string.Format("CTXI.ItemId IN (SELECT ID FROM {0} WHERE {1})", tableName, string.Join(" OR ", cond));
            };

            return GetMetaValueByCriteria(metaType, DbMetaContextItem.ItemTypes.Location, getCriteria, word, excludedWords, culture, maxCount);
        }

        /// <summary>
        /// Gets the <see cref="TableQuery{DbMetaValue}"/> to use when querying against a word.
        /// </summary>
        /// <param name="metaType">An optional <see cref="MetaTypes"/> value to look for.</param>
        /// <param name="word">An optional word indicating the search criteria for the <see cref="DbMetaValue.Label"/> property.</param>
        /// <param name="excludedWords">A list of words that will exclude sub queries.</param>
        /// <param name="culture">An optional value for the <see cref="DbMetaValue.Culture"/> property.</param>
        /// <returns>A query to use based on <paramref name="metaType"/>, <paramref name="word"/>, <paramref name="excludedWords"/> and <paramref name="culture"/>.</returns>
        private TableQuery<DbMetaValue> GetMetaValueByCriteria(MetaTypes metaType, string word, IList<string> excludedWords, string culture) {
            // All filters are combined with AND. The query is not executed here. It runs when the
            // caller enumerates it, outside ExecuteRepositoryAction.
            TableQuery<DbMetaValue> query = Proxy.Connection.Table<DbMetaValue>().Where(e => e.MetaType == metaType);

            if(!string.IsNullOrEmpty(word)) {
                // Matches the word anywhere in the label. The raw SQL search below matches only a
                // prefix.
                query = query.Where(e => e.Label.Contains(word));
            }

            // Empty entries are skipped. An excluded word removes a label only when it equals the
            // whole label.
            if(excludedWords != null && excludedWords.Count > 0) {
                foreach(string str in excludedWords) {
                    if(string.IsNullOrEmpty(str)) {
                        continue;
                    }

                    // The copy binds each Where clause to its own word instead of the shared loop
                    // variable. The expressions are read only when the query runs, which is after
                    // the loop has finished.
                    string excluded = str;

                    query = query.Where(e => e.Label != excluded);
                }
            }

            // Without a culture, labels of every culture match.
            if(!string.IsNullOrEmpty(culture)) {
                query = query.Where(e => e.Culture == culture);
            }

            return query;
        }

        /// <summary>
        /// Gets the list of <see cref="DbMetaValue"/> entries matching the <paramref name="word"/> value with criteria defined by <paramref name="getCriteria"/>. 
        /// </summary>
        /// <param name="metaType">An optional <see cref="MetaTypes"/> value to look for.</param>
        /// <param name="itemType">The type of the context items that <paramref name="getCriteria"/> matches.</param>
        /// <param name="getCriteria">An optional method returning a SQL clause to use to define search criteria.</param>
        /// <param name="word">An optional word to query for.</param>
        /// <param name="excludedWords">A list of words that will exclude sub queries.</param>
        /// <param name="maxCount">The maximum number of records to return.</param>
        /// <returns>The resulting <see cref="DbMetaValue"/> entries or <c>null</c> when <paramref name="maxCount"/> is less than 1, <c>empty</c> if none were found.</returns>
        private IList<DbMetaValue> GetMetaValueByCriteria(MetaTypes metaType, DbMetaContextItem.ItemTypes itemType, Func<string> getCriteria, string word, IList<string> excludedWords, string culture, int maxCount = 5) {
            string metaValue = Proxy.Connection.GetMapping<DbMetaValue>().TableName;
            string metaContext = Proxy.Connection.GetMapping<DbMetaContext>().TableName;
            string metaContextItem = Proxy.Connection.GetMapping<DbMetaContextItem>().TableName;
            // Literal alias of the value table. The conditions and the ORDER BY name it as
            // "METANODE" in their own text, so all of them must match it.
            string metaNode = "METANODE";

            // Placeholders: {0} is the METANODE alias, {1} the context item table aliased CTXI,
            // {2} the context table and {3} the value table. The text reads "SELECT METANODE.*
            // FROM <values> METANODE WHERE METANODE.ID IN (SELECT <contexts>.MetaValueId FROM
            // <contexts> JOIN <items> CTXI ON <contexts>.ID = CTXI.ContextId WHERE ". The subquery
            // is left open for the conditions appended below.
            StringBuilder sql = new StringBuilder(string.Format("SELECT {0}.* FROM {3} {0} WHERE {0}.ID IN (SELECT {2}.MetaValueId FROM {2} JOIN {1} CTXI ON {2}.ID = CTXI.ContextId WHERE ", metaNode, metaContextItem, metaContext, metaValue));

            IList<string> conditions = new List<string>();

            if(!string.IsNullOrEmpty(word)) {
                // This is a prefix match, and NOCASE makes it case-insensitive for ASCII letters.
                // Quotes are doubled, so "O'Br" becomes 'O''Br%'. Percent and underscore in the
                // word act as wildcards. Because of the ESCAPE clause, a backslash before either
                // one makes it literal.
                conditions.Add(string.Format("METANODE.Label LIKE '{0}%' COLLATE NOCASE ESCAPE '\\'", word.Replace("'", "''")));
            }

            if(!string.IsNullOrEmpty(culture)) {
                conditions.Add(string.Format("METANODE.Culture = '{0}'", culture.Replace("'", "''")));
            }

            // The MetaType and ItemType conditions are always added, so the subquery's WHERE is
            // never empty, even with no word, culture, criteria or exclusions. The "d" format
            // writes the enum as its number, which matches the integer column.
            conditions.Add(string.Format("METANODE.MetaType = {0}", Enum.Format(typeof(MetaTypes), metaType, "d")));

            // CTXI is limited to the items of the type that getCriteria searches (colors or
            // locations), whose ids it matches.
            conditions.Add(string.Format("CTXI.ItemType = {0}", itemType.ToString("d")));

            if(getCriteria != null) {
                string criteria = getCriteria.Invoke();

                if(!string.IsNullOrEmpty(criteria)) {
                    conditions.Add(criteria);
                }
            }

            if(excludedWords != null && excludedWords.Count > 0) {
                IList<string> ex = new List<string>();

                foreach(string str in excludedWords) {
                    if(!string.IsNullOrEmpty(str)) {
                        // Each excluded word becomes a quoted literal with doubled quotes. Empty
                        // entries are skipped and the clause is only added when one remains, so
                        // "NOT IN ()" is never produced.
                        ex.Add(string.Format("'{0}'", str.Replace("'", "''")));
                    }
                }

                if(ex.Count > 0) {
                    conditions.Add(string.Format("METANODE.Label NOT IN ({0})", string.Join(",", ex)));
                }
            }

            sql.Append(string.Join(" AND ", conditions));

            // This ")" closes the IN subquery opened above, so ORDER BY and LIMIT apply to the
            // outer value rows. Rows with equal UseCount come most recently used first.
            sql.Append(string.Format(") ORDER BY {0}.UseCount DESC, {0}.DateLastUse DESC", metaNode));
            sql.Append(" ");
            sql.Append("LIMIT " + maxCount);

            // The query runs only here. The string building above is not part of the timed Select.
            return ExecuteRepositoryAction(() => Proxy.Connection.Query<DbMetaValue>(sql.ToString()), RepositoryActions.Select);
        }

        /// <summary>
        /// Gets the <see cref="DbMetaContext"/> matching the given <paramref name="id"/>.
        /// </summary>
        /// <param name="id">The <c>Id</c> of the <see cref="DbMetaContext"/> to retrieve.</param>
        /// <returns>
        /// The <see cref="DbMetaContext"/> matching the given <paramref name="id"/> or <c>null</c> if no match was found.
        /// </returns>
        public DbMetaContext GetMetaContext(int id) {
            return ExecuteRepositoryAction(() => (from m in Proxy.Connection.Table<DbMetaContext>()
                                                  where m.Id == id
                                                  select m).FirstOrDefault(), RepositoryActions.Select);
        }

        /// <summary>
        /// Creates and stores a <see cref="DbMetaContext"/> for the <see cref="DbMetaValue"/> referenced by <paramref name="metaId"/>.
        /// The <see cref="DbMetaContext.Date"/> is set to the current time during creation.
        /// <para/>
        /// If a <see cref="DbMetaContext"/> was resolved, the referenced <see cref="DbMetaValue"/> is updated to reflect the result of
        /// adding the <see cref="DbMetaContext"/> entry.
        /// </summary>
        /// <param name="metaId">The <c>Id</c> of a <see cref="DbMetaValue"/>.</param>
        /// <returns>The newly created <see cref="DbMetaContext"/> entry, or <c>null</c> if no such <see cref="DbMetaValue"/> was found.</returns>
        public DbMetaContext AddMetaContext(int metaId) {
            // Auto-increment ids start at 1, so smaller ids cannot exist and the query is skipped.
            if(metaId < 1) {
                return null;
            }

            DbMetaValue metaValue = GetMetaValueEntry(metaId);

            if(metaValue == null) {
                return null;
            }

            DbMetaContext context = new DbMetaContext {MetaValueId = metaId, SessionKey = SessionId};

            // The insert assigns context.Id, which callers need when adding items to the context.
            ExecuteRepositoryAction(() => Proxy.Connection.Insert(context), RepositoryActions.Insert);

            // Copying context.Date gives the value and its new context one shared timestamp.
            metaValue.DateLastUse = context.Date;
            metaValue.UseCount = metaValue.UseCount + 1;

            ExecuteRepositoryAction(() => Proxy.Connection.Update(metaValue), RepositoryActions.Update);

            return context;
        }

        /// <summary>
        /// Clears all items associated with <paramref name="contextId"/>, allowing the given <see cref="DbMetaContext"/>
        /// to be re-used.
        /// </summary>
        /// <param name="contextId">The context id to reset.</param>
        /// <returns>The number of items removed from the context.</returns>
        public int ClearMetaContextItems(int contextId) {
            if(contextId < 1) {
                return 0;
            }

            // Unknown contexts, like ids below 1, return 0 without touching any items.
            if(GetMetaContext(contextId) == null) {
                return 0;
            }

            // Items are loaded into a list first, so the deletes do not run while the table is
            // still being enumerated.
            IEnumerable<DbMetaContextItem> items = ExecuteRepositoryAction(() => (from i in Proxy.Connection.Table<DbMetaContextItem>()
                                                                                  where i.ContextId == contextId
                                                                                  select i).ToList(), RepositoryActions.Select);

            int count = 0;

            foreach(DbMetaContextItem item in items) {
                // Delete returns the rows affected, so count reflects rows actually removed rather
                // than rows found.
                count += ExecuteRepositoryAction(() => Proxy.Connection.Delete(item), RepositoryActions.Delete);
            }

            return count;
        }

        /// <summary>
        /// Gets the <see cref="DbMetaContextItem"/> matching the given <paramref name="id"/>.
        /// </summary>
        /// <param name="id">The <c>Id</c> of the <see cref="DbMetaContextItem"/> to retrieve.</param>
        /// <returns>
        /// The <see cref="DbMetaContextItem"/> matching the given <paramref name="id"/> or <c>null</c> if no match was found.
        /// </returns>
        public DbMetaContextItem GetMetaContextItem(int id) {
            return ExecuteRepositoryAction(() => (from m in Proxy.Connection.Table<DbMetaContextItem>()
                                                  where m.Id == id
                                                  select m).FirstOrDefault(), RepositoryActions.Select);
        }

        /// <summary>
        /// Gets the <see cref="DbMetaContextItem"/> matching the given <paramref name="contextId"/>, <paramref name="itemType"/>
        /// and <paramref name="itemId"/>.
        /// </summary>
        /// <param name="contextId">The <c>ContextId</c> member.</param>
        /// <param name="itemType">The <c>ItemType</c> member.</param>
        /// <param name="itemId">The <c>ItemId</c> member.</param>
        /// <returns>
        /// The <see cref="DbMetaContextItem"/> matching the given values or <c>null</c> if no match was found.
        /// </returns>
        public DbMetaContextItem GetMetaContextItem(int contextId, DbMetaContextItem.ItemTypes itemType, int itemId) {
            return ExecuteRepositoryAction(() => (from m in Proxy.Connection.Table<DbMetaContextItem>()
                                                  where m.ContextId == contextId && m.ItemType == itemType && m.ItemId == itemId
                                                  select m).FirstOrDefault(), RepositoryActions.Select);
        }

        /// <summary>
        /// Adds the given <paramref name="color"/> to the <see cref="DbMetaContext"/> indicated by <paramref name="contextId"/>.
        /// <para/>
        /// If there is no <see cref="DbMetaColor"/> entry matching <paramref name="color"/>, a new one is created.
        /// <para/>
        /// If there is no such context or the <paramref name="color"/> value was already added to the context, then no changes
        /// are made to the repository.
        /// </summary>
        /// <param name="contextId">The value of the <c>Id</c> member of a <see cref="DbMetaContext"/> to add a color to.</param>
        /// <param name="color">The <see cref="Color"/> to add to the metadata context.</param>
        /// <returns>The added or already existing <see cref="DbMetaContextItem"/>, or <c>null</c> if there is no such context.</returns>
        public DbMetaContextItem AddContextColor(int contextId, Color color) {
            // The color row is stored first, even when contextId turns out not to exist.
            DbMetaColor dbMetaColor = AddColorEntry(color);

            return AddContextColor(contextId, dbMetaColor);
        }

        /// <summary>
        /// Adds the given <paramref name="color"/> to the <see cref="DbMetaContext"/> indicated by <paramref name="contextId"/>.
        /// <para/>
        /// If there is no such context or the <paramref name="color"/> value was already added to the context, then no changes
        /// are made to the repository.
        /// </summary>
        /// <param name="contextId">The value of the <c>Id</c> member of a <see cref="DbMetaContext"/> to add a color to.</param>
        /// <param name="color">The <see cref="Color"/> to add to the metadata context.</param>
        /// <returns>The added or already existing <see cref="DbMetaContextItem"/>, or <c>null</c> if there is no such context or color.</returns>
        public DbMetaContextItem AddContextColor(int contextId, DbMetaColor color) {
            if(contextId < 1) {
                return null;
            }

            DbMetaContext context = GetMetaContext(contextId);

            if(context == null) {
                return null;
            }

            if(color == null) {
                return null;
            }

            // Repeat calls are idempotent per context, item type and color id: they return the
            // stored item instead of inserting. color.Id must already be set, which means the
            // color is stored.
            DbMetaContextItem item = GetMetaContextItem(context.Id, DbMetaContextItem.ItemTypes.Color, color.Id);

            if(item == null) {
                item = new DbMetaContextItem(context.Id, color);

                ExecuteRepositoryAction(() => Proxy.Connection.Insert(item), RepositoryActions.Insert);

                return item;
            }

            return item;
        }

        /// <summary>
        /// Adds the given <paramref name="location"/> to the <see cref="DbMetaContext"/> indicated by <paramref name="contextId"/>.
        /// <para/>
        /// If there is no <see cref="DbMetaLocation"/> entry matching <paramref name="location"/>, a new one is created.
        /// <para/>
        /// If there is no such context or the <paramref name="location"/> value was already added to the context, then no changes
        /// are made to the repository.
        /// </summary>
        /// <param name="contextId">The value of the <c>Id</c> member of a <see cref="DbMetaContext"/> to add a location to.</param>
        /// <param name="location">The <see cref="GeoLocation"/> to add to the metadata context.</param>
        /// <returns>
        /// The added or already existing <see cref="DbMetaContextItem"/>, or <c>null</c> if there is no such context or location.
        /// </returns>
        public DbMetaContextItem AddContextLocation(int contextId, GeoLocation location) {
            // The location row is stored first, even when contextId turns out not to exist.
            DbMetaLocation dbMetaLocation = AddLocationEntry(location);

            return AddContextLocation(contextId, dbMetaLocation);
        }

        /// <summary>
        /// Adds the given <paramref name="location"/> to the <see cref="DbMetaContext"/> indicated by <paramref name="contextId"/>.
        /// <para/>
        /// If there is no such context or the <paramref name="location"/> was already added to the context, then no changes
        /// are made to the repository.
        /// </summary>
        /// <param name="contextId">The value of the <c>Id</c> member of a <see cref="DbMetaContext"/> to add a location to.</param>
        /// <param name="location">The <see cref="DbMetaLocation"/> to add to the metadata context.</param>
        /// <returns>
        /// The added or already existing <see cref="DbMetaContextItem"/>, or <c>null</c> if there is no such context or location.
        /// </returns>
        public DbMetaContextItem AddContextLocation(int contextId, DbMetaLocation location) {
            if(contextId < 1) {
                return null;
            }

            DbMetaContext context = GetMetaContext(contextId);

            if(context == null) {
                return null;
            }

            if(location == null) {
                return null;
            }

            // Repeat calls are idempotent per context, item type and location id: they return the
            // stored item instead of inserting. location.Id must already be set.
            DbMetaContextItem item = GetMetaContextItem(context.Id, DbMetaContextItem.ItemTypes.Location, location.Id);

            if(item == null) {
                item = new DbMetaContextItem(context.Id, location);

                ExecuteRepositoryAction(() => Proxy.Connection.Insert(item), RepositoryActions.Insert);

                return item;
            }

            return item;
        }

        /// <summary>
        /// Adds the given <paramref name="colors"/> to the <see cref="DbMetaContextItem"/> indicated by <paramref name="context"/>.
        /// <para/>
        /// If there is no such context or the <paramref name="colors"/> value was already added to the context, then no changes
        /// are made to the repository.
        /// </summary>
        /// <param name="context">The <see cref="DbMetaContext"/> to add <paramref name="colors"/> to.</param>
        /// <param name="colors">The <see cref="DbMetaColor"/> objects to add to the metadata context.</param>
        /// <returns>
        /// The newly added <see cref="DbMetaContextItem"/> or <c>null</c> if no change was made.
        /// </returns>
        private IList<DbMetaContextItem> AddContextColors(DbMetaContext context, IList<DbMetaColor> colors) {
            IList<DbMetaContextItem> items = new List<DbMetaContextItem>();

            foreach(DbMetaColor color in colors) {
                // Duplicates are removed by ItemId only within this call, and items already stored
                // for the context are not checked. For example, red, blue and red give two items.
                if(!items.Any(i => i.ItemId == color.Id)) {
                    items.Add(new DbMetaContextItem(context.Id, color));
                }
            }

            if(items.Count > 0) {
                ExecuteRepositoryAction(() => Proxy.Connection.InsertAll(items), RepositoryActions.Insert);
            }

            // When there is nothing to add, an empty list is returned.
            return items;
        }

        /// <summary>
        /// Adds the given <paramref name="locations"/> to the <see cref="DbMetaContextItem"/> indicated by <paramref name="context"/>.
        /// <para/>
        /// If there is no such context or the <paramref name="locations"/> value was already added to the context, then no changes
        /// are made to the repository.
        /// </summary>
        /// <param name="context">The <see cref="DbMetaContext"/> to add <paramref name="locations"/> to.</param>
        /// <param name="locations">The <see cref="DbMetaLocation"/> objects to add to the metadata context.</param>
        /// <returns>
        /// The newly added <see cref="DbMetaContextItem"/> or <c>null</c> if no change was made.
        /// </returns>
        private IList<DbMetaContextItem> AddContextLocations(DbMetaContext context, IList<DbMetaLocation> locations) {
            IList<DbMetaContextItem> items = new List<DbMetaContextItem>();

            foreach(DbMetaLocation location in locations) {
                // Duplicates are removed by ItemId only within this call, and items already stored
                // for the context are not checked.
                if(!items.Any(i => i.ItemId == location.Id)) {
                    items.Add(new DbMetaContextItem(context.Id, location));
                }
            }

            if(items.Count > 0) {
                ExecuteRepositoryAction(() => Proxy.Connection.InsertAll(items), RepositoryActions.Insert);
            }

            return items;
        }

        /// <summary>
        /// Gets the <see cref="DbMetaColor"/> matching the given <paramref name="id"/>.
        /// </summary>
        /// <param name="id">The <c>Id</c> of the <see cref="DbMetaColor"/> to retrieve.</param>
        /// <returns>
        /// The <see cref="DbMetaColor"/> matching the given <paramref name="id"/> or <c>null</c> if no match was found.
        /// </returns>
        public DbMetaColor GetColorEntry(int id) {
            return ExecuteRepositoryAction(() => (from m in Proxy.Connection.Table<DbMetaColor>()
                                                  where m.Id == id
                                                  select m).FirstOrDefault(), RepositoryActions.Select);
        }

        /// <summary>
        /// Gets the color matching <paramref name="color"/>.
        /// </summary>
        /// <param name="color">The <see cref="Color"/> to retrieve.</param>
        /// <returns>The <see cref="DbMetaColor"/> matching the given <paramref name="color"/> or <c>null</c> if no such color was found.</returns>
        public DbMetaColor GetColorEntry(Color color) {
            // Alpha is ignored, so colors that differ only in alpha share one row.
            return ExecuteRepositoryAction(() => (from m in Proxy.Connection.Table<DbMetaColor>()
                                                  where m.R == color.R && m.G == color.G && m.B == color.B
                                                  select m).FirstOrDefault(), RepositoryActions.Select);
        }

        /// <summary>
        /// Adds a color to the repository.
        /// <para/>
        /// If <paramref name="color"/> is already added to the repository, <paramref name="color"/> will not be added again.
        /// </summary>
        /// <param name="color"></param>
        /// <returns>The recently added <see cref="DbMetaColor"/> entry.</returns>
        public DbMetaColor AddColorEntry(Color color) {
            // Find-then-insert keeps one row per RGB value for colors added through this method.
            DbMetaColor found = GetColorEntry(color);

            if(found == null) {
                found = new DbMetaColor(color);

                ExecuteRepositoryAction(() => Proxy.Connection.Insert(found), RepositoryActions.Insert);
            }

            return found;
        }

        /// <summary>
        /// Removes a <see cref="DbMetaColor"/> from the repository.
        /// </summary>
        /// <param name="color"></param>
        /// <returns></returns>
        public bool RemoveColorEntry(Color color) {
            DbMetaColor found = GetColorEntry(color);

            if(found == null) {
                return false;
            }

            return RemoveColorEntry(found);
        }

        /// <summary>
        /// Removes a <see cref="DbMetaColor"/> from the repository.
        /// </summary>
        /// <param name="color"></param>
        /// <returns></returns>
        public bool RemoveColorEntry(DbMetaColor color) {
            if(color == null) {
                return false;
            }

            // An unsaved instance (Id below 1) is resolved to the stored row by its RGB value.
            if(color.Id < 1) {
                color = GetColorEntry(color.ToColor());
            }

            if(color == null) {
                return false;
            }

            // The color row is removed first. If that does not delete exactly one row, the
            // references are left alone and false is returned.
            if(Proxy.Connection.Delete(color) != 1) {
                return false;
            }

            // Only Color items are removed, because ItemId numbers of other item types can
            // coincide with this color's id.
            foreach(DbMetaContextItem reference in ExecuteRepositoryAction(() => (from r in Proxy.Connection.Table<DbMetaContextItem>()
                                                                                  where r.ItemId == color.Id && r.ItemType == (int)DbMetaContextItem.ItemTypes.Color
                                                                                  select r).ToList(), RepositoryActions.Select)) {
                ExecuteRepositoryAction(() => Proxy.Connection.Delete(reference), RepositoryActions.Delete);
            }

            return true;
        }


        /// <summary>
        /// Gets the Id of the city matching the name <paramref name="city"/>.
        /// </summary>
        /// <param name="city">The name of the city to get information for.</param>
        /// <returns>The Id of the city matching the name <paramref name="city"/> or <c>0</c> if no such city was found.</returns>
        public static int GetCityId(string city) {
            // Any non-empty name yields its string hash as the id, and no lookup is made. 0 stands
            // for "no city" in AddLocationEntry and GetLocalizedLabel.
            if(!string.IsNullOrEmpty(city)) {
                return city.GetHashCode();
            }

            return 0;
        }

        /// <summary>
        /// Gets the Id of the county/region matching the name <paramref name="county"/>.
        /// </summary>
        /// <param name="county">The name of the county/region to get information for.</param>
        /// <returns>The Id of the county/region matching the name <paramref name="county"/> or <c>0</c> if no such county/region was found.</returns>
        public static int GetCountyId(string county) {
            // Same rule as GetCityId: a non-empty name yields its hash, and an empty one yields 0.
            if(!string.IsNullOrEmpty(county)) {
                return county.GetHashCode();
            }

            return 0;
        }

        /// <summary>
        /// Gets the <see cref="DbMetaLocation"/> matching a point on the map defined by
        /// <paramref name="longitude"/> and <paramref name="latitude"/> and the optional
        /// <paramref name="radius"/>.
        /// </summary>
        /// <param name="longitude">The longitude of the point on the map.</param>
        /// <param name="latitude">The latitude of the point on the map.</param>
        /// <param name="radius">An optional radius to factor into the search.</param>
        /// <returns>
        /// The <see cref="DbMetaLocation"/> matching the given <paramref name="longitude"/>, <paramref name="latitude"/>
        /// and <paramref name="radius"/> or <c>null</c> if no match was found.
        /// </returns>
        public DbMetaLocation GetLocationEntry(float longitude, float latitude, float radius = 0) {
            // A negative radius is treated as 0.
            if(radius < 0) {
                radius = 0;
            }

            // With radius 0, both coordinates must be exactly equal as floats.
            if(radius == 0) {
                return ExecuteRepositoryAction(() => (from m in Proxy.Connection.Table<DbMetaLocation>()
                                                      where m.Latitude == latitude && m.Longitude == longitude
                                                      select m).FirstOrDefault(), RepositoryActions.Select);
            }

            // The search area is a square box, not a circle, and the first row inside it is
            // returned, which need not be the nearest. Latitude 48.0 and longitude 11.0 with
            // radius 0.0001 search 47.9999 to 48.0001 by 10.9999 to 11.0001.
            float minLat = latitude - radius;
            float maxLat = latitude + radius;

            float minLon = longitude - radius;
            float maxLon = longitude + radius;

            return ExecuteRepositoryAction(() => (from m in Proxy.Connection.Table<DbMetaLocation>()
                                                  where m.Latitude >= minLat && m.Latitude <= maxLat && m.Longitude >= minLon && m.Longitude <= maxLon
                                                  select m).FirstOrDefault(), RepositoryActions.Select);
        }

        /// <summary>
        /// Gets the <see cref="DbMetaLocation"/> matching the <see cref="GeoLocation.LongitudeLatitude"/> in <paramref name="location"/>.
        /// </summary>
        /// <param name="location">The <see cref="GeoLocation"/> to query against.</param>
        /// <param name="radius">An optional radius to factor into the search.</param>
        /// <returns>The <see cref="DbMetaLocation"/> matching the given <paramref name="location"/> or <c>null</c> if no match was found.</returns>
        public DbMetaLocation GetLocationEntry(GeoLocation location, float radius = 0) {
            if(location == null) {
                return null;
            }

            GeoLocation.LongitudeLatitude ll = location.ToLongitudeLatitude();

            return GetLocationEntry(ll.Longitude, ll.Latitude, radius);
        }

        /// <summary>
        /// Adds <paramref name="geoLoc"/> to the repository. If <paramref name="geoLoc"/> is already added to the repository,
        /// that value is returned instead of creating a new record.
        /// </summary>
        /// <param name="geoLoc"></param>
        /// <returns></returns>
        public DbMetaLocation AddLocationEntry(GeoLocation geoLoc) {
            // Zero ids and a null country code mean the location has no city, county or country.
            return AddLocationEntry(geoLoc, 0, 0, null);
        }

        /// <summary>
        /// Adds <paramref name="geoLoc"/> to the repository. If <paramref name="geoLoc"/> is already added to the repository,
        /// that value is returned instead of creating a new record.
        /// </summary>
        /// <param name="geoLoc"></param>
        /// <param name="cityId"></param>
        /// <param name="countyId"></param>
        /// <param name="countryCode"></param>
        /// <returns></returns>
        public DbMetaLocation AddLocationEntry(GeoLocation geoLoc, int cityId, int countyId, string countryCode) {
            if(geoLoc == null) {
                return null;
            }

            // A point within DefaultGeoLocationRadius of a stored location reuses that row.
            // cityId, countyId and countryCode are then ignored, because they are only set on a
            // new row.
            DbMetaLocation loc = GetLocationEntry(geoLoc, DefaultGeoLocationRadius);

            if(loc == null) {
                loc = new DbMetaLocation(geoLoc) {
                                                     CityId = cityId,
                                                     CountryId = countryCode,
                                                     CountyId = countyId
                                                 };

                ExecuteRepositoryAction(() => Proxy.Connection.Insert(loc), RepositoryActions.Insert);
            }

            return loc;
        }

        /// <summary>
        /// Adds <paramref name="geoLoc"/> to the repository. If <paramref name="geoLoc"/> is already added to the repository,
        /// that value is returned instead of creating a new record.
        /// <para/>
        /// When the <see cref="DbMetaLocation"/> entry is not yet created, the <paramref name="city"/> and <paramref name="county"/>
        /// names are added to the database specifically identified by the <paramref name="culture"/> name.
        /// </summary>
        /// <param name="geoLoc"></param>
        /// <param name="city"></param>
        /// <param name="county"></param>
        /// <param name="countryCode"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public DbMetaLocation AddLocationEntry(GeoLocation geoLoc, string city, string county, string countryCode, string culture) {
            if(geoLoc == null) {
                return null;
            }

            // A null or empty city or county gets id 0, which skips its localized label below.
            int cityId = (string.IsNullOrEmpty(city) ? 0 : GetCityId(city));
            int countyId = (string.IsNullOrEmpty(county) ? 0 : GetCountyId(county));

            DbMetaLocation loc = AddLocationEntry(geoLoc, cityId, countyId, countryCode);

            // Labels are added even when the location already existed. AddLocalizedLabel keeps any
            // existing label for the same item and culture.
            if(cityId != 0) {
                AddLocalizedLabel(DbMetaLocalizedLabel.ItemTypes.City, cityId, culture, city);
            }

            if(countyId != 0) {
                AddLocalizedLabel(DbMetaLocalizedLabel.ItemTypes.Region, countyId, culture, county);
            }

            return loc;
        }

        /// <summary>
        /// Removes a <see cref="DbMetaLocation"/> from the repository.
        /// </summary>
        /// <param name="entry"></param>
        public bool RemoveLocationEntry(DbMetaLocation entry) {
            if(entry == null) {
                return false;
            }

            // A stored entry is deleted by its id. Otherwise it is resolved by its coordinates
            // within DefaultGeoLocationRadius.
            if(entry.Id > 0) {
                return Proxy.Connection.Delete(entry) == 1;
            }

            return RemoveLocationEntry(new GeoLocation(new GeoLocation.LongitudeLatitude(entry.Latitude, entry.Longitude)));
        }

        /// <summary>
        /// Removes a <see cref="DbMetaLocation"/> from the repository.
        /// </summary>
        /// <param name="location"></param>
        /// <returns></returns>
        public bool RemoveLocationEntry(GeoLocation location) {
            // Deletes the first stored location in the box around the point. A null location finds
            // nothing and returns false.
            DbMetaLocation found = GetLocationEntry(location, DefaultGeoLocationRadius);

            if(found != null) {
                return ExecuteRepositoryAction(() => Proxy.Connection.Delete(found), RepositoryActions.Delete) == 1;
            }

            return false;
        }

        /// <summary>
        /// Gets the <see cref="DbMetaLocalizedLabel"/> matching the given <paramref name="id"/>.
        /// </summary>
        /// <param name="id">The <c>Id</c> of the <see cref="DbMetaLocalizedLabel"/> to retrieve.</param>
        /// <returns>
        /// The <see cref="DbMetaLocalizedLabel"/> matching the given <paramref name="id"/> or <c>null</c> if no match was found.
        /// </returns>
        public DbMetaLocalizedLabel GetLocalizedLabel(int id) {
            return ExecuteRepositoryAction(() => (from m in Proxy.Connection.Table<DbMetaLocalizedLabel>()
                                                  where m.Id == id
                                                  select m).FirstOrDefault(), RepositoryActions.Select);
        }

        /// <summary>
        /// Gets the <see cref="DbMetaLocalizedLabel"/> matching the given <paramref name="itemType"/>, <paramref name="itemId"/>
        /// and <paramref name="culture"/>.
        /// </summary>
        /// <param name="itemType">The <c>ItemType</c> member.</param>
        /// <param name="itemId">The <c>ItemId</c> member.</param>
        /// <param name="culture">The <c>Culture</c> member.</param>
        /// <returns>
        /// The <see cref="DbMetaLocalizedLabel"/> matching the given values or <c>null</c> if no match was found.
        /// </returns>
        public DbMetaLocalizedLabel GetLocalizedLabel(DbMetaLocalizedLabel.ItemTypes itemType, int itemId, string culture = null) {
            // 0 is the "no item" id that GetCityId and GetCountyId produce for empty names.
            if(itemId == 0) {
                return null;
            }

            IList<DbMetaLocalizedLabel> entries = ExecuteRepositoryAction(() => (from m in Proxy.Connection.Table<DbMetaLocalizedLabel>()
                                                                                 where m.ItemType == itemType && m.ItemId == itemId
                                                                                 select m).ToList(), RepositoryActions.Select);

            // The culture filter runs in memory. Without a culture, the first label of any culture
            // is returned.
            if(!string.IsNullOrEmpty(culture)) {
                return (from l in entries
                        where l.Culture == culture
                        select l).FirstOrDefault();
            }

            return entries.FirstOrDefault();
        }

        /// <summary>
        /// Gets the <see cref="DbMetaLocalizedLabel"/> matching the given <paramref name="itemType"/>, <paramref name="label"/>
        /// and <paramref name="culture"/>.
        /// </summary>
        /// <param name="itemType">The <c>ItemType</c> member.</param>
        /// <param name="label">The <c>Label</c> member.</param>
        /// <param name="culture">The <c>Culture</c> member.</param>
        /// <returns>
        /// The <see cref="DbMetaLocalizedLabel"/> matching the given values or <c>null</c> if no match was found.
        /// </returns>
        public DbMetaLocalizedLabel GetLocalizedLabel(DbMetaLocalizedLabel.ItemTypes itemType, string label, string culture = null) {
            if(string.IsNullOrEmpty(label)) {
                return null;
            }

            IList<DbMetaLocalizedLabel> entries = ExecuteRepositoryAction(() => (from m in Proxy.Connection.Table<DbMetaLocalizedLabel>()
                                                                                 where m.ItemType == itemType && m.Label == label
                                                                                 select m).ToList(), RepositoryActions.Select);

            if(!string.IsNullOrEmpty(culture)) {
                return (from l in entries
                        where l.Culture == culture
                        select l).FirstOrDefault();
            }

            return entries.FirstOrDefault();
        }

        /// <summary>
        /// Adds a <see cref="DbMetaLocalizedLabel"/> to the repository.
        /// </summary>
        /// <param name="itemType"></param>
        /// <param name="itemId"></param>
        /// <param name="culture"></param>
        /// <param name="label"></param>
        /// <returns></returns>
        public DbMetaLocalizedLabel AddLocalizedLabel(DbMetaLocalizedLabel.ItemTypes itemType, int itemId, string culture, string label) {
            // With no culture, a label in any culture counts as existing and nothing is inserted.
            // A found label keeps its stored text even when the label argument differs.
            DbMetaLocalizedLabel found = GetLocalizedLabel(itemType, itemId, culture);

            if(found == null) {
                found = new DbMetaLocalizedLabel(itemType, itemId, culture, label);

                Proxy.Connection.Insert(found);
            }

            return found;
        }

        /// <summary>
        /// Removes a <see cref="DbMetaLocalizedLabel"/> from the repository.
        /// </summary>
        /// <param name="label"></param>
        /// <returns></returns>
        public bool RemoveLocalizedLabel(DbMetaLocalizedLabel label) {
            if(label == null) {
                return false;
            }

            // An unsaved label is resolved by item type, text and culture.
            if(label.Id < 1) {
                label = GetLocalizedLabel(label.ItemType, label.Label, label.Culture);
            }

            if(label == null) {
                return false;
            }

            // Only stored rows, with an Id of 1 or more, are deleted.
            if(label.Id < 1) {
                return false;
            }

            return Proxy.Connection.Delete(label) == 1;
        }

        /// <summary>
        /// Creates the database schema required.
        /// </summary>
        public void CreateDatabaseSchema() {
            foreach(Type type in DataBaseTables) {
                TableMapping map = Proxy.Connection.GetMapping(type);

                // Only missing tables are created. Existing tables are left as they are, so
                // properties added to an entity later do not become columns here.
                if(!Proxy.IsExistingTable(map.TableName)) {
                    // ImplicitPK together with AutoIncPK makes a property named Id an
                    // auto-incrementing primary key. The checks in this class that treat an Id
                    // below 1 as unsaved rely on this.
                    Proxy.Connection.CreateTable(type, CreateFlags.ImplicitPK | CreateFlags.AutoIncPK);
                }
            }
        }

        /// <summary>
        /// Removes all data stored.
        /// </summary>
        public void ClearDatabase() {
            foreach(Type type in DataBaseTables) {
                // Rows are removed but the tables remain, and the process-wide timing statistics
                // are not reset.
                Proxy.Connection.DeleteAll(Proxy.Connection.GetMapping(type));
            }
        }

        /// <summary>
        /// Gets the repository action stats for all <see cref="RepositoryActions"/>.
        /// </summary>
        /// <returns></returns>
        public static IDictionary<RepositoryActions, RepositoryActionStats> GetRepositoryActionStats() {
            IDictionary<RepositoryActions, RepositoryActionStats> stats = new Dictionary<RepositoryActions, RepositoryActionStats>();

            // Each entry is copied under its own lock. The four snapshots may therefore come from
            // slightly different moments.
            foreach(KeyValuePair<RepositoryActions, ActionStats> item in ActionStatistics) {
                stats.Add(item.Key, item.Value.ToRepositoryActionStats());
            }

            return stats;
        }

        private T ExecuteRepositoryAction<T>(Func<T> action, RepositoryActions type) {
            Stopwatch sw = Stopwatch.StartNew();

            // If the action throws, the exception propagates before AddAction, so failed calls are
            // not counted.
            T result = action.Invoke();

            sw.Stop();

            // ElapsedMilliseconds is a long. Values above int.MaxValue are clamped so the cast
            // cannot wrap to a negative duration.
            int duration = sw.ElapsedMilliseconds > int.MaxValue ? int.MaxValue : (int)sw.ElapsedMilliseconds;

            ActionStatistics[type].AddAction(duration);

            return result;
        }

        /// <summary>
        /// Initializes a statistics object for all <see cref="RepositoryActions"/>.
        /// </summary>
        /// <returns></returns>
        private static IDictionary<RepositoryActions, ActionStats> InitializeStats() {
            IDictionary<RepositoryActions, ActionStats> stats = new Dictionary<RepositoryActions, ActionStats>();

            // Enum.GetValues keeps the dictionary in step with RepositoryActions, so a new enum
            // member gets its own statistics without further changes.
            foreach(RepositoryActions type in Enum.GetValues(typeof(RepositoryActions))) {
                stats.Add(type, new ActionStats());
            }

            return stats;
        }
    }
}
