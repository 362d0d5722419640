using System;
using libEmal;

namespace Emal
{
	/// <summary>
	/// this TaggedValue version optimizes the emal program by creating temporary struct objects
    /// instead of temporary heap objects. Since the struct is large (since it tries to use a struct
    /// for both logical, integer and reference types) not so much speed is gained. 
    /// See TaggedValue6 for an alternative version.
	/// </summary>
	public struct TaggedValue7
	{
		/// <summary>
		/// One struct holds every kind of value, and the tag decides which of the two content
		/// fields is meaningful.
		/// </summary>
		public int TypeId;
		public bool BoolContent;
		public long LongContent;
			
		public TaggedValue7 (int typeId, bool content)
		{
			this.TypeId = typeId;
			this.BoolContent = content;
			// Struct constructors must assign every field, so the unused field is zeroed.
			this.LongContent = 0;
		}

		public TaggedValue7 (int typeId, long content)
		{
			this.TypeId = typeId;
			this.BoolContent = false;
			this.LongContent = content;
		}

		public static TaggedValue7 From(int value){
			return new TaggedValue7(Registry.integerType, System.Convert.ToInt64(value, Value.NumberFormat));
		}

		public bool AsBool()
		{
			return this.BoolContent;
		}
		
		public long AsLong()
		{
			return this.LongContent;
		}

		public TaggedValue7 Plus (TaggedValue7 that)
		{
			switch (this.TypeId){
				case Registry.integerType:
					switch (that.TypeId) {
						case Registry.integerType:
							return new TaggedValue7 (Registry.integerType, checked(this.LongContent + that.LongContent));
						default:
							throw new Exception ("error");
					}
				default:
					throw new Exception ("error");
			}
		}

		public TaggedValue7 Less (TaggedValue7 that)
		{
			switch (this.TypeId){
				case Registry.integerType:
					switch (that.TypeId) {
						case Registry.integerType:
							// The result is tagged logical and carries the outcome in BoolContent.
							return new TaggedValue7 (Registry.logicalType, LongContent < that.LongContent);
						default:
							throw new Exception ("error");
					}
				default:
					throw new Exception ("error");
			}
		}

		public TaggedValue7 Increment ()
		{
			switch (this.TypeId){
				case Registry.integerType:
					return new TaggedValue7(Registry.integerType, checked(this.LongContent + 1));
				default:
					throw new Exception ("error");
			}
		}
	}
}
