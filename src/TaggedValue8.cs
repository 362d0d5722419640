/*
 * Adds, compares and increments boxed value types, choosing the case by runtime type name. Only
 * Int64 operands are accepted, and anything else throws. Arithmetic is checked, so overflow raises
 * OverflowException, and Plus and Increment return their result boxed again.
 */
using System;

namespace Emal
{
	public class TaggedValue8
	{
		public static ValueType Plus (ValueType me, ValueType you)
		{
			switch (me.GetType().Name) {
				case "Int64":
					switch (you.GetType().Name) {
						case "Int64":
							return checked ((long)me + (long)you);
						default:
							throw new System.Exception ("error");
					}
				default:
					throw new System.Exception ("error");
			}
		}

		public static bool Less (ValueType me, ValueType you)
		{
			switch (me.GetType().Name) {
				case "Int64":
					switch (you.GetType().Name) {
						case "Int64":
							return (long)me < (long)you;
						default:
							throw new System.Exception ("error");
					}
				default:
					throw new System.Exception ("error");
			}
		}

		public static ValueType Increment (ValueType me)
		{
			switch (me.GetType().Name) {
				case "Int64":
					return checked ((long)me + 1);
				default:
					throw new System.Exception ("error");
			}
		}

	}
}
