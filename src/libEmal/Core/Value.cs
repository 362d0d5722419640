/*
 * Defines the language's runtime values: an abstract Value tagged with a type id, one subclass per
 * built-in type, and ReferenceValue for objects of library classes. Conversions go through the
 * virtual As* methods, which throw a fatal InvalidConversion problem unless a subclass overrides
 * them. Arithmetic goes through Numeric, where Integer with Integer runs on checked long and any
 * other number pair runs on decimal; bitwise operators go through Integral, which accepts Integer
 * only. ExplicitConvert and ImplicitConvert build on the As* methods, and the type ids are the
 * Registry constants.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using libEmal.Reporting;

namespace libEmal
{
    /// <summary>
    /// A tagged value of the language. Operations never change their operands: each returns a new
    /// value. Integer with Integer stays Integer, a Decimal on either side makes the result Decimal,
    /// and Text (or Blob) on either side of + concatenates the text forms.
    /// </summary>
    public abstract class Value
    {
        /// <summary>
        /// Parsing and printing use the invariant culture, so a decimal is always written and read
        /// with a dot, as in "1.5".
        /// </summary>
        public static readonly CultureInfo NumberFormat = CultureInfo.InvariantCulture;

        /// <summary>
        /// The index is the Registry type id. These names appear only in error messages.
        /// </summary>
        static readonly string[] typeNames = { "Void", "Generic", "Logical", "Integer", "Decimal", "Text", "Blob" };
        /// <summary>
        /// This is the right operand for the unary operations. Increment and Decrement use it as
        /// the step, and unary + and - ignore it.
        /// </summary>
        static readonly IntegerValue one = new IntegerValue(1);

        /// <summary>
        /// For a ReferenceValue this is the id the library class registered, which is past the
        /// built-in ids.
        /// </summary>
        public readonly int typeId;

        protected Value(int typeId)
        {
            this.typeId = typeId;
        }

        static string TypeName(int typeId)
        {
            // Any id past the built-ins is named "Reference"; for example, 9 gives "Reference".
            return typeId < typeNames.Length ? typeNames[typeId] : "Reference";
        }

        protected ExecutionProblem CannotConvert(int typeId)
        {
            // The message reads source type to target type, for example "Text to Integer".
            return new ExecutionProblem(Severity.Fatal, Error.InvalidConversion, TypeName(this.typeId) + " to " + TypeName(typeId));
        }

        ExecutionProblem CannotApply(string operation, Value that)
        {
            // With no second operand the message names only the operation, as in "Text ~".
            return new ExecutionProblem(Severity.Fatal, Error.InvalidOperation,
                TypeName(typeId) + " " + operation + (that == null ? "" : " " + TypeName(that.typeId)));
        }

        bool IsNumber { get { return typeId == Registry.integerType || typeId == Registry.decimalType; } }

        public virtual TextValue AsText() { return new TextValue(ToString()); }
        public virtual long AsLong() { throw CannotConvert(Registry.integerType); }
        public virtual decimal AsDecimal() { throw CannotConvert(Registry.decimalType); }
        public virtual bool AsBool() { throw CannotConvert(Registry.logicalType); }
        public virtual byte[] AsByteArray() { return Encoding.UTF8.GetBytes(ToString()); }
        /// <summary>
        /// The built-in name count is passed as the target id, so the message ends in "to
        /// Reference".
        /// </summary>
        public virtual Reference AsReference() { throw CannotConvert(typeNames.Length); }
        /// <summary>
        /// An out-of-range value, such as 3000000000, throws OverflowException rather than an
        /// ExecutionProblem.
        /// </summary>
        public int ToInt32() { return checked((int)AsLong()); }

        /// <summary>
        /// Always a new, independent value of the given type.
        /// </summary>
        public Value ExplicitConvert(int typeId)
        {
            switch (typeId) {
                case Registry.voidType: return new VoidValue();
                // A Generic source is unwrapped, so a Generic never holds another Generic.
                case Registry.genericType: return new GenericValue(this is GenericValue generic ? generic.content : this);
                case Registry.logicalType: return new LogicalValue(AsBool());
                case Registry.integerType: return new IntegerValue(AsLong());
                case Registry.decimalType: return new DecimalValue(AsDecimal());
                // TextValue.AsText returns the same object, so a new TextValue is built to keep
                // the result separate from the source.
                case Registry.textType: return new TextValue(AsText().innerString);
                // BlobValue hands out its own array, so the bytes are cloned before the new Blob
                // gets them.
                case Registry.blobType: return new BlobValue((byte[])AsByteArray().Clone());
            }
            // Any other id is a class type. Only the same type is allowed, and the new
            // ReferenceValue shares the same Reference.
            if (typeId == this.typeId)
                return new ReferenceValue(typeId, AsReference());
            throw CannotConvert(typeId);
        }

        /// <summary>
        /// The same object for the same type; otherwise only widening: Integer to Decimal, any value
        /// to Text or Generic, Text to Blob.
        /// </summary>
        public Value ImplicitConvert(int typeId)
        {
            // The same object is returned here, not a copy, unlike ExplicitConvert.
            if (typeId == this.typeId)
                return this;
            // For example, Integer 5 to Decimal gives 5, while Decimal to Integer, or Text to
            // Integer, throws. Any value, Void included, can become Text or Generic.
            if (typeId == Registry.textType || typeId == Registry.genericType
                || (typeId == Registry.decimalType && this.typeId == Registry.integerType)
                || (typeId == Registry.blobType && this.typeId == Registry.textType))
                return ExplicitConvert(typeId);
            throw CannotConvert(typeId);
        }

        Value Numeric(Value that, string operation, Func<long, long, long> integer, Func<decimal, decimal, decimal> real)
        {
            // If either side is not a number, for example Logical + Integer, the call ends in
            // InvalidOperation.
            if (typeId == Registry.integerType && that.typeId == Registry.integerType)
                return new IntegerValue(integer(AsLong(), that.AsLong()));
            if (IsNumber && that.IsNumber)
                return new DecimalValue(real(AsDecimal(), that.AsDecimal()));
            throw CannotApply(operation, that);
        }

        Value Integral(Value that, string operation, Func<long, long, long> integer)
        {
            // A null operand marks a unary operation, and the function then gets 0 as its second
            // argument.
            if (typeId == Registry.integerType && (that == null || that.typeId == Registry.integerType))
                return new IntegerValue(integer(AsLong(), that == null ? 0 : that.AsLong()));
            throw CannotApply(operation, that);
        }

        public Value Plus()
        {
            return Numeric(one, "unary +", (a, b) => a, (a, b) => a);
        }

        public Value Minus()
        {
            // Negating long.MinValue throws OverflowException.
            return Numeric(one, "unary -", (a, b) => checked(-a), (a, b) => -a);
        }

        public Value Increment()
        {
            return Numeric(one, "++", (a, b) => checked(a + b), (a, b) => a + b);
        }

        public Value Decrement()
        {
            return Numeric(one, "--", (a, b) => checked(a - b), (a, b) => a - b);
        }

        public Value Plus(Value that)
        {
            // Blob is checked before Text. Blob + Text gives the blob's bytes followed by the
            // UTF-8 bytes of the text.
            if (typeId == Registry.blobType || that.typeId == Registry.blobType)
                return new BlobValue(AsByteArray().Concat(that.AsByteArray()).ToArray());
            // The other side is turned to text, so "a" + 5 gives "a5", and Decimal 1.50 keeps its
            // scale as "1.50".
            if (typeId == Registry.textType || that.typeId == Registry.textType)
                return new TextValue(ToString() + that.ToString());
            return Numeric(that, "+", (a, b) => checked(a + b), (a, b) => a + b);
        }

        public Value Minus(Value that)
        {
            return Numeric(that, "-", (a, b) => checked(a - b), (a, b) => a - b);
        }

        /// <summary>
        /// Text times an Integer repeats the text.
        /// </summary>
        public Value Star(Value that)
        {
            // Only text on the left repeats: "ab" * 3 gives "ababab", and a count of 0 gives "". A
            // negative count makes Enumerable.Repeat throw ArgumentOutOfRangeException, and 3 *
            // "ab" falls through to Numeric and throws.
            if (typeId == Registry.textType && that.typeId == Registry.integerType)
                return new TextValue(string.Concat(Enumerable.Repeat(ToString(), that.ToInt32())));
            return Numeric(that, "*", (a, b) => checked(a * b), (a, b) => a * b);
        }

        public Value Slash(Value that)
        {
            // Integer division truncates toward zero: 7 / 2 gives 3 and -7 / 2 gives -3. A zero
            // divisor throws DivideByZeroException.
            return Numeric(that, "/", (a, b) => a / b, (a, b) => a / b);
        }

        public Value Percent(Value that)
        {
            // The remainder takes the dividend's sign: -7 % 3 gives -1.
            return Numeric(that, "%", (a, b) => a % b, (a, b) => a % b);
        }

        /// <summary>
        /// Integer to a non-negative Integer stays Integer; otherwise the double result is cut, not
        /// rounded, to 14 decimals.
        /// </summary>
        public Value Exponent(Value that)
        {
            if (typeId == Registry.integerType && that.typeId == Registry.integerType && that.AsLong() >= 0)
                return Integral(that, "**", (b, e) => {
                    long result = 1;
                    for (; e > 0; e >>= 1) {
                        if ((e & 1) == 1)
                            result = checked(result * b);
                        if (e > 1)
                            b = checked(b * b);
                    }
                    return result;
                });
            // Negative integer exponents and any Decimal operand go through double. For example, 2
            // ** -1 gives 0.5.
            if (!IsNumber || !that.IsNumber)
                throw CannotApply("**", that);
            // The double is printed in round-trip form and parsed back as decimal.
            // NumberStyles.Float accepts forms such as "1E-05". A NaN result, as from (-8) ** 0.5,
            // fails to parse.
            decimal power = decimal.Parse(Math.Pow((double)AsDecimal(), (double)that.AsDecimal()).ToString("R", NumberFormat), NumberStyles.Float, NumberFormat);
            decimal whole = decimal.Truncate(power);
            // Only the fraction is cut. Given 0.333333333333333, the fraction times 10^14 is
            // truncated to 33333333333333, so the result is 0.33333333333333.
            return new DecimalValue(whole + decimal.Truncate((power - whole) * 100000000000000m) / 100000000000000m);
        }

        public Value Not()
        {
            // AsBool is overridden only by LogicalValue, so other types throw InvalidConversion
            // rather than InvalidOperation.
            return new LogicalValue(!AsBool());
        }

        public Value And(Value that)
        {
            return new LogicalValue(AsBool() & that.AsBool());
        }

        public Value Or(Value that)
        {
            return new LogicalValue(AsBool() | that.AsBool());
        }

        public Value BitwiseNot()
        {
            return Integral(null, "~", (a, b) => ~a);
        }

        public Value BitwiseAnd(Value that)
        {
            return Integral(that, "&", (a, b) => a & b);
        }

        public Value BitwiseOr(Value that)
        {
            return Integral(that, "|", (a, b) => a | b);
        }

        public Value BitwiseXor(Value that)
        {
            return Integral(that, "^", (a, b) => a ^ b);
        }

        public Value LeftShift(Value that)
        {
            // C# uses only the low 6 bits of a long shift count, so 1 << 64 gives 1.
            return Integral(that, "<<", (a, b) => a << (int)b);
        }

        public Value RightShift(Value that)
        {
            // The shift keeps the sign: -8 >> 1 gives -4.
            return Integral(that, ">>", (a, b) => a >> (int)b);
        }

        /// <summary>
        /// Numbers compare by value across Integer and Decimal; references by the object they
        /// point to; any other pair of different types is unequal.
        /// </summary>
        public Value Equal(Value that)
        {
            return new LogicalValue(IsEqual(that));
        }

        public Value NotEqual(Value that)
        {
            return new LogicalValue(!IsEqual(that));
        }

        bool IsEqual(Value that)
        {
            // Numbers are checked first, so Integer 2 equals Decimal 2.0.
            if (IsNumber && that.IsNumber)
                return AsDecimal() == that.AsDecimal();
            // Reference has no == overload, so two values are equal only when they share one
            // Reference object, whatever their type ids.
            if (this is ReferenceValue && that is ReferenceValue)
                return AsReference() == that.AsReference();
            // Text "1" and Integer 1 are therefore unequal.
            if (typeId != that.typeId)
                return false;
            switch (this) {
                case GenericValue generic: return Equals(generic.content, ((GenericValue)that).content);
                case LogicalValue logical: return AsBool() == that.AsBool();
                case BlobValue blob: return AsByteArray().SequenceEqual(that.AsByteArray());
                // Void against Void compares "" with "" and is equal. Text compares ordinally.
                default: return ToString() == that.ToString();
            }
        }

        public Value Less(Value that)
        {
            if (typeId == Registry.integerType && that.typeId == Registry.integerType)
                return new LogicalValue(AsLong() < that.AsLong());
            if (IsNumber && that.IsNumber)
                return new LogicalValue(AsDecimal() < that.AsDecimal());
            if (typeId == Registry.textType && that.typeId == Registry.textType)
                return new LogicalValue(string.CompareOrdinal(ToString(), that.ToString()) < 0);
            throw CannotApply("<", that);
        }
    }

    public class VoidValue : Value
    {
        public VoidValue() : base(Registry.voidType) { }

        /// <summary>
        /// An empty text form means Void adds nothing when concatenated.
        /// </summary>
        public override string ToString() { return ""; }
    }

    /// <summary>
    /// Holds any object, such as a bus Event.
    /// </summary>
    public class GenericValue : Value
    {
        public readonly object content;

        public GenericValue(object content) : base(Registry.genericType) { this.content = content; }

        public override string ToString() { return content == null ? "" : content.ToString(); }
    }

    public class LogicalValue : Value
    {
        readonly bool value;

        public LogicalValue(bool value) : base(Registry.logicalType) { this.value = value; }

        public override bool AsBool() { return value; }

        /// <summary>
        /// true + "x" therefore gives "1x".
        /// </summary>
        public override string ToString() { return value ? "1" : "0"; }
    }

    public class IntegerValue : Value
    {
        readonly long value;

        public IntegerValue(long value) : base(Registry.integerType) { this.value = value; }

        public override long AsLong() { return value; }
        public override decimal AsDecimal() { return value; }

        public override string ToString() { return value.ToString(NumberFormat); }
    }

    public class DecimalValue : Value
    {
        readonly decimal value;

        public DecimalValue(decimal value) : base(Registry.decimalType) { this.value = value; }

        /// <summary>
        /// The cast truncates, so 2.9 gives 2. A value outside the long range throws
        /// OverflowException.
        /// </summary>
        public override long AsLong() { return checked((long)value); }
        public override decimal AsDecimal() { return value; }

        public override string ToString() { return value.ToString(NumberFormat); }
    }

    public class TextValue : Value
    {
        public string innerString;

        public TextValue(string value) : base(Registry.textType) { innerString = value; }

        /// <summary>
        /// This returns the object itself, not a copy.
        /// </summary>
        public override TextValue AsText() { return this; }

        public override long AsLong()
        {
            long result;
            // NumberStyles.Integer allows surrounding spaces and a leading sign, so " -12 " gives
            // -12. "1.0", or a number past the long range, throws InvalidConversion.
            if (!long.TryParse(innerString, NumberStyles.Integer, NumberFormat, out result))
                throw CannotConvert(Registry.integerType);
            return result;
        }

        public override decimal AsDecimal()
        {
            decimal result;
            // NumberStyles.Number allows a decimal point and thousands separators, so "1,234.5"
            // gives 1234.5. Exponents are rejected.
            if (!decimal.TryParse(innerString, NumberStyles.Number, NumberFormat, out result))
                throw CannotConvert(Registry.decimalType);
            return result;
        }

        public override string ToString() { return innerString; }
    }

    public class BlobValue : Value
    {
        readonly byte[] bytes;

        public BlobValue(byte[] value) : base(Registry.blobType) { bytes = value; }

        /// <summary>
        /// This returns the stored array itself, which is why ExplicitConvert clones it.
        /// </summary>
        public override byte[] AsByteArray() { return bytes; }

        /// <summary>
        /// Bytes that are not valid UTF-8 decode to replacement characters.
        /// </summary>
        public override string ToString() { return Encoding.UTF8.GetString(bytes); }
    }

    /// <summary>
    /// A reference to a library class's object (or static member), typed by the class's type id.
    /// </summary>
    public class ReferenceValue : Value
    {
        readonly Reference reference;

        public ReferenceValue(int typeId, Reference reference) : base(typeId) { this.reference = reference; }

        public override Reference AsReference() { return reference; }

        public override string ToString() { return reference == null ? "" : reference.ToString(); }
    }

    public class Reference
    {
        public readonly int Id;
        public readonly object LibraryInstance;

        public Reference(int id) : this(id, null) { }

        public Reference(object libraryInstance) : this(null, libraryInstance) { }

        public Reference(int? id, object libraryInstance)
        {
            // A reference built from a library instance alone gets Id 0.
            Id = id ?? 0;
            LibraryInstance = libraryInstance;
        }
    }
}
