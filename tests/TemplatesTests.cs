/*
 * Tests the template library. It reads relaxed text with inheritance through '$base', writes
 * templates back as JSON, and picks a reader by file extension. It also covers duplicate names,
 * file bases, excluded layers, and conversion between templates and objects. Read wraps
 * TemplateReader.FromString and ReadDefaultTemplate, so the file name passed in chooses how the
 * text is parsed. Context is shared, and its static constructor registers Car under the type name
 * "Car" so that '@type': 'Car' resolves when it is converted. Part implements ITemplatable by
 * hand, keeping children and overridden names in its own collections, to test objects that
 * remember the template they were built from.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Ixtarex.Templates;
using Xunit;

namespace Tests
{
    public class TemplatesTests
    {
        // RSON: a comment, unquoted names, single quotes and trailing commas. The child object
        // overrides Color of its inline base, and its Wheel child overrides Size of the base's Wheel.
        const string Text = @"{
            // a car that only changes its colour and wheel size
            '$base': {
                '@type': 'Car',
                Speed: 10,
                Color: 'red',
                '/Wheel': { Size: 16, Count: 4, },
            },
            Color: 'blue',
            '/Wheel': { Size: 18 },
        }";

        /// <summary>
        /// The file name's extension selects the reader; the layer names given are left out while
        /// reading.
        /// </summary>
        static TObject Read(string text, string fileName = "Car.tx", List<string> excludeLayers = null)
        {
            return TemplateReader.FromString(text, fileName, excludeLayers).ReadDefaultTemplate();
        }

        static readonly TemplateContext Context = new TemplateContext(false);

        static TemplatesTests()
        {
            // Maps the '@type' value "Car" in the text to the Car class below.
            Context.AddTypeResolver(new DictionaryTemplateTypeResolver(new Dictionary<string, Type> { { "Car", typeof(Car) } }));
        }

        static object Value(TNode node)
        {
            // The cast throws InvalidCastException when the node is not a TValue.
            return ((TValue)node).Value;
        }

        public class Wheel
        {
            public int Size { get; set; }
            public int Count { get; set; }
        }

        public class Car
        {
            public int Speed { get; set; }
            public string Color { get; set; }
            public Wheel Wheel { get; set; }
            public List<int> Gears { get; set; }
            public DayOfWeek Day { get; set; }
            /// <summary>
            /// ObjectRoundTrip checks that this property is never written and comes back null.
            /// </summary>
            [TemplateIgnore(true)]
            public string Secret { get; set; }
        }

        public class Part : ITemplatable
        {
            /// <summary>
            /// Children are kept by name, and a later SetTemplateChild with the same name replaces
            /// the earlier one.
            /// </summary>
            readonly Dictionary<string, ITemplatable> children = new Dictionary<string, ITemplatable>();
            /// <summary>
            /// Names marked as overridden; the set ignores duplicates.
            /// </summary>
            readonly HashSet<TName> overrides = new HashSet<TName>();
            public int Speed { get; set; }
            public string Color { get; set; }
            public TObject DefaultTemplate { get { return null; } }
            public TObject Template { get; set; }
            public ITemplateConverter TemplateConverter { get; set; }
            public string TemplateLayer { get; set; }
            public IEnumerable<string> GetTemplateChildren() { return children.Keys; }
            /// <summary>
            /// TryGetValue leaves c null for an unknown name, so null is returned.
            /// </summary>
            public ITemplatable GetTemplateChild(string name) { ITemplatable c; children.TryGetValue(name, out c); return c; }
            public ITemplatable GetTemplateParent() { return null; }
            public void SetTemplateChild(string name, ITemplatable child) { children[name] = child; }
            /// <summary>
            /// True adds the name and false removes it, so marking twice has no further effect.
            /// </summary>
            public void SetTemplateOverride(TName name, bool value) { if (value) overrides.Add(name); else overrides.Remove(name); }
            public bool GetTemplateOverride(TName name) { return overrides.Contains(name); }
            public IEnumerable<TName> GetTemplateOverrides() { return overrides; }
        }

        [Fact]
        public void ChildOverridesBaseProperty()
        {
            var car = Read(Text);

            // The inline '$base' object is both the declared base and the effective base.
            Assert.NotNull(car.DeclaredBase);
            Assert.Same(car.DeclaredBase, car.Base);
            Assert.Equal("Car", car.ExtendedType);
            // First declaration order, most derived value.
            Assert.Equal(new[] { "Speed", "Color" }, car.ExtendedProperties().Select(p => p.Name.Value));
            // Whole numbers are read as long, and the values are 10 from the base and "blue" from
            // the child.
            Assert.Equal(new object[] { 10L, "blue" }, car.ExtendedProperties().Select(Value));
            // The base keeps its own value; only the child's view is overridden.
            Assert.Equal("red", Value(car.Base.Node(TName.PropertyName("Color"))));

            // The child has no declared base: it inherits the base's child of the same name.
            var wheel = (TObject)car.Child("Wheel");
            // The wheel's base is the base's Wheel child.
            Assert.Same(((TObject)car.Base).Child("Wheel"), wheel.Base);
            // 18 comes from the child's Wheel and 4 from the base's Wheel.
            Assert.Equal(new object[] { 18L, 4L }, wheel.ExtendedProperties().Select(Value));

            // The shared context resolves the "Car" type; the result takes the inherited and
            // overridden values.
            var built = car.ToObject<Car>(Context);
            Assert.Equal(10, built.Speed);
            Assert.Equal("blue", built.Color);
        }

        [Fact]
        public void WrittenTemplateReadsBackEqual()
        {
            var car = Read(Text);
            // "J" is the JSON form; it is read back under a .json name so the strict reader is
            // used.
            var json = car.ToString("J");
            var back = Read(json, "Car.json");

            // Writing the read-back template gives the same text again.
            Assert.Equal(json, back.ToString("J"));
            Assert.Equal("blue", Value(back.ExtendedProperty("Color")));
            Assert.Equal(10L, Value(back.ExtendedProperty("Speed")));
            // The lower-case "j" form contains no line breaks.
            Assert.DoesNotContain("\n", car.ToString("j"));
        }

        [Theory]
        [InlineData("{ Speed: 1, Speed: 2 }")]
        [InlineData("{ '/Wheel': {}, '/\"Wheel\"': {} }")]
        public void DuplicateNameThrows(string text)
        {
            var e = Assert.Throws<TemplateException>(() => Read(text));
            Assert.StartsWith("Conflict with name", e.Message);
        }

        [Fact]
        public void ReaderIsPickedByExtension()
        {
            // The .tx and .ui readers accept the block comment; the .json reader rejects it, and
            // an unknown extension throws.
            const string commented = "{ /* note */ \"Speed\": 1 }";
            Assert.Equal(1L, Value(Read(commented, "a.tx").Property("Speed")));
            Assert.Equal(1L, Value(Read(commented, "a.ui").Property("Speed")));
            Assert.Throws<TemplateException>(() => Read(commented, "a.json"));
            Assert.Throws<TemplateException>(() => Read(commented, "a.xyz"));

            var car = Read(Text);
            using (var stream = new MemoryStream())
            {
                // The ".bson" name makes Save write the binary form, and the position is reset so
                // the reader starts at the beginning.
                car.Save(stream, "a.bson");
                stream.Position = 0;
                using (var reader = TemplateReader.FromStream(stream, "a.bson"))
                {
                    Assert.IsType<BsonTemplateReader>(reader);
                    // The binary round trip must give the same JSON text as the original.
                    Assert.Equal(car.ToString("J"), reader.ReadDefaultTemplate().ToString("J"));
                }
            }
        }

        [Fact]
        public void FileBaseAndExcludedLayers()
        {
            var dir = Directory.CreateTempSubdirectory("templates").FullName;
            try
            {
                var basePath = Path.Combine(dir, "Base.tx");
                File.WriteAllText(basePath, "{ '@type': 'Car', Speed: 3, Color: 'red' }");
                // The base is given as a file path with forward slashes instead of an inline
                // object.
                var text = "{ '$base': '" + basePath.Replace("\\", "/") + "', Color: 'green', '/Debug': { '@layer': 'debug' }, '/Body': {} }";

                // Excluding "debug" removes the child whose '@layer' is "debug".
                var car = Read(text, "Car.tx", new List<string> { "debug" });
                // FromFile returns the same instance for the same path, the one already used as
                // the base.
                Assert.Same(TObject.FromFile(basePath), car.DeclaredBase);
                Assert.Null(car.Child("Debug"));
                Assert.NotNull(car.Child("Body"));
                // The file base is written back as its file name.
                Assert.Contains(basePath.Replace("\\", "/"), car.ToString("j").Replace("\\\\", "/"));
                // Speed 3 comes from the file base, since the child does not set it.
                Assert.Equal(3, car.ToObject<Car>(Context).Speed);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void ObjectRoundTrip()
        {
            var car = new Car { Speed = 5, Color = "grey", Wheel = new Wheel { Size = 17, Count = 3 }, Gears = new List<int> { 1, 2 }, Day = DayOfWeek.Friday, Secret = "x" };
            var json = TObject.FromObject(car).ToString("J");
            // The property marked TemplateIgnore is not written.
            Assert.DoesNotContain("Secret", json);

            // Converted without the shared context, since the target type is given.
            var back = Read(json, "Car.json").ToObject<Car>();
            Assert.Equal(5, back.Speed);
            Assert.Equal("grey", back.Color);
            Assert.Equal(17, back.Wheel.Size);
            // The list and the enum survive the round trip as well as the plain properties and the
            // nested object.
            Assert.Equal(new[] { 1, 2 }, back.Gears);
            Assert.Equal(DayOfWeek.Friday, back.Day);
            Assert.Null(back.Secret);
        }
    
        [Fact]
        public void BoundObjectWritesItsTemplateAsBaseAndOnlyChanges()
        {
            var dir = Directory.CreateTempSubdirectory("templates").FullName;
            try
            {
                var path = Path.Combine(dir, "Part.tx").Replace("\\", "/");
                // '@type' is Part's full type name.
                File.WriteAllText(path, "{ '@type': '" + typeof(Part).FullName + "', Speed: 1, Color: 'red', '/Door': { Speed: 2 } }");
                var part = TObject.FromFile(path).ToObject<Part>();
                // The bound object keeps the cached template it was built from.
                Assert.Same(TObject.FromFile(path), part.Template);
                Assert.Equal(2, ((Part)part.GetTemplateChild("Door")).Speed);

                part.Color = "blue";
                // Speed keeps its template value but is still marked as overridden, so it is
                // written.
                part.SetTemplateOverride(TName.PropertyName("Speed"), true);
                var saved = TObject.FromObject(part);

                // The saved template uses the bound template as its base and holds only the
                // changed or overridden values.
                Assert.Same(part.Template, saved.DeclaredBase);
                Assert.Equal(new[] { "Speed", "Color" }, saved.Properties().Select(p => p.Name.Value));
                // Door is unchanged, so it is not written and still comes from the base.
                Assert.Null(saved.Child("Door"));

                var back = Read(saved.ToString("J"), "Save.tx").ToObject<Part>();
                Assert.Equal("blue", back.Color);
                // After reading back, Color is overridden and Door comes from the file template.
                Assert.Equal(2, ((Part)back.GetTemplateChild("Door")).Speed);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
