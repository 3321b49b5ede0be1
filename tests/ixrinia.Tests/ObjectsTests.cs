/*
 * Tests the script value and object layer. It covers arithmetic, concatenation and comparison of
 * Value, and conversion between .NET objects and Value through Value.Converter. It also covers
 * late-bound property and method access through ObjectMetaInfo on a registered type, change
 * notification of Collection, the binary round trip of a PropertyBag through PropertyWriter and
 * PropertyReader, and records built from a VRecordDefinition. Each test builds its own objects;
 * only Gadget's registration goes into ObjectMetaInfoRegistry.Current.
 */
using System;
using System.IO;
using System.Reflection;
using ixrinia.Objects;
using ixrinia.Utilities;
using Xunit;
using ValueType = ixrinia.Objects.ValueType;

namespace ixrinia.Tests
{
    public class ObjectsTests
    {
        /// <summary>
        /// A sample type for late binding: two properties with property codes, one method marked
        /// NewlookMethod, and one unmarked method.
        /// </summary>
        public class Gadget
        {
            [PropertyCode(1)]
            public string Caption { get; set; } = string.Empty;

            /// <summary>
            /// Code 2 is the code the late-binding test reads Count by.
            /// </summary>
            [PropertyCode(2)]
            public int Count { get; set; }

            [NewlookMethod]
            public int Add(int a, int b) => a + b;

            /// <summary>
            /// Unmarked, so HasMethod reports false for it.
            /// </summary>
            public int Hidden() => 0;
        }

        [Fact]
        public void ValueArithmeticConcatenationAndComparisonFollowTheScriptRules()
        {
            // As the parser evaluates 7 / 2, 7 \ 2, "2" + 3, -5 and 2 ^ 3.
            Value left = new Value(7);
            // Dividing two ints gives a float, 7 / 2 = 3.5; casting it to int and back gives 3, so
            // the fraction is dropped.
            left /= new Value(2);
            Assert.Equal(Value.vType.Float, left.Type);
            Assert.Equal(3.5, (double)left);
            Assert.Equal(3L, (long)new Value((int)left));

            // A numeric string joins the arithmetic, so 2 + "3" is the int 5, while two strings
            // concatenate to "23".
            Value sum = new Value(2) + new Value("3");
            Assert.Equal(Value.vType.Int, sum.Type);
            Assert.Equal(5L, (long)sum);
            Assert.Equal("23", (string)(new Value("2") + new Value("3")));
            // Int times float widens to float.
            Value negated = new Value(5) * new Value(-1.0);
            Assert.Equal(Value.vType.Float, negated.Type);
            Assert.Equal(-5.0, (double)negated);
            // True counts as -1 here, so 10 - true = 11.
            Assert.Equal(11L, (long)(new Value(10) - new Value(true)));
            // A signed and an unsigned int add to a signed int: -1 + 5 = 4.
            Value mixed = new Value(-1) + new Value(5UL);
            Assert.Equal(Value.vType.Int, mixed.Type);
            Assert.Equal(4L, (long)mixed);
            // long.MaxValue + 1 moves to float instead of wrapping around.
            Assert.Equal(Value.vType.Float, (new Value(long.MaxValue) + new Value(1)).Type);
            // ^ is power here, not XOR: 2 ^ 3 = 8.
            Assert.Equal(8.0, (double)(new Value(2) ^ new Value(3)));
            Assert.Equal(3L, (long)(new Value(7) % new Value(4)));
            // The second constructor argument marks the decimal as currency, and currency times
            // int stays currency.
            Value money = new Value(1.5m, true) * new Value(2);
            Assert.Equal(Value.vType.Currency, money.Type);
            Assert.Equal(3m, (decimal)money);

            // Errors and nulls propagate; a zero divisor and a word in arithmetic are errors.
            Assert.True((new Value(1) + Value.MakeError()).IsError);
            Assert.True((new Value(1) + default(Value)).IsNull);
            Assert.True((new Value(1) / new Value(0)).IsError);
            Assert.True((new Value("abc") * new Value(2)).IsError);

            // & concatenates, turning numbers and booleans into text; a null operand adds nothing,
            // and only two nulls give null.
            Assert.Equal("a1", (string)(new Value("a") & new Value(1)));
            Assert.Equal("xTrue", (string)(default(Value) & new Value("x") & new Value(true)));
            Assert.True((default(Value) & default(Value)).IsNull);

            // A number against a numeric string compares as numbers (10 > 9), two strings compare
            // as text ("10" < "9") and case-sensitively, and 0 is not equal to null.
            Assert.True(new Value(10) > new Value("9"));
            Assert.True(new Value("10") < new Value("9"));
            Assert.True(new Value(3) == new Value(3.0));
            Assert.True(new Value("abc") != new Value("ABC"));
            Assert.False(new Value(0) == default(Value));
            // BitwiseOr of two booleans stays boolean, and of ints it is bit OR, 4 | 2 = 6;
            // BitwiseAnd of null and 0 gives 0.
            Assert.True(Value.BitwiseOr(new Value(true), new Value(false)).IsBoolean);
            Assert.Equal(6L, (long)Value.BitwiseOr(new Value(4), new Value(2)));
            Assert.True(Value.BitwiseAnd(default(Value), new Value(0)) == new Value(0));
        }

