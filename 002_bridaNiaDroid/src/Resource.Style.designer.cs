#pragma warning disable 1591

namespace bridaNia.Droid {
    
    
    /// <summary>
    ///  Fake Resource class.
    /// This will be replaced by the Xamarin.Android.Build.Tasks assembly in the final .apk output.
    ///  Its only function is to trick the compiler/IDEs so that it won't complain about us using R.whatever
    /// </summary>
    public partial class Resource {
        
        public partial class Style {
            
            static Style() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Style() {
            }
        }
    }
}
#pragma warning restore 1591
