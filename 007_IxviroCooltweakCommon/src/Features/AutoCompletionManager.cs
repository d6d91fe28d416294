/*
 * Keeps a per-user SQLite store of metadata values and places already entered, and serves them
 * back as auto-completion suggestions. One shared instance is created at type load. Its
 * constructor checks the feature flag, creates the database and schema if they are missing, and
 * only then enables the add and get methods; if setup fails, later calls do nothing or return an
 * empty list. Writers (AddValue, AddLocation and their async wrappers) take the write side of one
 * ReaderWriterLockSlim and Get takes the read side, each waiting up to two seconds and opening a
 * new SQLite connection per call. Get picks a repository query by filter, except for keyword
 * suggestions, which it builds locally by mapping the context's colors to color words through HSV
 * thresholds and a per-instance cache.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ixviro.Core;
using Ixviro.Cooltweak.Common.MetaRepository;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.Web.Requests.V3;
using Ixviro.Core.Exceptions;
using Ixviro.Core.Enums;
using Ixviro.Database.SQLite;
using Ixviro.Media.Metadata.Gps;
using Ixviro.Wpf.Tools;

using System.Windows.Media;
using Ixviro.Web.Social.Nominatim;

namespace Ixviro.Cooltweak.Common.Features
{
    public class AutoCompletionManager
    {
        /// <summary>
        /// Color words offered as keyword suggestions. GetColorKeywords only produces Black, White,
        /// Brown, Red, Orange, Yellow, Green, Cyan, Blue, Purple and Pink, so Gray, BlackAndWhite
        /// and Dark never come out of this class's mapping.
        /// </summary>
        public enum ColorKeywords
        {
            Brown,
            Red,
            Orange,
            Yellow,
            Green,
            Cyan,
            Blue,
            Purple,
            Pink,
            Black,
            Gray,
            White,
            BlackAndWhite,
            Dark
        }

        /// <summary>
        /// Chooses which query Get runs. None, and any value without its own case, falls to the
        /// label search; Suggestions yields results only for keyword contexts.
        /// </summary>
        public enum CompletionFilters
        {
            None,
            DateLastUse,
            UseCount,
            Color,
            Location,
            Suggestions,
        }


        /// <summary>
        /// Only these six fields have a meta type; GetMetaType returns null for every other
        /// CommonMetaFields value.
        /// </summary>
        private static readonly IDictionary<CommonMetaFields, MetaTypes> FieldMappings = new Dictionary<CommonMetaFields, MetaTypes>
                                                                                            {
                                                                                                {CommonMetaFields.Authors,MetaTypes.Authors},
                                                                                                {CommonMetaFields.Copyright,MetaTypes.Copyright},
                                                                                                {CommonMetaFields.Description,MetaTypes.Description},
                                                                                                {CommonMetaFields.Keywords,MetaTypes.Keywords},
                                                                                                {CommonMetaFields.Subject,MetaTypes.Subject},
                                                                                                {CommonMetaFields.Title,MetaTypes.Title},
                                                                                            };

        /// <summary>
        /// One lock guards all database access: writers hold it exclusively and Get shares it.
        /// NoRecursion makes a thread that already holds it throw instead of re-entering.
        /// </summary>
        private readonly ReaderWriterLockSlim MetaCompletionLock = new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);
        private readonly object ColorKeywordsMapLock = new object();
        /// <summary>
        /// Maps each color to its computed keyword list. GetColorKeywords runs in Parallel.ForEach,
        /// so the map is read and written only under ColorKeywordsMapLock. It is never cleared and
        /// gains one entry per distinct color seen.
        /// </summary>
        private readonly IDictionary<Color, IList<ColorKeywords>> ColorKeywordsMap = new Dictionary<Color, IList<ColorKeywords>>();

        /// <summary>
        /// Milliseconds each add or get waits for the lock. When the wait runs out, the value is
        /// dropped or Get returns an empty list, with no error raised.
        /// </summary>
        private static readonly int MetaCompletionLockTimeout = 2000;
        /// <summary>
        /// Static initializers run in declaration order, so FieldMappings and
        /// MetaCompletionLockTimeout above are already set when this constructor call runs.
        /// </summary>
        private static readonly AutoCompletionManager _Instance = new AutoCompletionManager();
        private CultureInfo culture = CultureInfo.CurrentUICulture;

        /// <summary>
        /// Set only by the constructor, once the database exists. It stays false when the feature
        /// flag is off or setup threw.
        /// </summary>
        private bool IsDatabaseEnabled { get; set; }
        /// <summary>
        /// Recomputed on each access as the directory value followed directly by the file name,
        /// with no separator added here.
        /// </summary>
        public string RepositoryDatabase { get { return InstallSettings.GetCurrentLocalUserDirectory(null) + InstallSettings.UserMetadataDatabaseName; } }

        public static AutoCompletionManager Current
        {
            get
            {
                return _Instance;
            }
        }

        /// <summary>
        /// Reports the enabled flag to statistics, then creates the database file and schema when
        /// none is available and reports that creation. The schema is committed before
        /// IsDatabaseEnabled becomes true, so no add or get reaches a database without its schema.
        /// </summary>
        protected AutoCompletionManager()
        {
            if(InstallSettings.IsSQLiteDatabaseEnabled)
            {
                ApplicationStatistics.Update<IStatsSQLiteMetaDbRequestDataV3>((report) =>
                {
                    report.MetaDb.IsDbEnabled = InstallSettings.IsSQLiteDatabaseEnabled;
                });
            }

            if(InstallSettings.IsSQLiteDatabaseEnabled)
            {
                try
                {
                    if(!SQLiteProxy.IsAvailableDatabase(RepositoryDatabase))
                    {
                        SQLiteProxy.CreateDb(RepositoryDatabase);
                        using (SQLiteProxy sqlite = new SQLiteProxy(RepositoryDatabase, false))
                        {
                            (new SQLiteMetaDataRepository(sqlite)).CreateDatabaseSchema();
                            sqlite.CommitTransaction();
                        }
                        ApplicationStatistics.Update<IStatsSQLiteMetaDbRequestDataV3>((report) =>
                        {
                            report.MetaDb.IsDbCreated = true;
                        });
                    }
                    IsDatabaseEnabled = true;
                }
                catch(Exception ex)
                {
                    // A failure while checking or creating the database leaves IsDatabaseEnabled
                    // false. It is only traced, asynchronously and with the path attached, so
                    // exceptions from this setup are not rethrown.
                    WrappedErrorException error = new WrappedErrorException("AutoCompletionManager", "ctor", ex);
                    error.Data.Add("RepositoryDatabase", RepositoryDatabase);
                    ErrorManager.TraceErrorAsync(error, ErrorGravities.High);
                }
            }
        }


        /// <summary>
        /// Language used to tag keyword suggestions from Get. It defaults to the UI culture current
        /// when the instance was built, and assigning null is ignored.
        /// </summary>
        public CultureInfo Culture
        {
            get
            {
                return culture;
            }
            set
            {
                if(value == null)
                {
                    return;
                }
                culture = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is database locked.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is database locked; otherwise, <c>false</c>.
        /// </value>
        public bool IsDatabaseLocked
        {
            // Probes with a zero timeout and returns false only when the read lock can be taken at
            // once, releasing it immediately. It returns true when a writer holds or waits for the
            // lock, and also when the probe throws, for example a LockRecursionException if the
            // calling thread already holds the lock.
            get
            {
                try
                {
                    if(MetaCompletionLock.TryEnterReadLock(0))
                    {
                        try
                        {
                            //Do Nothing
                        }
                        finally
                        {
                            MetaCompletionLock.ExitReadLock();
                        }
                        return false;
                    }
                }
                catch
                {
                }
                return true;
            }
        }

        public MetaTypes? GetMetaType(CommonMetaFields field)
        {
            return IsSupportedProperty(field) ? FieldMappings[field] : (MetaTypes?)null;
        }

        private bool IsSupportedProperty(CommonMetaFields field)
        {
            return FieldMappings.ContainsKey(field);
        }

        /// <summary>
        /// Does nothing when the database is disabled, context is null, value is null or empty, or
        /// the write lock is not obtained within the timeout. Otherwise it opens a new connection,
        /// adds the entry and commits before releasing the lock.
        /// </summary>
        public void AddValue(MetaValueContext context, string value)
        {
            if(IsDatabaseEnabled)
            {
                if (context == null)
                {
                    return;
                }

                if (string.IsNullOrEmpty(value))
                {
                    return;
                }

                if (MetaCompletionLock.TryEnterWriteLock(MetaCompletionLockTimeout))
                {
                    try
                    {
                        using (SQLiteProxy sqlite = new SQLiteProxy(RepositoryDatabase, false))
                        {
                            (new SQLiteMetaDataRepository(sqlite)).AddMetaValueEntry(context, value);

                            sqlite.CommitTransaction();
                        }
                    }
                    finally
                    {
                        // Released in finally, so a throwing insert does not lock out Get and
                        // other writers; the exception itself still reaches the caller.
                        MetaCompletionLock.ExitWriteLock();
                    }
                }
            }
        }

        /// <summary>
        /// Adds each value in turn, each with its own lock and commit, so a failure part way
        /// through leaves the earlier values stored. A null context is passed through, and every
        /// AddValue call then returns early.
        /// </summary>
        public void AddValues(MetaValueContext context, IList<string> values)
        {

            if (values == null)
            {
                return;
            }
            
            if(values.Count == 0)
            {
                return;
            }

            foreach (string value in values)
            {
                AddValue(context, value);
            }
        }

        /// <summary>
        /// Runs AddValues through AsyncManager. The completion callback invokes onAdded when given,
        /// and its bool result is not used here; the work itself returns null as its string result.
        /// </summary>
        public void AddValuesAsync(MetaValueContext context, IList<string> values, Func<bool> onAdded = null)
        {
            AsyncManager.StartAsync<AddAsyncValues, string>(
                (asyncParams) =>
                {
                    AddValues(asyncParams.Context, asyncParams.Values);
                    return null;
                },
                 new AddAsyncValues(context, values),
                 (asyncResults) =>
                 {
                     if (onAdded != null)
                     {
                         onAdded();
                     }
                 }, new AsyncManager.AsyncMethodCallInfo("AutoCompletionManager", "AddValuesAsync"));
        }


        /// <summary>
        /// Bundles both arguments into the single parameter object that StartAsync passes to the
        /// work delegate.
        /// </summary>
        private class AddAsyncValues
        {
            public MetaValueContext Context { get; set; }
            public IList<string> Values { get; set; }

            public AddAsyncValues(MetaValueContext context, IList<string> values)
            {
                Context = context;
                Values = values;
            }
        }

        /// <summary>
        /// Stores a geocoding result as coordinates, plus place names when the result carries an
        /// address. Latitude and longitude are narrowed to float for GeoLocation.
        /// </summary>
        public void AddLocation(NominatimProxy.ApiResult location, CultureInfo culture)
        {
            if(IsDatabaseEnabled)
            {
                if(location == null)
                {
                    return;
                }

                if(culture == null)
                {
                    // A null culture falls back to the current thread's UI culture, not to the
                    // Culture property.
                    culture = Thread.CurrentThread.CurrentUICulture;
                }

                if(MetaCompletionLock.TryEnterWriteLock(MetaCompletionLockTimeout))
                {
                    try
                    {
                        using(SQLiteProxy sqlite = new SQLiteProxy(RepositoryDatabase, false))
                        {
                            SQLiteMetaDataRepository repository = new SQLiteMetaDataRepository(sqlite);
                            GeoLocation geoLocation = new GeoLocation(new GeoLocation.LongitudeLatitude((float)location.lat, (float)location.lon));
                            
                            if(location.address != null)
                            {
                                // City falls back to town, and state to county, when the first is
                                // null or empty. For example, an address with an empty city, town
                                // "A", no state and county "B" is stored as A and B, with its
                                // country code and the culture's two-letter language.
                                repository.AddLocationEntry(geoLocation, string.IsNullOrEmpty(location.address.city) ? location.address.town : location.address.city, string.IsNullOrEmpty(location.address.state) ? location.address.county : location.address.state, location.address.country_code, culture.TwoLetterISOLanguageName);
                            }
                            else
                            {
                                // Without an address, only the coordinates are stored.
                                repository.AddLocationEntry(geoLocation);
                            }
                            sqlite.CommitTransaction();
                        }
                    }
                    finally
                    {
                        MetaCompletionLock.ExitWriteLock();
                    }
                }
            }
        }

        /// <summary>
        /// Follows the same pattern as AddValuesAsync. AddLocation runs through AsyncManager with
        /// its arguments bundled in AddAsyncLocation, and onAdded is invoked from the completion
        /// callback.
        /// </summary>
        public void AddLocationAsync(NominatimProxy.ApiResult location, CultureInfo culture, Func<bool> onAdded = null)
        {
            AsyncManager.StartAsync<AddAsyncLocation, string>(
                (asyncParams) =>
                {
                    AddLocation(asyncParams.Location, asyncParams.Culture);
                    return null;
                },
                 new AddAsyncLocation(location, culture),
                 (asyncResults) =>
                 {
                     if(onAdded != null)
                     {
                         onAdded();
                     }
                 }, new AsyncManager.AsyncMethodCallInfo("AutoCompletionManager", "AddLocationAsync"));
        }

        private class AddAsyncLocation
        {
            public NominatimProxy.ApiResult Location { get; set; }
            public CultureInfo Culture { get; set; }
            
            public AddAsyncLocation(NominatimProxy.ApiResult location, CultureInfo culture)
            {
                Location = location;
                Culture = culture;
            }
        }

        /// <summary>
        /// Returns at most maxCount values and never null. An empty list comes back when context is
        /// null, the lock is busy at the moment of the check, the database is disabled, or the read
        /// lock times out.
        /// </summary>
        public IList<DbMetaValue> Get(MetaValueContext context, CompletionFilters filter, string word = null, IList<string> excludedWords = null, int maxCount = 10)
        {
            IList<DbMetaValue> metaValues = new List<DbMetaValue>();

            // A maxCount below one is raised to one, so 0 or -5 still asks for a single value.
            if(maxCount < 1)
            {
                maxCount = 1;
            }
            
            if(excludedWords == null)
            {
                excludedWords = new List<string>();
            }

            if(context == null)
            {
                return metaValues;
            }

            // Checked before waiting, so a call made while a writer holds or waits for the lock
            // returns at once instead of blocking for up to two seconds.
            if(IsDatabaseLocked)
            {
                return metaValues;
            }

            if(!IsDatabaseEnabled)
            {
                return metaValues;
            }

            if(MetaCompletionLock.TryEnterReadLock(MetaCompletionLockTimeout))
            {
                try
                {
                    // Opened with the one-argument constructor, unlike the writers, and never
                    // committed.
                    using (SQLiteProxy sqlite = new SQLiteProxy(RepositoryDatabase)) 
                    {
                        // This local shadows the culture field and stays null, so each repository
                        // query below receives a null culture.
                        string culture = null;
                        
                        SQLiteMetaDataRepository repository = new SQLiteMetaDataRepository(sqlite);

                        switch (filter)
                        {
                            case CompletionFilters.DateLastUse:
                                // get by date
                                metaValues = repository.GetMetaValueEntriesByDate(context.MetaType, word, excludedWords, culture, maxCount);
                                break;
                            case CompletionFilters.UseCount:
                                // get by use count
                                metaValues = repository.GetMetaValueEntriesByUseCount(context.MetaType, word, excludedWords, culture, maxCount);
                                break;
                            case CompletionFilters.Color:
                                // get by color
                                metaValues = repository.GetMetaValueEntriesByColor(context.MetaType, context.Colors, word, excludedWords, culture, maxCount);
                                break;
                            case CompletionFilters.Location:
                                // get by location
                                metaValues = repository.GetMetaValueEntriesByLocation(context.MetaType, context.Locations, SQLiteMetaDataRepository.DefaultGeoLocationRadius, word, excludedWords, culture, maxCount);
                                break;
                            // Keyword suggestions come from the context's colors, not from the
                            // database; for any other meta type this case breaks with the empty
                            // list.
                            case CompletionFilters.Suggestions:
                                // get custom keyword suggestions

                                if(context.MetaType == MetaTypes.Keywords)
                                {
                                    // Null becomes empty, and an empty word is contained in every
                                    // string, so no name is filtered out by text.
                                    word = word ?? "";

                                    word = word.ToLowerInvariant();

                                    // suggestions based on colors
                                    ICollection<string> keywords;
                                    IList<ColorKeywords> keywordsByColor = GetColorKeywords(context.Colors);
                                    if(keywordsByColor != null)
                                    {
                                        keywords = new List<string>();
                                        
                                        excludedWords = excludedWords ?? new List<string>();

                                        foreach(ColorKeywords colorKeyword in keywordsByColor)
                                        {
                                            // Matching is a case-insensitive substring test on the
                                            // translated name: if Green translates to "Green", the
                                            // word "re" keeps it. The excluded-word and duplicate
                                            // checks compare exact, case-sensitive strings.
                                            string value = Translator.TryGetString(colorKeyword);
                                            if(excludedWords.Contains(value)) { continue; }
                                            if(keywords.Contains(value)) { continue; }
                                            if(!value.ToLowerInvariant().Contains(word)) { continue; }
                                            keywords.Add(value); 
                                        }
                                    }
                                    else
                                    {
                                        keywords = new List<string>();
                                    }
                                    // Names are sorted before Take, so the cut keeps the first
                                    // maxCount in sorted order and hides the timing-dependent
                                    // order from GetColorKeywords. For example, Red, Blue and
                                    // Green with maxCount 2 give Blue and Green.
                                    foreach(string keyword in (keywords.OrderBy((k) => k).Take(maxCount)).ToList())
                                    {
                                        // Tagged with the Culture property's two-letter language,
                                        // not with the null local.
                                        metaValues.Add(new DbMetaValue(MetaTypes.Keywords, keyword, Culture.TwoLetterISOLanguageName));
                                    }
                                    break;
                                }

                                break;
                            default:
                                // get database suggestions
                                metaValues = repository.GetMetaValueEntriesByLabel(context.MetaType, word, excludedWords, culture, maxCount);
                                break;
                        }
                    }
                }
                finally
                {
                    MetaCompletionLock.ExitReadLock();
                }
            }

            // Covers a repository query that returns null, so the result stays non-null.
            return (metaValues)??new List<DbMetaValue>();
        }

        /// <summary>
        /// Returns null for a null or empty list; otherwise it returns the union of keywords for
        /// all colors, without duplicates. Colors are processed in parallel, so the list order
        /// depends on thread timing. The shared list and the cache are touched only under
        /// ColorKeywordsMapLock.
        /// </summary>
        private IList<ColorKeywords> GetColorKeywords(IList<Color> colors)
        {
            if (colors == null) { return null; }
            if(colors.Count == 0) { return null; }

            IList<ColorKeywords> keywords = new List<ColorKeywords>();

            Parallel.ForEach(colors, (color) =>
            {
                lock(ColorKeywordsMapLock)
                {
                    IList<ColorKeywords> semicolors = null;

                    // A cached non-null entry is merged, and the return ends work for this color
                    // only. On a miss, the mapping is computed outside the lock, so two threads
                    // may compute the same color; the later write then stores an equal list.
                    if(ColorKeywordsMap.TryGetValue(color, out semicolors))
                    {
                        if (semicolors != null)
                        {
                            foreach(ColorKeywords semicolor in semicolors)
                            {
                                if(keywords.Contains(semicolor))
                                {
                                    continue;
                                }
                                keywords.Add(semicolor);
                            }
                            return;
                        }
                    }
                }
                    
                // try get if not map
                double hue = 0;
                double saturation = 0;
                double value = 0;

                // The thresholds below treat hue in degrees and saturation and value as fractions
                // from 0 to 1.
                ColorTools.ConvertRgbToHsv(color, out hue, out saturation, out value);

                // map colors

                IList<ColorKeywords> keywordsMap = new List<ColorKeywords>();

                // Order matters: darkness is tested first, then near-white, then hue bands. Hue
                // 20, saturation 0.8 and value 0.4 pass the first two tests and reach the band
                // below 42, where value under 0.6 gives Brown; value 0.7 would give Orange.
                if(value < 0.07)
                {
                    keywordsMap.Add(ColorKeywords.Black);
                }
                else if(value > 0.93 && saturation < 0.05)
                {
                    keywordsMap.Add(ColorKeywords.White);
                }
                else if(hue < 13 || hue > 338)
                {
                    // This red band wraps around 0 degrees, and within it a value below 0.35 reads
                    // as Brown.
                    if(value < 0.35)
                    {
                        keywordsMap.Add(ColorKeywords.Brown);
                    }
                    else
                    {
                        keywordsMap.Add(ColorKeywords.Red);
                    }
                }
                else if(hue < 42)
                {
                    if(value >= 0.6)
                    {
                        keywordsMap.Add(ColorKeywords.Orange);
                    }
                    else
                    {
                        keywordsMap.Add(ColorKeywords.Brown);
                    }
                }
                else if(hue < 70)
                {
                    // Yellows with value below 0.6 are named Green rather than Yellow.
                    if(value >= 0.6)
                    {
                        keywordsMap.Add(ColorKeywords.Yellow);
                    }
                    else
                    {
                        keywordsMap.Add(ColorKeywords.Green);
                    }
                }
                else if(hue < 140)
                {
                    keywordsMap.Add(ColorKeywords.Green);
                }
                else if(hue < 184)
                {
                    keywordsMap.Add(ColorKeywords.Cyan);
                }
                else if(hue < 255)
                {
                    keywordsMap.Add(ColorKeywords.Blue);
                }
                else if(hue < 309)
                {
                    keywordsMap.Add(ColorKeywords.Purple);
                }
                else if(hue < 339)
                {
                    // Only hues from 309 up to 338 reach this band, since higher hues were taken
                    // as red. Bright ones at value 0.85 or more become Pink, for example hue 320
                    // with value 0.9.
                    if(value < 0.85)
                    {
                        keywordsMap.Add(ColorKeywords.Purple);
                    }
                    else
                    {
                        keywordsMap.Add(ColorKeywords.Pink);
                    }
                }

                lock(ColorKeywordsMapLock)
                {
                    foreach (ColorKeywords semicolor in keywordsMap)
                    {
                        if (keywords.Contains(semicolor))
                        {
                            continue;
                        }
                        keywords.Add(semicolor);
                    }

                    // The computed list is cached under the same lock that guards the shared
                    // result, so a later call for this color skips the HSV conversion.
                    ColorKeywordsMap[color] = keywordsMap;
                }
            });
            // Parallel.ForEach has finished every color before this point, so no thread is still
            // writing to the list.
            return keywords;
        }
    }
}
