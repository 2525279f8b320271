/*
 * Reflection helpers that look up a property or field by name on the compile-time type T, matching
 * public, non-public, instance and static members; they return null when no member matches.
 */
using System.Reflection;

namespace ChangingCulture
{
	internal class Util
	{

		internal static PropertyInfo GetInstanceProperty<T>(T instance, string propertyName)
		{
			BindingFlags flags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
			return typeof(T).GetProperty(propertyName, flags);
		}

		internal static FieldInfo GetInstanceField<T>(T instance, string fieldName)
		{
			BindingFlags flags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
			return typeof(T).GetField(fieldName, flags);
		}
	}
}
