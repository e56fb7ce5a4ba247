/*
 * Holds an immutable snapshot of per-reference measurement conditions and the routes they apply
 * to, and estimates the total run time.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions
{
    public sealed class MeasurementCondition
    {
        private readonly ICollection<DataMeasurementCondition> items;
        private readonly ICollection<RouteEntry> routes;

        public MeasurementCondition(
            IEnumerable<DataMeasurementCondition> items,
            IEnumerable<RouteEntry> routes)
        {
            // Both inputs are copied into arrays, so later changes to the caller's sequences do
            // not show through.
            this.items = new ReadOnlyCollection<DataMeasurementCondition>(
                Verify.NotNull(items).ToArray());
            this.routes = new ReadOnlyCollection<RouteEntry>(
                Verify.NotNull(routes).ToArray());
        }

        public ICollection<DataMeasurementCondition> Items { get { return items; } }
        public ICollection<RouteEntry> Routes { get { return routes; } }

        public TimeSpan EstimateTime()
        {
            // Every item is run once per route: two items of 10 s each and three routes give 60 s.
            return TimeSpan.FromSeconds(
                items.Sum(item => item.EstimatedTime.TotalSeconds * routes.Count));
        }
    }
}
