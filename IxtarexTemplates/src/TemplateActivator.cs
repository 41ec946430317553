using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Ixtarex.Templates
{
    /// <summary>
    /// Builds objects from templates and templates from objects by reflection. A template's
    /// "@type" names the type to create (resolved by the context), its extended properties set
    /// the object's properties and fields of the same names, and for an <see cref="ITemplatable"/>
    /// its extended children become the object's template children. Converters in the context, or
    /// the object's own TemplateConverter, take the place of these rules for the types they handle.
    /// </summary>
    public static class TemplateActivator
    {
        const BindingFlags MemberFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        const int MaxDepth = 16;

        /// <summary>
        /// Creates an instance from <paramref name="template"/>. The declared type of the template
        /// wins over <paramref name="type"/>, which is used when the template declares none.
        /// </summary>
        public static object CreateInstance(TObject template, Type type, TemplateContext context)
        {
            context = context ?? new TemplateContext();
            var declared = template.ExtendedType;
            var resolved = declared != null ? context.ResolveType(declared) : null;
            if (declared != null && resolved == null)
            {
                throw new TemplateException(string.Format("Unknown type '{0}' in '{1}'", declared, template.Path));
            }
            var targetType = resolved ?? type;
            if (targetType == null)
            {
                throw new TemplateException(string.Format("No type for '{0}'", template.Path));
            }
            var converter = context.GetConverter(targetType);
            if (converter != null)
            {
                var converted = converter.ToObject(template, targetType, context);
                if (converted != null)
                {
                    return converted;
                }
            }
            object instance;
            try
            {
                instance = Activator.CreateInstance(targetType, true);
            }
            catch (MissingMethodException e)
            {
                throw new TemplateException(string.Format("Cannot create '{0}' for '{1}'", targetType, template.Path), e);
            }
            ApplyTemplate(template, instance, context);
            return instance;
        }

        /// <summary>
        /// Sets the extended properties of <paramref name="template"/> on an existing
        /// <paramref name="instance"/>. For an <see cref="ITemplatable"/>, each extended child is
        /// applied to the template child of the same name, or created (as the child's declared
        /// type, or as the instance's own type) and handed to SetTemplateChild; the instance is then
        /// bound to the template.
        /// </summary>
        public static void ApplyTemplate(TObject template, object instance, TemplateContext context)
        {
            context = context ?? new TemplateContext();
            ApplyProperties(template, instance, context, true);
            var templatable = instance as ITemplatable;
            if (templatable == null)
            {
                return;
            }
            foreach (var childNode in template.ExtendedChildren())
            {
                var childTemplate = childNode as TObject;
                if (childTemplate == null)
                {
                    continue;
                }
                var name = childNode.Name.Value;
                var existing = templatable.GetTemplateChild(name);
                if (existing != null)
                {
                    ApplyTemplate(childTemplate, existing, context);
                }
                else
                {
                    var child = CreateInstance(childTemplate, instance.GetType(), context) as ITemplatable;
                    if (child == null)
                    {
                        throw new TemplateException(string.Format("'{0}' is not a templatable child", childNode.Path));
                    }
                    templatable.SetTemplateChild(name, child);
                }
            }
            var layer = template.ExtendedAttribute("layer").GetValue<string>(null);
            if (layer != null)
            {
                templatable.TemplateLayer = layer;
            }
            templatable.Template = template;
        }

        /// <summary>
        /// Sets only the extended properties of <paramref name="template"/> on
        /// <paramref name="instance"/>; children and the template binding are left as they are.
        /// With <paramref name="replaceLists"/> a list in the template replaces the object's list,
        /// otherwise its items are added to the list the object already holds.
        /// </summary>
        public static void ApplyProperties(TObject template, object instance, TemplateContext context, bool replaceLists)
        {
            context = context ?? new TemplateContext();
            var dictionary = instance as IDictionary;
            foreach (var property in template.ExtendedProperties())
            {
                if (dictionary != null)
                {
                    SetEntry(dictionary, property, context);
                }
                else
                {
                    SetMember(instance, property, context, replaceLists);
                }
            }
        }

        /// <summary>
        /// The key and value types of a dictionary (object for a dictionary that is not generic).
        /// </summary>
        static Type[] DictionaryTypes(Type type)
        {
            var generic = type.GetInterfaces().Concat(new[] { type }).FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IDictionary<,>));
            return generic != null ? generic.GetGenericArguments() : new[] { typeof(object), typeof(object) };
        }

        /// <summary>
        /// A property of a dictionary's template is an entry: its name is the key.
        /// </summary>
        static void SetEntry(IDictionary dictionary, TNode node, TemplateContext context)
        {
            var types = DictionaryTypes(dictionary.GetType());
            try
            {
                dictionary[TValue.ConvertValue(node.Name.Value, types[0])] = ToValue(node, types[1], context);
            }
            catch (Exception e) when (!(e is TemplateException))
            {
                throw new TemplateException(string.Format("Cannot set '{0}': {1}", node.Path, e.Message), e);
            }
        }

        static bool Ignored(MemberInfo member)
        {
            var attribute = member.GetCustomAttribute<TemplateIgnoreAttribute>(true);
            return attribute != null && attribute.Ignore;
        }

        static void SetMember(object instance, TNode node, TemplateContext context, bool replaceLists)
        {
            var name = node.Name.Value;
            var type = instance.GetType();
            var property = type.GetProperty(name, MemberFlags);
            var field = property == null ? type.GetField(name, MemberFlags) : null;
            if ((property == null || property.GetIndexParameters().Length != 0) && field == null)
            {
                if (context.IgnoreUnknownMembers) return;
                throw new TemplateException(string.Format("'{0}' has no member '{1}' ('{2}')", type, name, node.Path));
            }
            if (Ignored((MemberInfo)property ?? field))
            {
                return;
            }
            var memberType = property != null ? property.PropertyType : field.FieldType;
            var current = property != null ? (property.CanRead ? property.GetValue(instance) : null) : field.GetValue(instance);
            try
            {
                var obj = node as TObject;
                if (obj != null && current != null && !memberType.IsValueType && obj.ExtendedType == null)
                {
                    // A nested object without a declared type is applied to the object already there.
                    ApplyTemplate(obj, current, context);
                    return;
                }
                var value = ToValue(node, memberType, context);
                if (!replaceLists && current is IList && !((IList)current).IsFixedSize && value is IEnumerable)
                {
                    foreach (var item in (IEnumerable)value) ((IList)current).Add(item);
                }
                else if (property != null)
                {
                    if (property.CanWrite)
                    {
                        property.SetValue(instance, value);
                    }
                    else if (current is IList && value is IEnumerable)
                    {
                        var list = (IList)current;
                        list.Clear();
                        foreach (var item in (IEnumerable)value) list.Add(item);
                    }
                }
                else
                {
                    field.SetValue(instance, value);
                }
            }
            catch (Exception e) when (!(e is TemplateException))
            {
                if (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
                throw new TemplateException(string.Format("Cannot set '{0}': {1}", node.Path, e.Message), e);
            }
        }

        static object ToValue(TNode node, Type type, TemplateContext context)
        {
            var obj = node as TObject;
            if (obj != null)
            {
                return CreateInstance(obj, type, context);
            }
            var value = ((TValue)node).Value;
            var list = value as IList;
            if (list != null && !(value is byte[]) && type != typeof(object))
            {
                return ToList(list, type, context);
            }
            return TValue.ConvertValue(value, type);
        }

        static object ToList(IList items, Type type, TemplateContext context)
        {
            Type elementType;
            if (type.IsArray)
            {
                elementType = type.GetElementType();
            }
            else
            {
                var enumerable = type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IEnumerable<>)
                    ? type
                    : type.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>));
                elementType = enumerable != null ? enumerable.GetGenericArguments()[0] : typeof(object);
            }
            var values = new List<object>();
            foreach (var item in items)
            {
                var itemObject = item as TObject;
                var itemList = item as IList;
                values.Add(itemObject != null ? CreateInstance(itemObject, elementType, context)
                    : itemList != null && elementType != typeof(object) ? ToList(itemList, elementType, context)
                    : TValue.ConvertValue(item, elementType));
            }
            if (type.IsArray)
            {
                var array = Array.CreateInstance(elementType, values.Count);
                for (int i = 0; i < values.Count; i++) array.SetValue(values[i], i);
                return array;
            }
            var listType = type.IsInterface || type.IsAbstract ? typeof(List<>).MakeGenericType(elementType) : type;
            var result = (IList)Activator.CreateInstance(listType);
            foreach (var value in values) result.Add(value);
            return result;
        }

        /// <summary>
        /// Creates a template from <paramref name="instance"/>: its type, its public read-write
        /// properties and fields that templates can hold, and for an <see cref="ITemplatable"/> its template
        /// children. An instance bound to a template gets that template as its base and only the
        /// properties that differ from it or that are marked as overrides.
        /// </summary>
        public static TNode CreateTemplate(object instance, TemplateContext context = null)
        {
            return CreateTemplate(instance, context ?? new TemplateContext(), null, null, new HashSet<object>(ReferenceEqualityComparer.Instance), 0);
        }

        static TNode CreateTemplate(object instance, TemplateContext context, TNode inherited, Type fallbackType, HashSet<object> visited, int depth)
        {
            var type = instance.GetType();
            var templatable = instance as ITemplatable;
            var converter = templatable != null && templatable.TemplateConverter != null ? templatable.TemplateConverter : context.GetConverter(type);
            if (converter != null)
            {
                var converted = converter.ToTemplate(instance, context);
                if (converted != null)
                {
                    return converted;
                }
            }
            visited.Add(instance);
            var result = new TObject();
            var template = templatable != null ? templatable.Template : null;
            if (template != null && template != inherited)
            {
                result.DeclaredBase = template;
            }
            var baseTemplate = template ?? inherited;
            // The type is written unless reading would create this type anyway: the one that the
            // base declares or, for a child without one, its parent's type (see ApplyTemplate).
            var readType = baseTemplate != null && baseTemplate.ExtendedType != null ? context.ResolveType(baseTemplate.ExtendedType) : fallbackType;
            if (readType != type)
            {
                result.DeclaredType = TemplateContext.FindType(type.Name) == type ? type.Name : type.FullName;
            }
            foreach (var member in type.GetProperties(BindingFlags.Instance | BindingFlags.Public).Concat<MemberInfo>(type.GetFields(BindingFlags.Instance | BindingFlags.Public).Where(x => !x.IsInitOnly)))
            {
                var property = member as PropertyInfo;
                // The template binding itself (Template, TemplateConverter, TemplateLayer) is not
                // a property of the object.
                if (property != null && (!property.CanRead || !property.CanWrite || property.GetSetMethod() == null || property.GetIndexParameters().Length != 0) || Ignored(member)
                    || templatable != null && typeof(ITemplatable).GetProperty(member.Name) != null)
                {
                    continue;
                }
                object value;
                try
                {
                    value = property != null ? property.GetValue(instance) : ((FieldInfo)member).GetValue(instance);
                }
                catch (TargetInvocationException)
                {
                    continue;
                }
                var node = ToNode(value, property != null ? property.PropertyType : ((FieldInfo)member).FieldType, context, visited, depth + 1);
                if (node == null)
                {
                    continue;
                }
                var name = TName.PropertyName(member.Name);
                if (baseTemplate != null && !(templatable != null && templatable.GetTemplateOverride(name)))
                {
                    // Equal to the template, or null where the template has nothing: reading
                    // gives the same value.
                    var baseNode = baseTemplate.ExtendedNode(name);
                    if (NodesEqual(baseNode, node) || baseNode == null && node is TValue && ((TValue)node).Value == null)
                    {
                        continue;
                    }
                }
                node.Name = name;
                result.Add(node, false);
            }
            if (templatable != null)
            {
                foreach (var childName in templatable.GetTemplateChildren())
                {
                    var child = templatable.GetTemplateChild(childName);
                    if (child == null || visited.Contains(child)) continue;
                    var name = new TName(childName, IsIdentifier(childName) ? TNameType.Child : TNameType.Quoted);
                    var childInherited = baseTemplate != null ? baseTemplate.ExtendedNode(name) : null;
                    var childNode = CreateTemplate(child, context, childInherited, type, visited, depth + 1);
                    // A child that only repeats what the base gives it is left to the base.
                    if (childInherited != null && childNode.Count == 0 && childNode.DeclaredBase == null)
                    {
                        continue;
                    }
                    childNode.Name = name;
                    result.Add(childNode, false);
                }
            }
            visited.Remove(instance);
            return result;
        }

        static bool IsIdentifier(string name)
        {
            return name.Length > 0 && !char.IsDigit(name[0]) && name.All(c => char.IsLetterOrDigit(c) || c == '_');
        }

        /// <summary>
        /// Turns a property value into a node, or returns null for values that templates do not
        /// hold: references to templatable objects, delegates, pointers, and objects that could not
        /// be created back.
        /// </summary>
        static TNode ToNode(object value, Type memberType, TemplateContext context, HashSet<object> visited, int depth)
        {
            if (value == null || value is string || value is Enum || value is decimal || value.GetType().IsPrimitive)
            {
                return value is IntPtr || value is UIntPtr ? null : new TValue(value);
            }
            var type = value.GetType();
            if (value is ITemplatable || value is Delegate || value is Type || value is TNode || value is MemberInfo || depth > MaxDepth || visited.Contains(value))
            {
                return null;
            }
            var typeConverter = TypeDescriptor.GetConverter(type);
            if (typeConverter.GetType() != typeof(TypeConverter) && !(typeConverter is CollectionConverter) && !(typeConverter is ReferenceConverter)
                && typeConverter.CanConvertTo(typeof(string)) && typeConverter.CanConvertFrom(typeof(string)))
            {
                return new TValue(typeConverter.ConvertToInvariantString(value));
            }
            var dictionary = value as IDictionary;
            if (dictionary != null)
            {
                // Each entry is a property named after its key.
                var valueType = DictionaryTypes(type)[1];
                var entries = new TObject();
                foreach (DictionaryEntry entry in dictionary)
                {
                    var entryNode = ToNode(entry.Value, valueType, context, visited, depth + 1);
                    if (entryNode == null) return null;
                    entryNode.Name = TName.PropertyName(Convert.ToString(entry.Key, CultureInfo.InvariantCulture));
                    entries.Add(entryNode, false);
                }
                return entries;
            }
            var enumerable = value as IEnumerable;
            if (enumerable != null)
            {
                if (!(value is IList))
                {
                    return null;
                }
                var items = new List<object>();
                foreach (var item in enumerable)
                {
                    var node = ToNode(item, null, context, visited, depth + 1);
                    if (node == null) return null;
                    var itemValue = node as TValue;
                    items.Add(itemValue != null ? itemValue.Value : node);
                }
                return new TValue(items);
            }
            if (context.GetConverter(type) == null && !type.IsValueType && type.GetConstructor(Type.EmptyTypes) == null)
            {
                return null;
            }
            return CreateTemplate(value, context, null, memberType, visited, depth);
        }

        /// <summary>
        /// Compares two nodes by content: values by value (numbers by their double value, so a
        /// long read from text equals the int it was written from), objects by their sub nodes.
        /// </summary>
        static bool NodesEqual(TNode a, TNode b)
        {
            if (a == null || b == null)
            {
                return a == b;
            }
            var va = a as TValue;
            var vb = b as TValue;
            if (va != null || vb != null)
            {
                return va != null && vb != null && ValuesEqual(va.Value, vb.Value);
            }
            if (a.Count != b.Count || a.DeclaredBase != b.DeclaredBase)
            {
                return false;
            }
            return a.Nodes().All(n => NodesEqual(n, b.Node(n.Name)));
        }

        static bool ValuesEqual(object a, object b)
        {
            if (a == null || b == null)
            {
                return a == b;
            }
            if (a is TNode || b is TNode)
            {
                return a is TNode && b is TNode && NodesEqual((TNode)a, (TNode)b);
            }
            if (a is Enum || b is Enum)
            {
                return string.Equals(a.ToString(), b.ToString(), StringComparison.OrdinalIgnoreCase);
            }
            if (IsNumber(a) && IsNumber(b))
            {
                return Convert.ToDouble(a, CultureInfo.InvariantCulture) == Convert.ToDouble(b, CultureInfo.InvariantCulture);
            }
            var la = a as IList;
            var lb = b as IList;
            if (la != null && lb != null && !(a is string))
            {
                if (la.Count != lb.Count) return false;
                for (int i = 0; i < la.Count; i++)
                {
                    if (!ValuesEqual(la[i], lb[i])) return false;
                }
                return true;
            }
            return a.Equals(b);
        }

        static bool IsNumber(object value)
        {
            return value is IConvertible && !(value is string) && !(value is bool) && !(value is char) && value.GetType().IsPrimitive || value is decimal;
        }
    }
}
