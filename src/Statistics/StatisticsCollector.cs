/*
 * Keeps in-memory counters on one shared instance, starting at zero each run. Each Collect method
 * raises its counter and writes the new total to the Unity log. The returned task is already
 * complete, so awaiting it adds no delay.
 */
using System.Threading.Tasks;
using UnityEngine;

namespace Statistics
{
    /// <summary>
    /// Counts events of this run and logs each new total.
    /// </summary>
    public class StatisticsCollector
    {
        public static StatisticsCollector Instance { get; } = new StatisticsCollector();

        private int _placemarksCreated;
        private int _serverConnectionAbsences;
        private int _siteConnectionAbsences;

        /// <summary>
        /// The count is added, so calls with 3 then 2 log 3 then 5.
        /// </summary>
        public Task CollectPlacemarksCreated(int count) => Log("placemarks created", _placemarksCreated += count);

        /// <summary>
        /// Each call adds one before logging, so the first call logs 1.
        /// </summary>
        public Task CollectServerConnectionAbsence() => Log("server connection absences", ++_serverConnectionAbsences);

        public Task CollectServerSiteConnectionAbsence() => Log("site connection absences", ++_siteConnectionAbsences);

        private static Task Log(string what, int total)
        {
            Debug.Log($"Statistics: {what} {total}");
            return Task.CompletedTask;
        }
    }
}
