/*
 * Summarizes one repository action: its run count plus its average, minimum and maximum durations.
 */
namespace Ixviro.Cooltweak.Common.MetaRepository {
    public class RepositoryActionStats {
        public long Count { get; set; }
        public int AverageDuration { get; set; }
        public int MinDuration { get; set; }
        public int MaxDuration { get; set; }
    }
}