        [Fact]
        public void NetValuesConvertToAndFromValues()
        {
            // Signed ints map to Int, byte to UInt, float to Float; an enum becomes its number
            // (Monday = 1), and null becomes a null Value.
            Assert.Equal(Value.vType.Int, Value.Converter.ToValue(5).Type);
            Assert.Equal(Value.vType.UInt, Value.Converter.ToValue((byte)5).Type);
            Assert.Equal(Value.vType.Float, Value.Converter.ToValue(2.5f).Type);
            Assert.Equal(1L, (long)Value.Converter.ToValue(DayOfWeek.Monday));
            Assert.True(Value.Converter.ToValue(null).IsNull);

            // A nested .NET array becomes a VArray of arrays; Index(2, 1) reads the second element
            // of the third item, 3. Converted back, the ints come out as long.
            Value array = Value.Converter.ToValue(new object[] { 1, "a", new[] { 2, 3 } });
            Assert.True(array.IsArray);
            Assert.Equal(3L, (long)((VArray)array)[new Index(2, 1)]);
            object[] back = (object[])Value.Converter.ToObject(array);
            Assert.Equal(1L, back[0]);
            Assert.Equal("a", back[1]);
            Assert.Equal(new object[] { 2L, 3L }, (object[])back[2]);

            // TryConvert parses numeric strings, maps a number to an enum (5 is Friday), fails on
            // non-numeric text and wraps a plain object into a Value; ToEnum matches names
            // regardless of case.
            Assert.True(Value.Converter.TryConvert(new Value("42"), typeof(int), out object number));
            Assert.Equal(42, number);
            Assert.True(Value.Converter.TryConvert(new Value(5L), typeof(DayOfWeek), out object day));
            Assert.Equal(DayOfWeek.Friday, day);
            Assert.False(Value.Converter.TryConvert(new Value("x"), typeof(int), out _));
            Assert.True(Value.Converter.TryConvert(7, typeof(Value), out object wrapped));
            Assert.Equal(7L, (long)(Value)wrapped);
            Assert.Equal(DayOfWeek.Friday, Value.Converter.ToEnum<DayOfWeek>(new Value("friday")));
            // Convert does not fail on text that is no number; it gives back "x".
            Assert.Equal("x", Value.Converter.Convert(new Value("x"), typeof(int)));

            // Casts: true gives "True", " 12 " is trimmed to 12, "0" gives false and "true" gives
            // true.
            Assert.Equal("True", (string)new Value(true));
            Assert.Equal(12L, (long)new Value(" 12 "));
            Assert.False((bool)new Value("0"));
            Assert.True((bool)new Value("true"));
        }

        [Fact]
        public void ObjectMetaInfoGetsAndSetsPropertiesAndCallsMethodsLateBound()
        {
            // Registration makes Gadget's properties and marked methods reachable by name or code.
            ObjectMetaInfoRegistry.Current.Add(typeof(Gadget));
            var gadget = new Gadget();

            // The string "12" is converted to the int type of Count as it is set.
            ObjectMetaInfo.SetProperty(gadget, "Count", "12");
            ObjectMetaInfo.SetProperty(gadget, "Caption", "Hello");
            Assert.Equal(12, gadget.Count);
            Assert.Equal("Hello", ObjectMetaInfo.GetProperty(gadget, "Caption"));
            Assert.True(ObjectMetaInfo.TryGetProperty(gadget, (ushort)2, out object count));
            Assert.Equal(12, count);
            Assert.False(ObjectMetaInfo.TryGetProperty(gadget, "Missing", out _));

            // Method names match regardless of case, so "add" and "ADD" both find Add.
            Assert.True(ObjectMetaInfo.HasMethod(gadget, "add"));
            Assert.False(ObjectMetaInfo.HasMethod(gadget, "Hidden"));
            // The parser hands the arguments over as Converter.ToObject gives them.
            MethodMetaInfo add = ObjectMetaInfoRegistry.Get(gadget).FindMethodInfo("ADD");
            // The second argument arrives as the string "3" and is converted for the call: 2 + 3 =
            // 5.
            object result = add.Invoke(gadget, new[] { Value.Converter.ToObject(new Value(2)), Value.Converter.ToObject(new Value("3")) });
            Assert.Equal(5L, (long)Value.Converter.ToValue(result));
        }

        [Fact]
        public void NullItemsOfACollectionReachListenersAndItsNamedPropertiesAsNull()
        {
            // The named item Inner is added before the listener is attached, so only the two later
            // changes are recorded.
            var list = new Collection("List");
            list.Add(new Collection("Inner"));
            var newItems = new System.Collections.Generic.List<object>();
            list.CollectionChanged += (sender, args) => newItems.Add(args.NewItems[0]);

            // Adding null and setting the named property Inner to null each raise
            // CollectionChanged with a null new item.
            list.Add(null);
            ObjectMetaInfo.SetProperty(list, "Inner", null);

            Assert.Equal(new object[] { null, null }, newItems);
            // Slot 0 held Inner; after it was set to null it reads null.
            Assert.Null(list[0]);
            Assert.NotNull(list.ObjectMetaInfo.Properties);
        }

