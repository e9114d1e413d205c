// Stand-in for two plug-in namespaces that src/ only names: AOT (Unity's ahead-of-time
// compilation helpers; GPGSIds.cs has a using of it) and the Google Play services Status class
// (the return type of src/Com/Google/Android/Gms/Common/Api/Result.cs).
namespace AOT
{
	// Marks a static method that native code calls back.
	[System.AttributeUsage(System.AttributeTargets.Method)]
	public class MonoPInvokeCallbackAttribute : System.Attribute {
		public MonoPInvokeCallbackAttribute(System.Type type) {
		}
	}
}

namespace Com.Google.Android.Gms.Common.Api
{
	public class Status {
	}
}
