/*
 * Function module storing ASU preset items keyed by serial, at most one item per serial. ItemsIO
 * is the read-write array form of the collection for XML serialization, while the indexer is
 * excluded from XML. Add keeps the first item for a serial and ignores later ones.
 */
using Ag = Agilent.B1500.Instrumentation.Models.TalroBex;
using Spa = Agilent.B1500.Instrumentation.Models.Spa;
using Generic = Agilent.B1500.Instrumentation.Models.Generic;
namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions
{
	using System;
	using System.Collections;
	using System.Runtime.InteropServices;
	using Agilent.B1500.Library;
	using Agilent.B1500.Library.ServiceInterface;
	using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
	using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives;
	using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;
	using Agilent.B1500.Instrumentation.Models.TalroBex.Functions.ServiceInterface;

	[FunctionModule(typeof(CodeModule), typeof(DataModule), typeof(Library.ServiceInterface.PrivateProfile),
		ModificationControl = false)]
	[Guid("48B71A99-499D-4240-8952-0D6673C9F480")]
	[System.Xml.Serialization.XmlRoot("AsuPreset",
		Namespace = "Agilent.B1500.Instrumentation.Models.TalroBex.Functions")]
	public class AsuPreset
		: FunctionModule
	{
		/// <summary>
		/// Keys are the trimmed AsuSerial values at insertion time; changing an item's serial
		/// afterwards leaves it under its old key.
		/// </summary>
		private Hashtable map;
		public AsuPreset()
		{
			map = new Hashtable();
		}

		public AsuPresetItem[] ItemsIO
		{
			get
			{
				return ToArray();
			}
			set
			{
				// A fresh table is built before map is replaced, so a duplicate serial makes
				// Hashtable.Add throw and leaves the current map intact.
				Throw.ForNullItem(value);
				Hashtable newMap = new Hashtable();
				foreach (AsuPresetItem item in value)
				{
					newMap.Add(item.AsuSerial, item);
				}
				map = newMap;
			}
		}

		public int Count
		{
			get
			{
				return map.Count;
			}
		}

		[System.Xml.Serialization.XmlIgnore]
		public AsuPresetItem this[string serial]
		{
			get
			{
				// An unknown serial yields null instead of throwing; callers test for null.
				if (!map.ContainsKey(serial))
				{
					return null;
				}
				return (AsuPresetItem)map[serial];
			}
		}

		public void Add(AsuPresetItem item)
		{
			Throw.ForNull(item);
			if (map.ContainsKey(item.AsuSerial))
			{
				return;
			}
			map.Add(item.AsuSerial, item);
		}

		public void Remove(AsuPresetItem item)
		{
			if (item == null)
			{
				return;
			}
			map.Remove(item.AsuSerial);
		}

		public void Clear()
		{
			map.Clear();
		}

		public AsuPresetItem[] ToArray()
		{
			// Order follows Hashtable enumeration, not insertion order.
			AsuPresetItem[] items = new AsuPresetItem[map.Values.Count];
			map.Values.CopyTo(items, 0);
			return items;
		}
	}
}
