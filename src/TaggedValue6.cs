using System;
using libEmal;

namespace Emal
{
	/// <summary>
	/// This TaggedValue optimizes the emal program by creating temporary heap objects
    /// instead of structs. The final speed up is huge since the speed difference
    /// between the object creation and struct creation is modest and the heap is fast.
	/// </summary>
	public class TaggedValue6
	{
		/// <summary>
		/// Only the field that matches the subclass is set; the other keeps its default.
		/// </summary>
		public int TypeId;
		public bool BoolContent;
		public long LongContent;
			
		public TaggedValue6 (int typeId, bool content)
		{
			this.TypeId = typeId;
			this.BoolContent = content;
		}

		public TaggedValue6 (int typeId, long content)
		{
			this.TypeId = typeId;
			this.LongContent = content;
		}

		public static TaggedValue6 From(int value){
			return new IntegerTaggedValue6(System.Convert.ToInt64(value, Value.NumberFormat));
		}

		public bool AsBool()
		{
			return this.BoolContent;
		}
		
		public long AsLong()
		{
			return this.LongContent;
		}

		/// <summary>
		/// Only the subclasses give real results, and null means the operation is not defined.
		/// </summary>
		public virtual TaggedValue6 Plus (TaggedValue6 that)
		{
			return null;		// should not be called
		}

		public virtual TaggedValue6 Less (TaggedValue6 that)
		{
			return null;		// should not be called
		}

		public virtual TaggedValue6 Increment ()
		{
			return null;		// should not be called
		}
	}

	public class IntegerTaggedValue6 : TaggedValue6
	{
		public IntegerTaggedValue6(long content) : base(Registry.integerType, content){}

		public override TaggedValue6 Plus (TaggedValue6 that)
		{
			switch (that.TypeId) {
				case Registry.integerType:
					return new IntegerTaggedValue6 (checked(this.LongContent + that.LongContent));
			}
			// A right operand that is not an integer returns null rather than throwing, so callers
			// must check for it.
			return null;
		}

		public override TaggedValue6 Less (TaggedValue6 that)
		{
			switch (that.TypeId) {
				case Registry.integerType:
					return new LogicalTaggedValue6 (LongContent < that.LongContent);
			}
			return null;
		}

		public override TaggedValue6 Increment ()
		{
			return new IntegerTaggedValue6(checked(this.LongContent + 1));
		}
	}


	public class LogicalTaggedValue6 : TaggedValue6
	{
		public LogicalTaggedValue6(bool content) : base(Registry.logicalType, content){}

		public override TaggedValue6 Plus (TaggedValue6 that)
		{
			return null;
		}

		public override TaggedValue6 Less (TaggedValue6 that)
		{
			return null;
		}

		public override TaggedValue6 Increment ()
		{
			return null;
		}
	}

}
