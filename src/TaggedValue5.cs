/*
 * Dispatches arithmetic through static delegate tables indexed by the pair of operand content
 * types and invokes the chosen delegate with DynamicInvoke on the boxed contents.
 */
using System;
using libEmal;

namespace Emal
{
	/// <summary>
	/// This attempt to make a TaggedValue got stuck in the dynamic nature of C# and
    /// the fact that a struct cannot be derived.
	/// </summary>
	public class TaggedValue5
	{
		public static Delegate[] plusOverloads = new Delegate[64];
		public static Delegate[] lessOverloads = new Delegate[64];
		public static Delegate[] incrementOverloads = new Delegate[64];

		static TaggedValue5()
		{
			// Slot 24 is 3*7+3, reached when both operands have content type 3; slot 21 is 3*7,
			// used by Increment for content type 3. All other slots are null, and invoking one
			// throws NullReferenceException.
			plusOverloads[24] = new Func<long, long, TaggedValue5>(PlusLongLong);
			lessOverloads[24] = new Func<long, long, TaggedValue5>(LessLongLong);
			incrementOverloads[21] = new Func<long, TaggedValue5>(IncrementLong);
		}

		public static TaggedValue5 From(int value){
			return new TaggedValue5(Registry.integerType, System.Convert.ToInt64(value, Value.NumberFormat));
		}

		public int TypeId;

		private readonly int ContentType;			// filler
		public readonly object Content;

		public TaggedValue5 (int typeId, object content)
		{
			this.TypeId = typeId;
			// Type ids above 6 collapse to 7, so an index is at most 7*7+7 = 56, inside the
			// 64-entry tables.
			this.ContentType = typeId > 6 ? 7 : typeId;
			this.Content = content;
		}

		public bool AsBool()
		{
			return (bool)this.Content;
		}
		
		public long AsLong()
		{
			return (long)this.Content;
		}

		public TaggedValue5 Plus (TaggedValue5 that)
		{
			// DynamicInvoke converts the contents to the delegate's long parameters, so contents
			// of another type fail at this call.
			return (TaggedValue5)plusOverloads[this.ContentType * 7 + that.ContentType].DynamicInvoke(this.Content, that.Content);
		}

		public TaggedValue5 Less (TaggedValue5 that)
		{
			// The result is tagged logicalType and holds a bool, so it is read with AsBool, not
			// AsLong.
			return (TaggedValue5)lessOverloads[this.ContentType * 7 + that.ContentType].DynamicInvoke(this.Content, that.Content);
		}

		public TaggedValue5 Increment ()
		{
			return (TaggedValue5)incrementOverloads[this.ContentType * 7].DynamicInvoke(this.Content);
		}

		public static TaggedValue5 PlusLongLong(long a, long b)
		{
			return new TaggedValue5 (Registry.integerType, checked(a + b));
		}
			
		public static TaggedValue5 LessLongLong(long a, long b)
		{
			return new TaggedValue5 (Registry.logicalType, a < b);
		}
			
		public static TaggedValue5 IncrementLong (long a)
		{
			return new TaggedValue5 (Registry.integerType, checked(a + 1));
		}
	}
}
