/*
 * Extends the V2 operator statistics with counts of success, warning and error results and a
 * per-code error tally. AddErrorCode is the way to fill the tally, so that each distinct code maps
 * to the number of times it was reported.
 */
using System;
using System.Collections.Generic;
using Ixviro.Cooltweak.Web.Requests.V2;

namespace Ixviro.Cooltweak.Web.Requests.V3
{
    [Serializable]
    public class StatsOperatorDataV3 : StatsOperatorDataV2
    {
        public Int32 ProcessSuccessCount { get; set; }
        public Int32 ProcessWarningCount { get; set; }
        public Int32 ProcessErrorCount { get; set; }
        public IDictionary<String, Int32> ErrorCodes { get; set; }

        public StatsOperatorDataV3()
        {
            this.ErrorCodes = new Dictionary<String, Int32>();
        }

        /// <summary>
        /// Empty codes are ignored. A new code starts at 1 and each later report increments it, so
        /// "E1", "E1", "E2" produce {E1: 2, E2: 1}.
        /// </summary>
        public void AddErrorCode(String code)
        {
            if (String.IsNullOrEmpty(code))
                return;

            if (this.ErrorCodes == null)
                this.ErrorCodes = new Dictionary<String, Int32>();

            if (!this.ErrorCodes.ContainsKey(code))
            {
                this.ErrorCodes.Add(code, 1);
                return;
            }

            this.ErrorCodes[code]++;
        }
    }
}
