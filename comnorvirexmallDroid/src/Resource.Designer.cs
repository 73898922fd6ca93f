#pragma warning disable 1591

namespace com.norvirex.mall.Droid {
	
	
	/// <summary>
	/// Helper class that defines how to create and update designer.cs file for your project
	/// </summary>
	public partial class Resource {
		
		public partial class Styleable {
			
			static Styleable() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Styleable() {
			}
		}
	}
}
#pragma warning restore 1591
