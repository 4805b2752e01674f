/*
 * Copies every instance field of a data component onto another component by reflection, so a
 * freshly added component ends up with the deserialized component's state.
 */
using System.Reflection;
using WorldBuilder.Core.Components;

namespace WorldBuilder.Core
{
    public static class DataComponentBaseExtensions
    {
        public static void CopyFrom(this DataComponentBase target, DataComponentBase source)
        {
            // Fields come from the source's runtime type. Reflection does not return private
            // fields declared in base classes, so those are not copied, and SetValue throws if the
            // target is not of a compatible type.
            FieldInfo[] allFields
                = source.GetType().GetFields(
                    BindingFlags.Public
                    | BindingFlags.NonPublic
                    | BindingFlags.Instance);
            foreach (var field in allFields)
            {
                field.SetValue(target, field.GetValue(source));
            }
        }
    }
}
