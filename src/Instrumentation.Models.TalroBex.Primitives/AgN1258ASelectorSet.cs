/*
 * Keeps the N1258A selectors in the order they were added and hands them out by index.
 */
using System.Collections.Generic;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    public class AgN1258ASelectorSet : IAgN1258ASelectorSet
    {
        private List<AgN1258ASelector> selectors = new List<AgN1258ASelector>();

        public int Count => selectors.Count;
        /// <summary>
        /// Throws ArgumentOutOfRangeException for an index outside 0 to Count - 1.
        /// </summary>
        public AgN1258ASelector this[int index] => selectors[index];

        public void Add(AgN1258ASelector selector) => selectors.Add(selector);
    }
}
