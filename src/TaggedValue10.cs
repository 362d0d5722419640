/*
 * Pairs a Registry type id with a boxed value and implements less-than, addition and increment for
 * integers only. Each operation switches on the type ids, and any pair other than integer with
 * integer throws. The value is unboxed as long, so an integer-tagged value holding another boxed
 * type throws InvalidCastException. Arithmetic is checked: long.MaxValue plus 1 throws
 * OverflowException.
 */
using System;
using libEmal;

namespace Emal
{
    public struct TaggedValue10
    {
        public int typeId;
		public object value;
			
				
		public TaggedValue10 (int id, object value)
		{
			typeId = id;
			this.value = value;
		}

		public override string ToString ()
		{
			// A null value makes this throw NullReferenceException.
			return value.ToString ();
		}

		public static bool Less (TaggedValue10 left, TaggedValue10 right)
		{
			switch (left.typeId) {
				case Registry.integerType:
					switch (right.typeId) {
						case Registry.integerType:
							return (long)left.value < (long)right.value;
						default:
							throw new System.Exception ("error");
					}
				default:
					throw new System.Exception ("error");
			}
		}

		public static TaggedValue10 Plus (TaggedValue10 left, TaggedValue10 right)
		{
			switch (left.typeId) {
				case Registry.integerType:
					switch (right.typeId) {
						case Registry.integerType:
							return new TaggedValue10 (
								Registry.integerType,
								checked ((long)left.value + (long)right.value)
							);
						default:
							throw new System.Exception ("error");
					}
				default:
					throw new System.Exception ("error");
			}
		}

		public static TaggedValue10 Increment (TaggedValue10 left)
		{
			switch (left.typeId) {
				case Registry.integerType:
					return new TaggedValue10 (
						Registry.integerType,
						checked ((long)left.value + 1)
					);
				default:
					throw new System.Exception ("error");
			}
		}
	}
}
