using System;

namespace MonoTouch
{
	/// <summary>
	/// Marks a static method that native code calls back through a delegate; ahead-of-time
	/// compilers use it to make the method callable from native code.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method)]
	public class MonoPInvokeCallbackAttribute : Attribute
	{
		public Type DelegateType { get; private set; }

		public MonoPInvokeCallbackAttribute(Type delegateType)
		{
			DelegateType = delegateType;
		}
	}
}
