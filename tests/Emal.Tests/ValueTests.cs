/*
 * Pins down the value rules of the language: which type arithmetic yields, when + concatenates,
 * how equality crosses types, which conversions are implicit, and how integer overflow behaves. It
 * also covers the dictionary whose entries answer to two keys. Fails asserts that an operation
 * raises an ExecutionProblem with the given Error.
 */
using System;
using libEmal;
using libEmal.Reporting;
using Xunit;

namespace Emal.Tests
{
    /// <summary>
    /// The value rules the language rests on.
    /// </summary>
    public class ValueTests
    {
        /// <summary>
        /// The operation is wrapped in a lambda so that it runs inside Assert.Throws.
        /// </summary>
        static void Fails(Error error, Func<Value> operation)
        {
            Assert.Equal(error, Assert.Throws<ExecutionProblem>(() => operation()).error);
        }

        [Fact]
        public void MixedNumbersGiveDecimalAndIntegersStayIntegers()
        {
            // Two integers divide with truncation: 7 / 2 gives integer 3.
            Value quotient = new IntegerValue(7).Slash(new IntegerValue(2));
            Assert.Equal((Registry.integerType, 3L), (quotient.typeId, quotient.AsLong()));
            // A decimal on either side makes the result decimal, so 7 / 2 gives 3.5.
            Value mixed = new IntegerValue(7).Slash(new DecimalValue(2));
            Assert.Equal((Registry.decimalType, 3.5m), (mixed.typeId, mixed.AsDecimal()));
            // A negative integer exponent cannot stay an integer: 2 to the power -1 gives decimal
            // 0.5.
            Assert.Equal(0.5m, new IntegerValue(2).Exponent(new IntegerValue(-1)).AsDecimal());
            Fails(Error.InvalidOperation, () => new LogicalValue(true).Plus(new IntegerValue(1)));
            // Logical values have no ordering, so Less on two of them is invalid.
            Fails(Error.InvalidOperation, () => new LogicalValue(true).Less(new LogicalValue(false)));
        }

        [Fact]
        public void TextOrBlobOnEitherSideConcatenates()
        {
            // Text on either side turns + into concatenation, with true rendered as 1 and false as
            // 0, giving "1x0".
            Assert.Equal("1x0", new LogicalValue(true).Plus(new TextValue("x")).Plus(new LogicalValue(false)).ToString());
            Assert.Equal("x2.5", new TextValue("x").Plus(new DecimalValue(2.5m)).ToString());
            // A blob plus text stays a blob, with the text appended after the existing bytes.
            Value blob = new BlobValue(new byte[] { 65 }).Plus(new TextValue("b"));
            Assert.Equal((Registry.blobType, "Ab"), (blob.typeId, blob.ToString()));
            // Text times an integer repeats the text that many times.
            Assert.Equal("ababab", new TextValue("ab").Star(new IntegerValue(3)).ToString());
        }

        [Fact]
        public void EqualityComparesNumbersByValueReferencesByObjectAndOtherTypesApart()
        {
            var shared = new Reference(new object());
            // Reference equality ignores the leading number (7 versus 8) and compares only the
            // shared Reference object.
            Assert.True(new ReferenceValue(7, shared).Equal(new ReferenceValue(8, shared)).AsBool());
            Assert.False(new ReferenceValue(7, shared).Equal(new ReferenceValue(7, new Reference(new object()))).AsBool());
            Assert.True(new GenericValue("a").Equal(new GenericValue("a")).AsBool());
            // Numbers compare by value across types, so 3.0 equals 3, but text "3" does not equal
            // integer 3.
            Assert.True(new DecimalValue(3.0m).Equal(new IntegerValue(3)).AsBool());
            Assert.False(new TextValue("3").Equal(new IntegerValue(3)).AsBool());
            Assert.True(new TextValue("3").NotEqual(new IntegerValue(3)).AsBool());
        }

        [Fact]
        public void ImplicitConversionOnlyWidensWhileExplicitAlsoNarrows()
        {
            var integer = new IntegerValue(12);
            // An implicit conversion to the value's own type returns the same instance, while an
            // explicit one builds a new value.
            Assert.Same(integer, integer.ImplicitConvert(Registry.integerType));
            Assert.NotSame(integer, integer.ExplicitConvert(Registry.integerType));
            Assert.Equal(12m, integer.ImplicitConvert(Registry.decimalType).AsDecimal());
            Assert.Equal("12", integer.ImplicitConvert(Registry.textType).ToString());
            Assert.Equal(new byte[] { 49, 50 }, new TextValue("12").ImplicitConvert(Registry.blobType).AsByteArray());
            // Implicit conversion refuses anything that could lose data or needs parsing: decimal
            // to integer, text to integer, and integer to blob.
            Fails(Error.InvalidConversion, () => new DecimalValue(1.5m).ImplicitConvert(Registry.integerType));
            Fails(Error.InvalidConversion, () => new TextValue("12").ImplicitConvert(Registry.integerType));
            Fails(Error.InvalidConversion, () => integer.ImplicitConvert(Registry.blobType));
            // Explicit conversion narrows by truncating (1.5 becomes 1) and parses text, but fails
            // on text that is not a number.
            Assert.Equal(1L, new DecimalValue(1.5m).ExplicitConvert(Registry.integerType).AsLong());
            Assert.Equal(12L, new TextValue("12").ExplicitConvert(Registry.integerType).AsLong());
            Fails(Error.InvalidConversion, () => new TextValue("twelve").ExplicitConvert(Registry.integerType));
        }

        [Fact]
        public void IntegerOverflowIsAnErrorNotAWrap()
        {
            var largest = new IntegerValue(long.MaxValue);
            // Integer arithmetic is checked, so overflow raises OverflowException instead of an
            // ExecutionProblem.
            Assert.Throws<OverflowException>(() => largest.Increment());
            Assert.Throws<OverflowException>(() => largest.Star(new IntegerValue(2)));
            Assert.Throws<OverflowException>(() => new IntegerValue(2).Exponent(new IntegerValue(64)));
            // (-2) to the power 63 is -9223372036854775808, exactly long.MinValue, so it fits
            // without overflow.
            Assert.Equal(long.MinValue, new IntegerValue(-2).Exponent(new IntegerValue(63)).AsLong());
            Assert.Throws<DivideByZeroException>(() => new IntegerValue(1).Slash(new IntegerValue(0)));
        }

        [Fact]
        public void MultiKeyEntryGoesWithEitherKey()
        {
            var dictionary = new MultiKeyDictionary<string, int>();
            dictionary.Add("one", "uno", 1);
            dictionary.Add("two", "due", 2);
            // Writing through the alternative key "uno" changes the value that "one" returns.
            dictionary["uno"] = 11;
            // Removing by an alternative key drops the whole entry, both keys included.
            dictionary.Remove("due");
            Assert.Equal(11, dictionary["one"]);
            Assert.Equal(new[] { "one" }, dictionary.Keys);
            Assert.Equal(new[] { "uno" }, dictionary.AlternativeKeys);
            Assert.False(dictionary.ContainsKey("two"));
            // Reusing an alternative key that is already taken is rejected, even with a new
            // primary key.
            Assert.Throws<ArgumentException>(() => dictionary.Add("three", "uno", 3));
        }
    }
}
