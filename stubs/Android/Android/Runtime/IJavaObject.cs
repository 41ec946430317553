// Stand-in for Xamarin's Android.Runtime.IJavaObject: the mark of a managed object that stands for a Java object.

namespace Android.Runtime
{
	public interface IJavaObject
	{
	}
}
