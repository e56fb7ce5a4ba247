/*
 * Static argument guards: ForNull throws ArgumentNullException, ForNullArgs checks each argument
 * but accepts a null array, and ForNullItem throws ArgumentException on a null element.
 */
using System;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions
{
	class Throw
	{
		public static void ForNull(object obj)
		{
			if (null == obj)
			{
				throw new ArgumentNullException();
			}
		}
		public static void ForNullArgs(params object[] objs)
		{
			if (null == objs)
			{
				return;
			}

			foreach (object obj in objs)
			{
				ForNull(obj);
			}
		}
		public static void ForNullItem(Array array)
		{
			Throw.ForNull(array);

			foreach (object obj in array)
			{
				if (null == obj)
				{
					throw new ArgumentException();
				}

			}
		}
	}
}
