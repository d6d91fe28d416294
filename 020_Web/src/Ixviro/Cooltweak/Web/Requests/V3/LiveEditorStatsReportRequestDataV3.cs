/*
 * V3 live editor report made of six section objects: editor UI, preferences box, about box,
 * metadata database, saved accounts and geo map dialog. The constructor builds each section before
 * naming the application, so callers can set values such as GeoMap.SearchCount at once. Protected
 * setters stop outside code from swapping a section for another object.
 */
using System;

using Ixviro.Cooltweak.Web.Requests.V3;

namespace Ixviro.Cooltweak.Web.Requests.V3
{
    [Serializable]
    public class LiveEditorStatsReportRequestDataV3 : StatsReportRequestDataV3, Web.Requests.V3.IStatsGeoMapUIRequestDataV3, Web.Requests.V3.IStatsSavedAccountsRequestDataV3, Web.Requests.V3.IStatsSQLiteMetaDbRequestDataV3, Web.Requests.V3.IStatsAboutBoxRequestDataV3, Web.Requests.V3.IStatsLiveEditorUIRequestDataV3, Web.Requests.V3.IStatsPreferencesBoxRequestDataV3
    {
        public Web.Requests.V3.StatsLiveEditorUIRequestDataV3 LiveEditor { get; protected set; }
        public Web.Requests.V3.StatsPreferencesBoxRequestDataV3 PreferencesBox { get; protected set; }
        public Web.Requests.V3.StatsAboutBoxRequestDataV3 AboutBox { get; protected set; }
        public Web.Requests.V3.StatsSQLiteMetaDbRequestDataV3 MetaDb { get; protected set; }
        public Web.Requests.V3.StatsSavedAccountsRequestDataV3 SavedAccounts { get; protected set; }
        public Web.Requests.V3.StatsGeoMapUIRequestDataV3 GeoMap { get; protected set; }

        public LiveEditorStatsReportRequestDataV3()
        {
            // Each section starts with default values; for example, the about box and geo map
            // IsOpen flags are false and every geo map counter is zero.
            LiveEditor = new StatsLiveEditorUIRequestDataV3();
            PreferencesBox = new StatsPreferencesBoxRequestDataV3();
            AboutBox = new StatsAboutBoxRequestDataV3();
            MetaDb = new StatsSQLiteMetaDbRequestDataV3();
            SavedAccounts = new StatsSavedAccountsRequestDataV3();
            GeoMap = new StatsGeoMapUIRequestDataV3();

            Application.Name = "Cooltweak for LiveEditor";
        }
    }
}
