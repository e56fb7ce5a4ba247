/*
 * Groups the instrument's resource descriptors by module slot, making one mounting item for each
 * slot that has any. It then counts items that are mounted and items whose unit reports a serial
 * but is not mounted. The constructor does all of the grouping once, so later calls only read the
 * item list, and SetUp leaves that list untouched.
 */
using System;
using System.Collections;

using Agilent.B1500.DataModels;

using Cmd = Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;
using Config = Agilent.B1500.Instrumentation.Models.TalroBex.Primitives;
using SvcItfc = Agilent.B1500.Instrumentation.Models.TalroBex.Functions.ServiceInterface;
using Dscrs = Agilent.B1500.Instrumentation.Models.Generic.Primitives;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions
{
	public class AsuMounting : Config.Setup, SvcItfc.IAsuMounting
	{
		public AsuMounting(Config.ISetupContext context)
			: base(context)
		{
			items = new ArrayList();

			// Slots are visited in the order Enumerate yields them, so the item at index n is the
			// nth occupied slot, not slot n.
			foreach (Cmd.ModuleSlot slot in Cmd.ModuleSlot.Enumerate())
			{
				Dscrs.ServiceInterface.IResourceDescriptorSet dscrs = GetResourceDescriptorsFromSlot(context, slot);
				if (dscrs.Count == 0)
				{
					continue;
				} //if

				SvcItfc.IAsuMountingItem item;
				if (dscrs.Count == 1)
				{
					item = new AsuMountingItem(context, dscrs[0]);
				}
				else
				{
					// A slot with several descriptors keeps the first one as its main descriptor
					// and also gets a combined one. For example, descriptors printing as A and B
					// give a descriptor named "A,B".
					item = new AsuMountingItem(context, dscrs[0], Concatenate(dscrs));
				}//if

				items.Add(item);
			} //foreach
		}//ctor

	// IAsuMounting implementation
		public int MountedCount
		{
			get
			{
				int _mounted = 0;

				foreach (AsuMountingItem item in items)
				{
					if (item.AsuMounted)
					{
						++_mounted;
					} //if
				} //foreach

				return _mounted;
			}
		}//MountedCount

		public int UnmountedCount
		{
			get
			{
				int unmnt = 0;
				foreach (AsuMountingItem item in items)
				{
					// Mounted items are counted in MountedCount whatever their serial, so an item
					// with an empty serial that is not mounted is in neither count.
					if (item.AsuSerialOnSmu.Length > 0 && !item.AsuMounted)
					{
						unmnt++;
					} //if
				} //foreach

				return unmnt;
			}
		}//UnmountedCount

		public int Count
		{
			get
			{
				return items.Count;
			}
		}//Count

		/// <summary>
		/// The interface indexer forwards to the typed one. An index outside 0..Count-1 makes
		/// ArrayList throw ArgumentOutOfRangeException.
		/// </summary>
		SvcItfc.IAsuMountingItem SvcItfc.IAsuMounting.this[int index]
		{
			get
			{
				return this[index];
			}
		}//SvcItfc.IAsuMounting.this

		public AsuMountingItem this[int index]
		{
			get
			{
				return (AsuMountingItem)items[index];
			}
		}//AsuMountingItem.this

		public override void SetUp()
		{
			//「今回接続するAsuの情報」と「今までに接続した情報」のいずれも、
			//表示する情報に使用するということが判明し、
			//今回のSetUpでは「今までに接続している」と保存しているものを使用することにした。
			//ここで保存しているものを、Asuの物理的な有無に合わせて更新するほどのことはない。
		}//SetUp

		public AsuMountingItem FindByAsuSerial(string serial)
		{
			foreach (AsuMountingItem item in items)
			{
				// Returns the first item whose serial is equal by string equality, or null when
				// none matches.
				if (item.AsuSerial == serial)
				{
					return item;
				}//if
			}//foreach

			return null;
		}//FindByAsuSerial

	// private members
		private static Dscrs.ServiceInterface.IResourceDescriptorSet GetResourceDescriptorsFromSlot(Config.ISetupContext context, Cmd.ModuleSlot slot)
		{
			Dscrs.ServiceInterface.ResourceDescriptorSet result = new Dscrs.ServiceInterface.ResourceDescriptorSet();

			// Every descriptor in the map is scanned once per slot and map order is kept, so
			// dscrs[0] in the constructor is the first one the map lists for that slot.
			Dscrs.ServiceInterface.ResourceDescriptorSet source = context.Configuration.MasklessMap.GetResourceDescriptors();
			for (int i = 0; i < source.Count; ++i)
			{
				if (context.Configuration.MasklessMap[source[i]].Slot.Equals(slot))
				{
					result.Add(source[i]);
				}//if
			}//for

			return result;
		}//GetResourceDescriptorsFromSlot

		private static IDescriptor Concatenate(Dscrs.ServiceInterface.IResourceDescriptorSet set)
		{
			ArrayList nameList = new ArrayList();
			for (int i = 0; i < set.Count; ++i)
			{
				nameList.Add(set[i].ToString());
			}//for

			// ToArray(typeof(string)) gives the string[] that Join needs, and the names are joined
			// with commas and no spaces.
			return new Descriptor(String.Join(",", (string[])nameList.ToArray(typeof(string))));
		}//Concatenate

		private ArrayList items;
	} //class AsuMounting
}//namespace
