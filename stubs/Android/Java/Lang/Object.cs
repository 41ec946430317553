// Stand-in for Xamarin's Java.Lang.Object: the base of every bound Java object. There is no Java VM here, so
// it holds nothing.

namespace Java.Lang
{
	public class Object : Android.Runtime.IJavaObject
	{
		public Object()
		{
		}
	}
}
