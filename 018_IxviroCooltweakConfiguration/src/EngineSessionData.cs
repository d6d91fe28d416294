/*
 * Records when a session was created, turns that moment into a tick-count string passed through
 * ApplicationManager serialization, and reports the whole minutes elapsed since then. If a string
 * cannot be restored, the creation date becomes MinValue, which GetTimeDelta reports as zero.
 */
using System;
using Ixviro.Cooltweak.Configuration.Tools;

namespace Ixviro.Cooltweak.Configuration
{
    public class EngineSessionData
    {
        public DateTime CreationDate { get; protected set; }

        public EngineSessionData()
        {
            CreationDate = DateTime.Now;
        }

        /// <summary>
        /// Any exception while deserializing or parsing the ticks sets CreationDate to MinValue, so
        /// GetTimeDelta returns 0 for an unreadable string instead of throwing.
        /// </summary>
        public EngineSessionData(String data)
            : this()
        {
            try
            {
                CreationDate = new DateTime(long.Parse(ApplicationManager.DeserializeData(data, true)));
            }
            catch
            {
                CreationDate = DateTime.MinValue;
            }
        }

        public int GetTimeDelta()
        {
            if (CreationDate == DateTime.MinValue) return 0;
            if (CreationDate == DateTime.MaxValue) return int.MaxValue;

            var now = DateTime.Now;
            var timeSpan = now.Subtract(CreationDate);

            // The cast truncates toward zero, so 90.7 elapsed minutes gives 90, and a CreationDate
            // later than now gives a negative count.
            return (int) timeSpan.TotalMinutes;
        }

        public override string ToString()
        {
            return ApplicationManager.SerializeData(CreationDate.Ticks.ToString(), true);
        }
    }

}
