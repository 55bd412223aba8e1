using System.Collections.Generic;

namespace Force
{
    /// <summary>
    /// Is using for loading progress bar when world is loading
    /// </summary>
    public class ContentLoadStatistics
    {
        public Dictionary<string, int> TotalToLoad = new Dictionary<string, int>();
        public Dictionary<string, int> CurrentLoad = new Dictionary<string, int>();

        /// <summary>
        /// Percentage of the summed loaded counts against the summed totals, truncated; e.g. 3 of 8
        /// gives 37.
        /// </summary>
        public int GetTotalProgress()
        {
            int totalCount=0;
            int loadedCount=0;
            foreach (KeyValuePair<string, int> entry in TotalToLoad)
            {
                totalCount += entry.Value;
            }
            foreach (KeyValuePair<string, int> entry in CurrentLoad)
            {
                loadedCount += entry.Value;
            }
            // With nothing counted yet there is no progress to show.
            if (totalCount == 0)
                return 0;
            return (int)(((float)loadedCount / totalCount)*100.0f);
        }
    }
}
