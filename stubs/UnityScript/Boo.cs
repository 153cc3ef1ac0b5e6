// Stand-in for the Boo runtime (Boo.Lang, Boo.Lang.Runtime) for this project: only the
// late-bound helpers that the converted scripts in src/ call, written from those callers.
using System;
using System.Collections;
using System.Globalization;
using System.Reflection;

namespace Boo.Lang
{
	/// <summary>A hash table with string keys, as used for XML node attributes.</summary>
	[Serializable]
	public class Hash : Hashtable
	{
		public Hash()
		{
		}
	}

	/// <summary>Marks a method whose body is late bound.</summary>
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Class)]
	public class DuckTypedAttribute : Attribute
	{
	}
}

namespace Boo.Lang.Runtime
{
	/// <summary>Late-bound operations: conversions, operators, member access by name.</summary>
	public static class RuntimeServices
	{
		private const BindingFlags InstanceMembers = BindingFlags.Public | BindingFlags.Instance;

		public static object Coerce(object value, Type toType)
		{
			if (value == null || toType == null || toType == typeof(object))
				return value;
			if (toType.IsInstanceOfType(value))
				return value;
			if (toType == typeof(string))
				return ToText(value);
			if (toType.IsEnum)
				return Enum.ToObject(toType, Convert.ChangeType(value, Enum.GetUnderlyingType(toType), CultureInfo.InvariantCulture));
			if ((toType.IsPrimitive || toType == typeof(decimal)) && value is IConvertible)
				return Convert.ChangeType(value, toType, CultureInfo.InvariantCulture);
			MethodInfo conversion = FindConversion(value.GetType(), toType);
			if (conversion != null)
				return conversion.Invoke(null, BindingFlags.DoNotWrapExceptions, null, new object[] { value }, null);
			throw new InvalidCastException("Cannot convert " + value.GetType() + " to " + toType + ".");
		}

		/// <summary>The "in" test: whether the container holds an element equal to item.</summary>
		public static bool op_Member(object item, object container)
		{
			IEnumerable items = container as IEnumerable;
			if (items == null)
				throw new ArgumentException("The container " + TypeName(container) + " is not enumerable.");
			foreach (object element in items)
			{
				if (EqualityOperator(item, element))
					return true;
			}
			return false;
		}

		public static void SetProperty(object target, string name, object value)
		{
			if (target == null)
				throw new NullReferenceException("Cannot set " + name + " on null.");
			Type type = target.GetType();
			PropertyInfo property = FindProperty(type, name);
			if (property != null && property.CanWrite)
			{
				property.SetValue(target, Coerce(value, property.PropertyType));
				return;
			}
			FieldInfo field = FindField(type, name);
			if (field != null && !field.IsInitOnly)
			{
				field.SetValue(target, Coerce(value, field.FieldType));
				return;
			}
			throw new MissingMemberException(type.FullName, name);
		}

		public static bool ToBool(object o)
		{
			if (o == null)
				return false;
			if (o is UnityEngine.Object engineObject)
				return engineObject;
			if (o is bool b)
				return b;
			if (IsNumber(o))
				return Convert.ToDouble(o, CultureInfo.InvariantCulture) != 0;
			return true;
		}

		public static bool UnboxBoolean(object o)
		{
			return Convert.ToBoolean(o, CultureInfo.InvariantCulture);
		}

		public static bool EqualityOperator(object a, object b)
		{
			if (ReferenceEquals(a, b))
				return true;
			if ((a == null || a is UnityEngine.Object) && (b == null || b is UnityEngine.Object))
				return (UnityEngine.Object) a == (UnityEngine.Object) b;
			if (a == null || b == null)
				return false;
			if (IsNumber(a) && IsNumber(b))
				return Convert.ToDouble(a, CultureInfo.InvariantCulture) == Convert.ToDouble(b, CultureInfo.InvariantCulture);
			return a.Equals(b);
		}

		// Helpers shared with UnityScript.Lang.UnityRuntimeServices.

		/// <summary>The string form of a value; numbers in the invariant culture, null as "".</summary>
		internal static string ToText(object value)
		{
			if (value == null)
				return string.Empty;
			if (value is IFormattable formattable)
				return formattable.ToString(null, CultureInfo.InvariantCulture);
			return value.ToString();
		}

		internal static bool IsNumber(object value)
		{
			if (value == null || value is Enum)
				return false;
			TypeCode code = Type.GetTypeCode(value.GetType());
			return code >= TypeCode.SByte && code <= TypeCode.Decimal;
		}

		/// <summary>Reads a public instance property or field by name.</summary>
		internal static object GetMember(object target, string name)
		{
			if (target == null)
				throw new NullReferenceException("Cannot read " + name + " of null.");
			Type type = target.GetType();
			PropertyInfo property = FindProperty(type, name);
			if (property != null && property.CanRead)
				return property.GetValue(target);
			FieldInfo field = FindField(type, name);
			if (field != null)
				return field.GetValue(target);
			throw new MissingMemberException(type.FullName, name);
		}

		/// <summary>The most derived public non-indexed property of that name.</summary>
		internal static PropertyInfo FindProperty(Type type, string name)
		{
			for (Type t = type; t != null; t = t.BaseType)
			{
				foreach (PropertyInfo property in t.GetProperties(InstanceMembers | BindingFlags.DeclaredOnly))
				{
					if (property.Name == name && property.GetIndexParameters().Length == 0)
						return property;
				}
			}
			return null;
		}

		internal static FieldInfo FindField(Type type, string name)
		{
			for (Type t = type; t != null; t = t.BaseType)
			{
				FieldInfo field = t.GetField(name, InstanceMembers | BindingFlags.DeclaredOnly);
				if (field != null)
					return field;
			}
			return null;
		}

		/// <summary>
		/// How well args fit the parameters: -1 when they cannot be passed, otherwise
		/// a higher number for more exact type matches.
		/// </summary>
		internal static int Fit(ParameterInfo[] parameters, object[] args)
		{
			if (parameters.Length != args.Length)
				return -1;
			int score = 0;
			for (int i = 0; i < args.Length; i++)
			{
				Type type = parameters[i].ParameterType;
				object arg = args[i];
				if (arg == null)
				{
					if (type.IsValueType && Nullable.GetUnderlyingType(type) == null)
						return -1;
				}
				else if (arg.GetType() == type)
					score += 2;
				else if (type.IsInstanceOfType(arg))
					score += 1;
				else if (!(IsNumber(arg) && (type.IsPrimitive && type != typeof(bool) && type != typeof(char) || type == typeof(decimal))))
					return -1;
			}
			return score;
		}

		internal static object[] CoerceArgs(ParameterInfo[] parameters, object[] args)
		{
			object[] converted = new object[args.Length];
			for (int i = 0; i < args.Length; i++)
				converted[i] = Coerce(args[i], parameters[i].ParameterType);
			return converted;
		}

		private static MethodInfo FindConversion(Type from, Type to)
		{
			foreach (Type owner in new[] { to, from })
			{
				foreach (MethodInfo method in owner.GetMethods(BindingFlags.Public | BindingFlags.Static))
				{
					if ((method.Name == "op_Implicit" || method.Name == "op_Explicit") && method.ReturnType == to)
					{
						ParameterInfo[] parameters = method.GetParameters();
						if (parameters.Length == 1 && parameters[0].ParameterType.IsAssignableFrom(from))
							return method;
					}
				}
			}
			return null;
		}

		private static string TypeName(object value)
		{
			return value == null ? "null" : value.GetType().FullName;
		}
	}
}
