/*
 * V3 menu editor report assembled from four section objects: menu editor UI, preferences box,
 * about box and saved accounts. All four are created in the constructor and exposed with protected
 * setters. Outside code can fill in their contents but cannot replace the objects.
 */
using System;

using Ixviro.Cooltweak.Web.Requests.V3;

namespace Ixviro.Cooltweak.Web.Requests.V3
{
    [Serializable]
    public class MenuEditorStatsReportRequestDataV3 : StatsReportRequestDataV3, Web.Requests.V3.IStatsSavedAccountsRequestDataV3, Web.Requests.V3.IStatsAboutBoxRequestDataV3, Web.Requests.V3.IStatsMenuEditorUIRequestDataV3, Web.Requests.V3.IStatsPreferencesBoxRequestDataV3
    {
        public Web.Requests.V3.StatsMenuEditorUIRequestDataV3 MenuEditor { get; protected set; }
        public Web.Requests.V3.StatsPreferencesBoxRequestDataV3 PreferencesBox { get; protected set; }
        public Web.Requests.V3.StatsAboutBoxRequestDataV3 AboutBox { get; protected set; }
        public Web.Requests.V3.StatsSavedAccountsRequestDataV3 SavedAccounts { get; protected set; }

        public MenuEditorStatsReportRequestDataV3()
        {
            // Depends on the base constructor having already created Application, because this
            // line sets a property on it.
            Application.Name = "Cooltweak for MenuEditor";

            MenuEditor = new StatsMenuEditorUIRequestDataV3();
            PreferencesBox = new StatsPreferencesBoxRequestDataV3();
            AboutBox = new StatsAboutBoxRequestDataV3();
            SavedAccounts = new StatsSavedAccountsRequestDataV3();
        }
    }
}