        [Fact]
        public void ArraysThatCannotBeConvertedGiveFalse()
        {
            // An int[] converts to long[] element by element, while one non-numeric element makes
            // the whole conversion to int[] fail.
            Assert.True(Value.Converter.TryConvert(new[] { 1, 2 }, typeof(long[]), out object longs));
            Assert.Equal(new[] { 1L, 2L }, longs);
            Assert.False(Value.Converter.TryConvert(new[] { "1", "x" }, typeof(int[]), out _));
        }

        [Fact]
        public void PropertyBagRoundTripsThroughPropertyWriterAndReader()
        {
            // One value for each kind tested: bool, short, int, a non-ASCII string and a byte
            // array.
            var bag = new PropertyBag();
            bag.Set(1, true);
            bag.Set(2, (short)-7);
            bag.Set(3, 123456);
            bag.Set(4, "Grüße");
            bag.Set(5, new byte[] { 1, 2, 3 });

            byte[] bytes;
            var bufferWriter = new BufferWriter();
            using (var writer = new PropertyWriter(bufferWriter))
            {
                foreach (var pair in bag.Properties)
                {
                    // Each old-format record carries code, type code and value; one new-format
                    // record with code 6 follows them.
                    writer.WriteOldFormatValue((short)pair.Key, (byte)pair.Value.PropertyTypeCode, Value.Converter.ToValue(pair.Value.Value));
                }
                writer.WriteNewFormatValue(6, new Value(2.25));
                bytes = bufferWriter.Buffer;
            }

            var copy = new PropertyBag();
            var bufferReader = new BufferReader(new MemoryStream(bytes));
            using (var reader = new PropertyReader(bufferReader))
            {
                // Reads as many old-format records as were written, in order; the new-format
                // record is read last by its code, and Eof confirms nothing trails.
                for (int i = 0; i < bag.Count; i++)
                {
                    PropertyHeader header = reader.NextHeader();
                    Assert.True(header.TryReadValue(out Value value, out Exception exception), exception?.Message);
                    copy.Add((ushort)header.Code(), (PropertyTypeCode)header.Type(), Value.Converter.ToObject(value));
                }
                Assert.True(reader.TryReadNewFormatValue(6, out Value single, out _));
                Assert.Equal(2.25, (double)single);
                Assert.True(reader.Eof());
            }

            Assert.True(copy.Get(1, false));
            Assert.Equal((short)-7, copy.Get(2, (short)0));
            Assert.Equal(123456, copy.Get(3, 0));
            Assert.Equal("Grüße", copy.Get(4, string.Empty));
            Assert.Equal(new byte[] { 1, 2, 3 }, copy.Get(5, (byte[])null));
        }

        [Fact]
        public void ARecordDefinitionBuiltWithoutElementsMakesAnEmptyRecord()
        {
            // As an empty JSON object is read into a record.
            var record = new VRecord(new VRecordDefinition.Builder().Build());

            Assert.Equal(0, record.Count);
        }

        [Fact]
        public void RecordDefinitionBuildsRecordsWhoseElementsCanBeRead()
        {
            // Scores is built as an array of doubles that the test expects to hold 3 items with
            // upper bound 2.
            var builder = new VRecordDefinition.Builder { Name = "Customer" };
            builder.Add(new VElementDefinition("Name", ValueType.String));
            builder.Add(new VElementDefinition("Age", ValueType.Int32));
            builder.Add(new VElementDefinition("Scores", false, null, 1, new Index(3), ValueType.Double));
            VRecordDefinition definition = builder.Build();

            var record = new VRecord(definition);
            Assert.Equal("Customer", record.Name);
            Assert.True(record["Name"].Value.IsString);
            // A record with defined elements is not blank, even before any of them is set.
            Assert.True(record.IsBlank == false);
            Assert.True(record.Set("Age", new Value(42)));
            Assert.True(record.Set("Scores", new Index(1), new Value(2.5)));
            // Set returns false for an unknown element name instead of throwing.
            Assert.False(record.Set("Unknown", new Value(1)));

            Assert.Equal(42L, (long)record["Age"].Value);
            var scores = (VArray)record["Scores"].Value;
            Assert.Equal(3, scores.Count);
            Assert.Equal(2, scores.UpperBound(0));
            Assert.Equal(2.5, (double)scores[1]);

            // A copy does not share its arrays with the original.
            var copy = new VRecord(record);
            ((VArray)copy["Scores"].Value)[1] = new Value(9.0);
            Assert.Equal(2.5, (double)scores[1]);

            // Through IReflect an element reads like a property, and the int element comes back as
            // a .NET int, 42, not a Value.
            object age = ((IReflect)record).InvokeMember("Age", BindingFlags.GetProperty, null, record, null, null, null, null);
            Assert.Equal(42, age);
        }
    }
}
