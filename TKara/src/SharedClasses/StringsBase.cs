using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Resources;
using System.Threading;

namespace SharedClasses {
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [DebuggerNonUserCode]
    internal abstract class StringsBase {

        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;
        private static CultureInfo currentCulture;

        internal StringsBase() {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager {
            get {
                if (resourceMan == null) {
                    resourceMan = new ResourceManager("TKara.Localization.Strings", typeof(StringsBase).Assembly);
                }
                return resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        public static CultureInfo GetCurrentCulture() {
            if (currentCulture == null) {
                currentCulture = SetCurrentCulture();
            }
            return currentCulture;
        }

        private static CultureInfo SetCurrentCulture() {
            if (currentCulture == null) {
                if (resourceCulture == null) {
                    resourceCulture = Thread.CurrentThread.CurrentUICulture;
                }
                currentCulture = resourceCulture;
            }
            return currentCulture;
        }

        internal static string Get(string textName) {
            if (currentCulture == null) {
                currentCulture = SetCurrentCulture();
            }
            return ResourceManager.GetString(textName, currentCulture);
        }
    }
}
