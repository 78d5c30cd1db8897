// Stand-in for the Xbim IFC store (Xbim.Ifc / Xbim.IO, not served): IfcStore.Open reads an IFC
// STEP (ISO 10303-21) file into entities; types the stand-in does not know stay plain entities.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Xbim.Common;
using Xbim.Common.Geometry;
using Xbim.Common.Metadata;
using Xbim.Common.Step21;
using Xbim.IO;

namespace Xbim.Common.Step21
{
    /// <summary>A reference to another instance (#label) inside an attribute list.</summary>
    public class StepRef
    {
        public int Label;
    }

    /// <summary>A typed value such as IFCLABEL('x') or IFCLENGTHMEASURE(2.5).</summary>
    public class StepValue : Xbim.Ifc4.Interfaces.IIfcValue
    {
        public string TypeName { get; set; }
        public object Value { get; set; }

        public override string ToString() => Value is double d ? d.ToString(CultureInfo.InvariantCulture) : Value?.ToString();
    }

    /// <summary>Parses the DATA section of a STEP physical file.</summary>
    public class StepParser
    {
        readonly string _s;
        int _p;

        public StepParser(string text) { _s = text; }

        public static string Schema(string text) => Regex.Match(text, @"FILE_SCHEMA\s*\(\s*\(\s*'([^']*)'", RegexOptions.IgnoreCase).Groups[1].Value.ToUpperInvariant();

        /// <summary>Yields (label, type name, attributes) for each instance.</summary>
        public IEnumerable<Tuple<int, string, List<object>>> Instances()
        {
            _p = _s.IndexOf("DATA;", StringComparison.Ordinal);
            if (_p < 0) yield break;
            _p += 5;
            while (true)
            {
                Skip();
                if (_p >= _s.Length || string.CompareOrdinal(_s, _p, "ENDSEC", 0, 6) == 0) yield break;
                if (_s[_p] != '#') throw new FormatException("STEP: instance expected at " + _p);
                _p++;
                int label = int.Parse(Token(), CultureInfo.InvariantCulture);
                Skip(); Expect('=');
                Skip();
                string name = Token();
                Skip();
                var args = (List<object>)Value();
                Skip(); Expect(';');
                yield return Tuple.Create(label, name.ToUpperInvariant(), args);
            }
        }

        object Value()
        {
            Skip();
            char c = _s[_p];
            if (c == '(')
            {
                _p++;
                var list = new List<object>();
                Skip();
                if (_s[_p] == ')') { _p++; return list; }
                while (true)
                {
                    list.Add(Value());
                    Skip();
                    if (_s[_p] == ',') { _p++; continue; }
                    Expect(')');
                    return list;
                }
            }
            if (c == '$' || c == '*') { _p++; return null; }
            if (c == '#') { _p++; return new StepRef { Label = int.Parse(Token(), CultureInfo.InvariantCulture) }; }
            if (c == '\'')
            {
                var sb = new StringBuilder();
                _p++;
                while (true)
                {
                    if (_s[_p] == '\'')
                    {
                        if (_p + 1 < _s.Length && _s[_p + 1] == '\'') { sb.Append('\''); _p += 2; continue; }
                        _p++;
                        return sb.ToString();
                    }
                    sb.Append(_s[_p++]);
                }
            }
            if (c == '.')
            {
                int end = _s.IndexOf('.', _p + 1);
                string e = _s.Substring(_p + 1, end - _p - 1);
                _p = end + 1;
                return e == "T" ? (object)true : e == "F" ? (object)false : e;
            }
            string tok = Token();
            Skip();
            if (_p < _s.Length && _s[_p] == '(')
            {
                // typed value: the list holds the single wrapped value
                var inner = (List<object>)Value();
                return new StepValue { TypeName = tok.ToUpperInvariant(), Value = inner.FirstOrDefault() };
            }
            return double.Parse(tok, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        string Token()
        {
            int start = _p;
            while (_p < _s.Length && (char.IsLetterOrDigit(_s[_p]) || _s[_p] == '_' || _s[_p] == '-' || _s[_p] == '+' || _s[_p] == '.' && start < _p && !char.IsLetter(_s[start]))) _p++;
            return _s.Substring(start, _p - start);
        }

        void Skip()
        {
            while (_p < _s.Length)
            {
                if (char.IsWhiteSpace(_s[_p])) _p++;
                else if (string.CompareOrdinal(_s, _p, "/*", 0, 2) == 0) { int e = _s.IndexOf("*/", _p + 2, StringComparison.Ordinal); _p = e < 0 ? _s.Length : e + 2; }
                else break;
            }
        }

        void Expect(char c)
        {
            if (_p >= _s.Length || _s[_p] != c) throw new FormatException($"STEP: '{c}' expected at {_p}");
            _p++;
        }
    }
}

namespace Xbim.IO
{
    /// <summary>Base of every read entity: its label, model, type and raw attribute values.</summary>
    public class PersistEntity : IPersistEntity
    {
        public int EntityLabel { get; internal set; }
        public IModel Model { get; internal set; }
        public ExpressType ExpressType { get; internal set; }
        internal List<object> Attributes = new List<object>();

        internal object Raw(int i) => i < Attributes.Count ? Attributes[i] : null;

