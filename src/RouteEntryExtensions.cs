/*
 * Converts a RouteEntry into path and option enums and looks it up in RouteMapping, where Map
 * gives ids to entries and Link redirects an id to a partner id. ToRoute and ToGuard cast raw
 * values as they are, while the To*Option methods fall back to a default when a value is not a
 * defined member.
 */
using System;
using System.Linq;
using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions
{
	public static class RouteEntryExtensions
	{
		public static CmaPath.Route ToRoute(this RouteEntry route)
		{
			return new CmaPath.Route((CmaPath.CMhl)route.CMhl, (CmaPath.ACgs)route.ACgs, (CmaPath.Bias)route.Bias);
		}

		public static CmaPath.Guard ToGuard(this RouteEntry route)
		{
			return (CmaPath.Guard)route.Guard;
		}

		public static int GetId(this RouteEntry route)
		{
			// Single throws unless exactly one Map entry equals the route, so a route that is
			// unmapped or mapped twice raises InvalidOperationException.
			return RouteMapping.Map.Single(kvp => (kvp.Value.Equals(route))).Key;
		}

		public static int GetLinkId(this RouteEntry route)
		{
			// GetLinkId, GetLink and IsLinked all go through GetId and so throw in the same cases.
			int id = GetId(route);

			if (RouteMapping.Link.ContainsKey(id))
			{
				return RouteMapping.Link[id];
			}
			else
			{
				// An unlinked id maps to itself, so GetLink then returns the Map entry for the
				// route's own id.
				return id;
			}
		}

		public static RouteEntry GetLink(this RouteEntry route)
		{
			int id = GetLinkId(route);
			return RouteMapping.Map[id];
		}

		public static bool IsLinked(this RouteEntry route)
		{
			int id = GetId(route);
			return RouteMapping.Link.ContainsKey(id);
		}

		public static Ercmaio.CmhlOption ToCmhlOption(this RouteEntry route)
		{
			if (!Enum.IsDefined(typeof(Ercmaio.CmhlOption), route.CMhl))
			{
				return Ercmaio.CmhlOption.None;
			}

			return (Ercmaio.CmhlOption)route.CMhl;
		}

		public static Ercmaio.AcgsOption ToAcgsOption(this RouteEntry route)
		{
			if (!Enum.IsDefined(typeof(Ercmaio.AcgsOption), route.ACgs))
			{
				return Ercmaio.AcgsOption.None;
			}

			return (Ercmaio.AcgsOption)route.ACgs;
		}

		public static Ercmaio.BiasOption ToBiasOption(this RouteEntry route)
		{
			if (!Enum.IsDefined(typeof(Ercmaio.BiasOption), route.Bias))
			{
				return Ercmaio.BiasOption.None;
			}

			return (Ercmaio.BiasOption)route.Bias;
		}

		public static Ercmagrd.GuardOption ToGuardOption( this RouteEntry route )
		{
			if( !Enum.IsDefined( typeof( Ercmagrd.GuardOption ), route.Guard ) )
			{
				// Unlike the other option methods, the fallback here is Connected rather than
				// None.
				return Ercmagrd.GuardOption.Connected;
			}

			return (Ercmagrd.GuardOption)route.Guard;
		}
	}
}
