/*
 * Builds two fixed lookup tables the first time each is read. Map keys route entry numbers to
 * RouteEntry values, each combining one CMhl, ACgs, Bias and Guard setting. Link keys some entry
 * numbers to another entry number. The two tables are built independently, but every key and value
 * now in Link is also a key in Map. Routes reads Map, so enumerating it also builds Map.
 */
using System.Collections.Generic;
using System.Linq;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.CmaPath;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions
{
	/// <summary>
	/// Static class providing knowledge of the Route mapping.
	/// </summary>
	/// <remarks>
	/// The function to generate the map is completed manual.
	/// Therefore, the contents have not been overwritten by current generated code.
	/// </remarks>
	internal
	static class RouteMapping
	{
		private static IDictionary<int, RouteEntry> map;
		/// <summary>
		/// Hardcoded route map (i.e. detachment of a switch device from a route entry).
		/// </summary>
		/// <remarks>
		/// <para>
		/// GENERATOR: If the mapping should be changed,
		/// simply add/delete corresponding items in this collection. 
		/// </para>
		/// </remarks>
		public static IDictionary<int, RouteEntry> Map
		{
			// The first read fills the field and later reads return the same dictionary instance.
			// Because it is returned as a mutable IDictionary, any caller's Add or Remove is seen
			// by every later reader.
			get { return map ?? (map = CreateMap()); }
		}

		private static IDictionary<int, RouteEntry> CreateMap()
		{
			// Entries are set through the indexer rather than Add, so a repeated key silently
			// replaces the earlier entry instead of throwing.
			var map = new Dictionary<int, RouteEntry>();

			#region Add all logical routes to route map
			// Entries come in pairs that differ only in Guard, with Guard1 on the odd key and
			// Guard2 on the next even key; for example, 0x01 and 0x02 share CMhl.HplKplHpr,
			// ACgs.GndSw and Bias.HplLpr.
			map[0x01] = new RouteEntry(CMhl.HplKplHpr,	ACgs.GndSw,		Bias.HplLpr,	Guard.Guard1);
			map[0x02] = new RouteEntry(CMhl.HplKplHpr,	ACgs.GndSw,		Bias.HplLpr,	Guard.Guard2);
			map[0x03] = new RouteEntry(CMhl.HplKplHpr,	ACgs.GndSw,		Bias.HplMpr,	Guard.Guard1);
			map[0x04] = new RouteEntry(CMhl.HplKplHpr,	ACgs.GndSw,		Bias.HplMpr,	Guard.Guard2);

			map[0x05] = new RouteEntry(CMhl.HprKpr,		ACgs.Disconnect,Bias.Bias1,		Guard.Guard1);
			map[0x06] = new RouteEntry(CMhl.HprKpr,		ACgs.Disconnect,Bias.Bias1,		Guard.Guard2);
			map[0x07] = new RouteEntry(CMhl.HprKpr,		ACgs.Disconnect,Bias.HplMpr,	Guard.Guard1);
			map[0x08] = new RouteEntry(CMhl.HprKpr,		ACgs.Disconnect,Bias.HplMpr,	Guard.Guard2);

			map[0x09] = new RouteEntry(CMhl.HcKc,		ACgs.Connect,	Bias.Bias1,		Guard.Guard1);
			map[0x0A] = new RouteEntry(CMhl.HcKc,		ACgs.Connect,	Bias.Bias1,		Guard.Guard2);
			map[0x0B] = new RouteEntry(CMhl.HcKc,		ACgs.Connect,	Bias.HplMpr,	Guard.Guard1);
			map[0x0C] = new RouteEntry(CMhl.HcKc,		ACgs.Connect,	Bias.HplMpr,	Guard.Guard2);

			map[0x0D] = new RouteEntry(CMhl.HplKplHpr,	ACgs.HcKc,		Bias.HplLpr,	Guard.Guard1);
			map[0x0E] = new RouteEntry(CMhl.HplKplHpr,	ACgs.HcKc,		Bias.HplLpr,	Guard.Guard2);
			map[0x0F] = new RouteEntry(CMhl.HplKplHpr,	ACgs.HcKc,		Bias.HplMpr,	Guard.Guard1);
			map[0x10] = new RouteEntry(CMhl.HplKplHpr,	ACgs.HcKc,		Bias.HplMpr,	Guard.Guard2);

			map[0x11] = new RouteEntry(CMhl.Hcl_Kcl,	ACgs.HgKg,		Bias.Bias1,		Guard.Guard1);
			map[0x12] = new RouteEntry(CMhl.Hcl_Kcl,	ACgs.HgKg,		Bias.Bias1,		Guard.Guard2);
			map[0x13] = new RouteEntry(CMhl.Hcl_Kcl,	ACgs.HgrKgr,	Bias.HplMpr,	Guard.Guard1);
			map[0x14] = new RouteEntry(CMhl.Hcl_Kcl,	ACgs.HgrKgr,	Bias.HplMpr,	Guard.Guard2);

			map[0x15] = new RouteEntry(CMhl.Hcl_Kcl,		ACgs.HgKg,		Bias.HprKpr,		Guard.Guard1);
			map[0x16] = new RouteEntry(CMhl.Hcl_Kcl,		ACgs.HgKg,		Bias.HprKpr,		Guard.Guard2);
			map[0x17] = new RouteEntry(CMhl.Hcl_Kcl,		ACgs.HgrKgr,	Bias.HprLpr,		Guard.Guard1);
			map[0x18] = new RouteEntry(CMhl.Hcl_Kcl,		ACgs.HgrKgr,	Bias.HprLpr,		Guard.Guard2);
			map[0x19] = new RouteEntry(CMhl.Hcl_Kcl,		ACgs.Disconnect,Bias.Hcl_Kcl,		Guard.Guard1);
			map[0x1A] = new RouteEntry(CMhl.Hcl_Kcl,		ACgs.Disconnect,Bias.Hcl_Kcl,		Guard.Guard2);

			map[0x1B] = new RouteEntry(CMhl.HcKc,		ACgs.Connect,	Bias.HprKpr,		Guard.Guard1);
			map[0x1C] = new RouteEntry(CMhl.HcKc,		ACgs.Connect,	Bias.HprKpr,		Guard.Guard2);
			map[0x1D] = new RouteEntry(CMhl.HcKc,		ACgs.Connect,	Bias.HprLpr,		Guard.Guard1);
			map[0x1E] = new RouteEntry(CMhl.HcKc,		ACgs.Connect,	Bias.HprLpr,		Guard.Guard2);
			map[0x1F] = new RouteEntry(CMhl.HcKc,		ACgs.Disconnect,Bias.HcKc,			Guard.Guard1);
			map[0x20] = new RouteEntry(CMhl.HcKc,		ACgs.Disconnect,Bias.HcKc,			Guard.Guard2);

			// Keys 0x21 and 0x22 are not defined, so Map[0x21] throws KeyNotFoundException;
			// callers that might pass such a number need TryGetValue or ContainsKey.
			map[0x23] = new RouteEntry(CMhl.HplKplHpr,	ACgs.HplKpl,	Bias.HclLpr,	Guard.Guard1);
			map[0x24] = new RouteEntry(CMhl.HplKplHpr,	ACgs.HplKpl,	Bias.HclLpr,	Guard.Guard2);
			map[0x25] = new RouteEntry(CMhl.HplKplHpr,	ACgs.Disconnect,Bias.Lpr,		Guard.Guard1);
			map[0x26] = new RouteEntry(CMhl.HplKplHpr,	ACgs.Disconnect,Bias.Lpr,		Guard.Guard2);
			map[0x27] = new RouteEntry(CMhl.HplKplHpr,	ACgs.HplKpl,	Bias.HclMpr,	Guard.Guard1);
			map[0x28] = new RouteEntry(CMhl.HplKplHpr,	ACgs.HplKpl,	Bias.HclMpr,	Guard.Guard2);
			map[0x29] = new RouteEntry(CMhl.HplKplHpr,	ACgs.Disconnect,Bias.Mpr,		Guard.Guard1);
			map[0x2A] = new RouteEntry(CMhl.HplKplHpr,	ACgs.Disconnect,Bias.Mpr,		Guard.Guard2);

			// Only Guard1 variants exist here, so 0x2C and 0x2E are absent from the map.
			map[0x2B] = new RouteEntry(CMhl.HclKplHpr,	ACgs.Disconnect,Bias.HclLpr,	Guard.Guard1);
			map[0x2D] = new RouteEntry(CMhl.HclKplHpr,	ACgs.Disconnect,Bias.HclMpr,	Guard.Guard1);

			map[0x2F] = new RouteEntry(CMhl.HclHcl,		ACgs.Disconnect,Bias.HclHcl,	Guard.Guard1);
			#endregion
			// Returns a copy, so the cached dictionary is a separate instance from the local one
			// that was filled.
			return new Dictionary<int, RouteEntry>(map);
		}



		private static IDictionary<int, int> link;
		/// <summary>
		/// Hardcoded route link map (i.e. attachment of one switch device to another in a route entry).
		/// </summary>
		/// <remarks>
		/// <para>
		/// Key: number of routeEntry
		/// Value: number of routeEntry to which the entry's outputs must be connected.
		/// </para>
		/// </remarks>
		public static IDictionary<int, int> Link
		{
			get { return link ?? (link = CreateLink()); }
		}

		private static IDictionary<int, int> CreateLink()
		{
			var link = new Dictionary<int, int>();

			#region Add all route links to link map
			// Most links point a Guard2 entry at its Guard1 partner with identical other settings;
			// for example, 0x06 links to 0x05.
			link[0x06] = 0x05;
			link[0x08] = 0x07;
			link[0x0A] = 0x09;
			link[0x0C] = 0x0B;
			link[0x0E] = 0x0D;
			link[0x10] = 0x0F;

			// Several keys may share one target; here 0x11, 0x12 and 0x14 all lead to 0x13, while
			// 0x13 itself has no link.
			link[0x11] = 0x13;
			link[0x12] = 0x13;
			link[0x14] = 0x13;

			// 0x17 links to 0x15 even though their Bias values differ (HprLpr and HprKpr).
			link[0x16] = 0x15;
			link[0x17] = 0x15;
			link[0x18] = 0x15;

			link[0x1A] = 0x19;
			link[0x1C] = 0x1B;
			link[0x1E] = 0x1D;
			link[0x20] = 0x1F;
			// These links cross groups: 0x23 and 0x24 lead to 0x0D, whose ACgs and Bias differ
			// from theirs.
			link[0x23] = 0x0D;
			link[0x24] = 0x0D;
			link[0x26] = 0x25;
			link[0x27] = 0x0F;
			link[0x28] = 0x0F;
			link[0x2A] = 0x29;

			#endregion
			// A copy is returned, matching CreateMap, so the cached table is a separate instance
			// from the local one.
			return new Dictionary<int, int>(link);
		}

		public static IEnumerable<RouteEntry> Routes { get {
				// The sort is deferred, so each enumeration re-sorts Map's current contents in
				// ascending key order, starting at 0x01 and skipping the undefined numbers.
				return Map.OrderBy(kvp => kvp.Key).Select(kvp => kvp.Value);
		} }
	}
}
