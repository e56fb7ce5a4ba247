/*
 * Holds the ordered list of standby channel assignments as a library function module that can be
 * serialized to XML. The control walks it by index, calls Verify before switching, and uses Add,
 * Remove and FindAssignmentFor to realign it with the configured SMUs.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using Agilent.B1500.Library;
using Agilent.B1500.Library.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions
{
	[Library.FunctionModule(typeof(CodeModule), typeof(DataModule),
		typeof(PrivateProfile), ModificationControl = false)]
	[Guid("4C719480-3926-4ee8-A384-E2FF3C64CE1E")]
	[XmlRoot("StandbyChannelDefinition",
		 Namespace="Agilent.B1500.Instrumentation.Models.TalroBex.Functions")]

	public class StandbyChannelDefinition : FunctionModule, IStandbyChannelDefinition
	{
		private ArrayList			assignments;


		public StandbyChannelDefinition() : base()
		{
			this.assignments = new ArrayList();
		}

		/// <summary>
		/// The getter returns a new array, so changing that array does not alter the list; the
		/// setter rejects null and copies the given elements into a new list.
		/// </summary>
		public StandbyChannelAssignment[] Assignments
		{
			get
			{
				return (StandbyChannelAssignment[])
					this.assignments.ToArray(typeof(StandbyChannelAssignment));
			}
			set
			{
				Throw.ForNull(value);
				this.assignments = new ArrayList(value);
			}
		}
		public int Count
		{
			get { return this.assignments.Count; }
		}
		Spa.Functions.ServiceInterface.IStandbyChannelAssignment
			Spa.Functions.ServiceInterface.IStandbyChannelDefinition.this[ int index ]
		{
			get { return this.GetAssignmentAt(index); }
		}
		public StandbyChannelAssignment this[ int index ]
		{
			get { return this.GetAssignmentAt(index); }
		}

		/// <summary>
		/// Appends a new, empty assignment and returns it so the caller can set its Unit.
		/// </summary>
		public StandbyChannelAssignment Add()
		{
			StandbyChannelAssignment assignment = new StandbyChannelAssignment();
            int index = this.assignments.Add(assignment);
			return (StandbyChannelAssignment)this.assignments[index];
		}
		/// <summary>
		/// Removes the first equal item; an item that is not present is ignored.
		/// </summary>
		public void Remove(Spa.Functions.ServiceInterface.IStandbyChannelAssignment item)
		{
			this.assignments.Remove(item);
		}
		/// <summary>
		/// An unknown item throws ArgumentException, which also ensures Count is nonzero in
		/// CirculateIndex. The item is taken out and then inserted at the wrapped target: with four
		/// items, index 3 and step 1 give target 0.
		/// </summary>
		public int Move(Spa.Functions.ServiceInterface.IStandbyChannelAssignment item, int step)
		{
			int index = this.assignments.IndexOf(item);

			if (index < 0)
			{
				throw new ArgumentException();
			}

			int target = this.CirculateIndex(index + step);
			object moved = this.assignments[index];
			this.assignments.RemoveAt(index);
			this.assignments.Insert(target, moved);
			return target;
		}
		/// <summary>
		/// Duplicate units throw before any assignment is checked on its own.
		/// </summary>
		public void Verify()
		{
			this.AssertChannelUniqueness();

			for (int i = 0; i < this.assignments.Count; i++)
			{
				StandbyChannelAssignment assignment
					= (StandbyChannelAssignment)this.assignments[i];
				assignment.Verify();
			}
		}
		/// <summary>
		/// Returns the first assignment whose Unit equals the given unit, or null if none does.
		/// </summary>
		public StandbyChannelAssignment FindAssignmentFor(SmuDescriptor unit)
		{
			for (int i = 0; i < this.assignments.Count; i++)
			{
				StandbyChannelAssignment assignment
					= (StandbyChannelAssignment)this.assignments[i];

				if (assignment.Unit.Equals(unit))
				{
					return assignment;
				}
			}
			return null;
		}
		/// <summary>
		/// Only the first assignment with an equal Smu counts; no match gives false.
		/// </summary>
		public bool IsStandby(Smu unit)
		{
			for (int i = 0; i < this.assignments.Count; i++)
			{
				StandbyChannelAssignment assignment
					= (StandbyChannelAssignment)this.assignments[i];

				if (assignment.Smu.Equals(unit))
				{
					return assignment.CanStandby && assignment.Standby;
				}
			}
			return false;
		}


		/// <summary>
		/// Compares every pair once; the first duplicate unit throws with that unit's text.
		/// </summary>
		private void AssertChannelUniqueness()
		{
			for (int i = 0; i < this.assignments.Count; i++)
			{
				StandbyChannelAssignment assignment_i
					= (StandbyChannelAssignment)this.assignments[i];

				for (int j = i + 1; j < this.assignments.Count; j++)
				{
					StandbyChannelAssignment assignment_j
						= (StandbyChannelAssignment)this.assignments[j];

					if (assignment_i.Unit.Equals(assignment_j.Unit))
					{
						throw new DuplicateStandbyChannelAssignmentException(
							assignment_i.Unit.ToString());
					}
				}					
			}
		}
		private StandbyChannelAssignment GetAssignmentAt(int index)
		{
			if (index < 0 || index >= this.assignments.Count)
			{
				throw new ArgumentOutOfRangeException();
			}
			return (StandbyChannelAssignment)this.assignments[index];
		}
		/// <summary>
		/// Wraps in both directions, since the C# remainder keeps the sign of the dividend: with
		/// four items, -1 becomes 3 and 5 becomes 1.
		/// </summary>
		private int CirculateIndex(int index)
		{
			index %= assignments.Count;

			if (index >= 0)
			{
				return index;
			}
			else
			{
				return assignments.Count + index;
			}
		}
	}
}
