using System;

namespace Ixtarex.Engine
{
    /// <summary>
    /// The visibility profile is a list of metrics ordered from the most costful to the least.
    /// </summary>
    public enum VisibilityProfileMode
    {
        /// <summary>
        /// The value provided is a normalized efficiency factor. It goes from 0 to 1.
        /// The exact efficiency is calculated by dividing total rendering cost to total cpu time.
        /// </summary>
        Efficiency,

        /// <summary>
        /// The value provided represents the total rendering time. 
        /// The exact time is calculated by adding the rendering time of each member of the list.
        /// </summary>
        Range,

        /// <summary>
        /// The value provided represents how much percent has a given member gpu rendering time out of total gpu rendering time. 
        /// The average percent of the entire list is SUM(ObjectN / TotalGpuRenderingTime x 100) / Count
        /// </summary>
        Normalized
    }
}
