// Stand-in for dotnow's Unity bindings: the calls that Unity can't take from interpreted code are handed on here.
// The modules' types are real types, so AddComponent takes them directly.
using System.Reflection;
using UnityEngine;

namespace dotnow
{
	public static class OverrideBindings
	{
		/// <summary>GameObject.AddComponent(Type) on the GameObject `instance` with the type args[0]; answers the new component.</summary>
		public static object AddComponentOverride(AppDomain domain, MethodInfo overrideMethod, object instance, object[] args)
		{
			return ((GameObject)instance).AddComponent((System.Type)args[0]);
		}
	}
}
