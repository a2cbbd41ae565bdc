using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Se.AlteTec.Reflection
{
	public class ReflectionUtil
	{
		private ReflectionUtil() {}

		/// <summary>
		/// The full name ("Namespace.Type.Method") of the method that calls this.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string GetMethodFullName()
		{
			MethodBase method = new StackFrame(1).GetMethod();
			if (method == null)
				return "";
			return (method.DeclaringType == null ? "" : method.DeclaringType.FullName + ".") + method.Name;
		}
	}
}
