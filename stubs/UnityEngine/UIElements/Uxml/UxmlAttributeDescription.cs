// Stand-in for the legacy UnityEngine.UIElements.UxmlAttributeDescription family (Unity UI Toolkit): typed UXML attributes read from a bag by name.
using System.Globalization;

namespace UnityEngine.UIElements
{
    public abstract class UxmlAttributeDescription
    {
        public enum Use { None = 0, Optional = 1, Prohibited = 2, Required = 3 }

        public string name { get; set; }
        public string[] obsoleteNames { get; set; }
        public string type { get; protected set; }
        public string typeNamespace { get; protected set; }
        public abstract string defaultValueAsString { get; }
        public Use use { get; set; } = Use.Optional;

        /// <summary>
        /// The CreationContext argument is ignored in this stub, so only the bag is read. Unity
        /// also checks the context's template attribute overrides first, and an override there wins
        /// over the bag.
        /// </summary>
        protected bool TryGetValueFromBag(IUxmlAttributes bag, CreationContext cc, out string value)
        {
            value = null;
            if (bag == null || string.IsNullOrEmpty(name)) return false;
            if (bag.TryGetAttributeValue(name, out value)) return true;
            if (obsoleteNames != null)
                foreach (var n in obsoleteNames)
                    if (bag.TryGetAttributeValue(n, out value)) return true;
            return false;
        }
    }

    public abstract class TypedUxmlAttributeDescription<T> : UxmlAttributeDescription
    {
        public T defaultValue { get; set; }

        public override string defaultValueAsString => defaultValue?.ToString();

        public abstract T GetValueFromBag(IUxmlAttributes bag, CreationContext cc);

        protected T Read(IUxmlAttributes bag, CreationContext cc, System.Func<string, (bool ok, T v)> parse)
        {
            if (TryGetValueFromBag(bag, cc, out var s))
            {
                var (ok, v) = parse(s);
                if (ok) return v;
            }
            return defaultValue;
        }
    }

    public class UxmlStringAttributeDescription : TypedUxmlAttributeDescription<string>
    {
        public UxmlStringAttributeDescription()
        {
            type = "string";
            defaultValue = string.Empty;
        }

        public override string GetValueFromBag(IUxmlAttributes bag, CreationContext cc) => Read(bag, cc, s => (true, s));
    }

    public class UxmlFloatAttributeDescription : TypedUxmlAttributeDescription<float>
    {
        public UxmlFloatAttributeDescription()
        {
            type = "float";
        }

        public override float GetValueFromBag(IUxmlAttributes bag, CreationContext cc) =>
            Read(bag, cc, s => (float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var f), f));
    }

    public class UxmlDoubleAttributeDescription : TypedUxmlAttributeDescription<double>
    {
        public UxmlDoubleAttributeDescription()
        {
            type = "double";
        }

        public override double GetValueFromBag(IUxmlAttributes bag, CreationContext cc) =>
            Read(bag, cc, s => (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var f), f));
    }

    public class UxmlIntAttributeDescription : TypedUxmlAttributeDescription<int>
    {
        public UxmlIntAttributeDescription()
        {
            type = "int";
        }

        public override int GetValueFromBag(IUxmlAttributes bag, CreationContext cc) =>
            Read(bag, cc, s => (int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out var i), i));
    }

    public class UxmlLongAttributeDescription : TypedUxmlAttributeDescription<long>
    {
        public UxmlLongAttributeDescription()
        {
            type = "long";
        }

        public override long GetValueFromBag(IUxmlAttributes bag, CreationContext cc) =>
            Read(bag, cc, s => (long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out var i), i));
    }

    public class UxmlBoolAttributeDescription : TypedUxmlAttributeDescription<bool>
    {
        public UxmlBoolAttributeDescription()
        {
            type = "boolean";
        }

        public override bool GetValueFromBag(IUxmlAttributes bag, CreationContext cc) =>
            Read(bag, cc, s => (bool.TryParse(s, out var b), b));
    }

    public class UxmlColorAttributeDescription : TypedUxmlAttributeDescription<Color>
    {
        public UxmlColorAttributeDescription()
        {
            type = "string";
            defaultValue = new Color(0, 0, 0, 1);
        }

        public override Color GetValueFromBag(IUxmlAttributes bag, CreationContext cc) =>
            Read(bag, cc, s => (StyleParser.TryColor(s, out var c), c));
    }

    public class UxmlEnumAttributeDescription<T> : TypedUxmlAttributeDescription<T> where T : struct, System.IConvertible
    {
        public UxmlEnumAttributeDescription()
        {
            type = "string";
        }

        public override T GetValueFromBag(IUxmlAttributes bag, CreationContext cc) =>
            Read(bag, cc, s => StyleParser.TryEnum(typeof(T), s, out var e) ? (true, (T)e) : (false, default));
    }
}