        internal IPersistEntity Entity(object v) => v is StepRef r ? Model.Instances[r.Label] : null;

        protected string Str(int i) => Raw(i) is StepValue v ? v.ToString() : Raw(i)?.ToString();

        protected double Num(int i) => Raw(i) is StepValue v ? Convert.ToDouble(v.Value, CultureInfo.InvariantCulture) : Raw(i) is double d ? d : 0;

        protected T Ref<T>(int i) where T : class => Entity(Raw(i)) as T;

        protected IEnumerable<T> Refs<T>(int i) where T : class => (Raw(i) as List<object> ?? new List<object>()).Select(Entity).OfType<T>();

        /// <summary>Instances of T whose reference list names this entity (an inverse attribute).</summary>
        protected IEnumerable<T> Inverse<T>(Func<T, IEnumerable<object>> related) where T : class => Model.Instances.OfType<T>().Where(r => related(r).Contains(this));
    }

    public class EntityCollection : IEntityCollection
    {
        internal readonly Dictionary<int, IPersistEntity> Items = new Dictionary<int, IPersistEntity>();

        public IPersistEntity this[int label] => Items.TryGetValue(label, out var e) ? e : null;

        public IEnumerator<IPersistEntity> GetEnumerator() => Items.Values.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Xbim.Ifc
{
    public class ModelFactors : IModelFactors
    {
        public double DeflectionAngle { get; set; } = 0.5;
        public double DeflectionTolerance { get; set; }
        public double OneMilliMetre { get; internal set; } = 0.001;
    }

    public class IfcStore : IModel
    {
        public IEntityCollection Instances { get; } = new EntityCollection();
        public IModelFactors ModelFactors { get; } = new ModelFactors();
        public XbimGeometryStore GeometryStore { get; } = new XbimGeometryStore();
        public IModel ReferencingModel => this;
        public IModel Model => this;
        /// <summary>
        /// SchemaVersion is the upper-cased text from FILE_SCHEMA, for example IFC4, whereas Xbim's
        /// IModel.SchemaVersion is an XbimSchemaVersion enumeration value.
        /// </summary>
        public string SchemaVersion { get; private set; }

        public static IfcStore Open(string path)
        {
            // Open here reads only STEP text from disk; Xbim's IfcStore.Open also opens ifcXML,
            // zipped IFC and xbim files and takes further optional arguments.
            var text = File.ReadAllText(path);
            var store = new IfcStore { SchemaVersion = StepParser.Schema(text) };
            // IFC2X3 files take the Ifc2x3 class where the stand-in has one, else the Ifc4 one.
            var ns = store.SchemaVersion.StartsWith("IFC2X3") ? "Xbim.Ifc2x3." : "Xbim.Ifc4.";
            var items = ((EntityCollection)store.Instances).Items;
            foreach (var inst in new StepParser(text).Instances())
            {
                var type = _type(ns, inst.Item2) ?? _type("Xbim.Ifc4.", inst.Item2);
                // Entities whose type has no class here become bare PersistEntity objects holding
                // only their raw attributes, while Xbim builds a typed object for every schema
                // entity.
                var e = type != null ? (PersistEntity)Activator.CreateInstance(type) : new PersistEntity();
                e.EntityLabel = inst.Item1;
                e.Model = store;
                e.Attributes = inst.Item3;
                e.ExpressType = ExpressType.Get(type?.Name ?? inst.Item2, type ?? typeof(PersistEntity));
                items[inst.Item1] = e;
            }
            var lengthUnit = store.Instances.OfType<PersistEntity>().FirstOrDefault(e => e.ExpressType.ExpressName == "IFCSIUNIT" && (e.Raw(1) as string) == "LENGTHUNIT");
            // OneMilliMetre becomes 1 only when the first SI length unit found anywhere in the
            // file has the MILLI prefix, and otherwise stays 0.001; Xbim derives it from the
            // project's length unit, including other prefixes and conversion-based units.
            if (lengthUnit?.Raw(2) as string == "MILLI") ((ModelFactors)store.ModelFactors).OneMilliMetre = 1;
            return store;
        }

        static readonly Dictionary<string, Type> _types = typeof(IfcStore).Assembly.GetTypes()
            .Where(t => t.Namespace != null && t.Namespace.StartsWith("Xbim.Ifc") && typeof(PersistEntity).IsAssignableFrom(t) && !t.IsAbstract)
            .ToDictionary(t => t.Namespace.Substring(0, t.Namespace.IndexOf('.', 5) + 1) + t.Name.ToUpperInvariant());

        static Type _type(string ns, string name) => _types.TryGetValue(ns + name, out var t) ? t : null;
    }

    /// <summary>A surface colour: red, green, blue, alpha and the rendering factors.</summary>
    public class XbimColour
    {
        public float Red, Green, Blue, Alpha;

        public XbimColour(float red, float green, float blue, float alpha, float diffuse, float transmission, float diffuseTransmission, float reflection, float specular)
        {
            // The five factor arguments are ignored in this stub; Xbim's XbimColour keeps them as
            // its DiffuseFactor, TransmissionFactor, DiffuseTransmissionFactor, ReflectionFactor
            // and SpecularFactor properties.
            Red = red; Green = green; Blue = blue; Alpha = alpha;
        }

        public bool IsTransparent => Alpha < 1;
    }
}
