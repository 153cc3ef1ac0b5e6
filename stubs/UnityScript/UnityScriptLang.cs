// Stand-in for the UnityScript runtime (UnityScript.Lang) for this project: the dynamic Array
// and the late-bound helpers that the converted scripts in src/ call, written from those callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Boo.Lang.Runtime;

namespace UnityScript.Lang
{
	/// <summary>The growable, untyped JavaScript-style array.</summary>
	[Serializable]
	public class Array : IList
	{
		private readonly List<object> items = new List<object>();

		public Array()
		{
		}

		/// <summary>An array holding the given items as its elements.</summary>
		public Array(params object[] items)
		{
			if (items != null)
				this.items.AddRange(items);
		}

		/// <summary>The number of elements; setting it drops elements from the end or pads with null.</summary>
		public int length
		{
			get { return items.Count; }
			set
			{
				if (value < 0)
					throw new ArgumentOutOfRangeException(nameof(value));
				if (value < items.Count)
					items.RemoveRange(value, items.Count - value);
				while (items.Count < value)
					items.Add(null);
			}
		}

		public object this[int index]
		{
			get { return items[index]; }
			set { items[index] = value; }
		}

		/// <summary>Appends the value and returns the new length.</summary>
		public int Push(object value)
		{
			items.Add(value);
			return items.Count;
		}

		public void Clear()
		{
			items.Clear();
		}

		/// <summary>A typed copy, e.g. a Component[] for typeof(Component).</summary>
		public System.Array ToBuiltin(Type elementType)
		{
			System.Array result = System.Array.CreateInstance(elementType, items.Count);
			for (int i = 0; i < items.Count; i++)
				result.SetValue(RuntimeServices.Coerce(items[i], elementType), i);
			return result;
		}

		public IEnumerator GetEnumerator()
		{
			return items.GetEnumerator();
		}

		int ICollection.Count { get { return items.Count; } }
		bool ICollection.IsSynchronized { get { return false; } }
		object ICollection.SyncRoot { get { return this; } }
		bool IList.IsFixedSize { get { return false; } }
		bool IList.IsReadOnly { get { return false; } }
		int IList.Add(object value) { return Push(value) - 1; }
		bool IList.Contains(object value) { return RuntimeServices.op_Member(value, items); }
		int IList.IndexOf(object value) { return items.IndexOf(value); }
		void IList.Insert(int index, object value) { items.Insert(index, value); }
		void IList.Remove(object value) { items.Remove(value); }
		void IList.RemoveAt(int index) { items.RemoveAt(index); }
		void ICollection.CopyTo(System.Array array, int index) { ((ICollection) items).CopyTo(array, index); }
	}

	/// <summary>Late-bound calls and loops of UnityScript code.</summary>
	public static class UnityRuntimeServices
	{
		/// <summary>Calls the public instance method name on target with the overload that fits args.</summary>
		public static object Invoke(object target, string name, object[] args, Type scriptBaseType)
		{
			if (target == null)
				throw new NullReferenceException("Cannot call " + name + " on null.");
			args = args ?? new object[0];
			MethodInfo best = null;
			int bestScore = -1;
			foreach (MethodInfo method in target.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance))
			{
				if (method.Name != name || method.IsGenericMethodDefinition)
					continue;
				int score = RuntimeServices.Fit(method.GetParameters(), args);
				if (score > bestScore)
				{
					best = method;
					bestScore = score;
				}
			}
			if (best == null)
				throw new MissingMethodException(target.GetType().FullName, name);
			object[] converted = RuntimeServices.CoerceArgs(best.GetParameters(), args);
			return best.Invoke(target, BindingFlags.DoNotWrapExceptions, null, converted, null);
		}

		public static object GetProperty(object target, string name)
		{
			return RuntimeServices.GetMember(target, name);
		}
	}
}
