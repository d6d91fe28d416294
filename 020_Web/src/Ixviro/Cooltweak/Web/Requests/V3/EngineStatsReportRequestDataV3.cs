/*
 * V3 engine report built from three section objects: engine data, saved accounts and output
 * options. All three hang off the shared base, are created by the constructor, and can be replaced
 * only from this class or a subclass.
 */
using System;

using Ixviro.Cooltweak.Web.Requests.V3;

namespace Ixviro.Cooltweak.Web.Requests.V3
{
    [Serializable]
    public class EngineStatsReportRequestDataV3 : StatsReportRequestDataV3, Web.Requests.V3.IStatsOutputOptionsRequestDataV3, Web.Requests.V3.IStatsSavedAccountsRequestDataV3, Web.Requests.V3.IStatsEngineRequestDataV3
    {
        public Web.Requests.V3.StatsEngineRequestDataV3 Engine { get; protected set; }
        public Web.Requests.V3.StatsSavedAccountsRequestDataV3 SavedAccounts { get; protected set; }
        public Web.Requests.V3.StatsOutputOptionsRequestDataV3 OutputOptions { get; protected set; }

        public EngineStatsReportRequestDataV3()
        {
            // Runs after the base constructor, so it relies on the inherited Application object
            // already existing. If that object is null, this line throws.
            Application.Name = "Cooltweak for Engine";

            Engine = new StatsEngineRequestDataV3();
            SavedAccounts = new StatsSavedAccountsRequestDataV3();
            OutputOptions = new StatsOutputOptionsRequestDataV3();
        }
    }
}
