/*
 * Provides one shared application-settings object. The static constructor builds a single Settings
 * instance and marks it synchronized, and Default returns that same instance to every caller.
 */
namespace FreeYouTubeToDVDConverter.Properties {
    using System.Runtime.CompilerServices;
    
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "10.0.0.0")]
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance;

        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Settings() {
            gV5W4A4a03kAE7x6Mm.h.phGg3wnzi7yh8();
        }

        [global::System.Runtime.CompilerServices.MethodImplAttribute(MethodImplOptions.NoInlining)]
        static Settings() {
            gV5W4A4a03kAE7x6Mm.h.phGg3wnzi7yh8();
            // Synchronized is declared to return SettingsBase, so the cast back to Settings is
            // needed. Marking the instance synchronized lets Default be used from several threads.
            defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        }
        
        public static Settings Default {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get {
                return defaultInstance;
            }
        }
    }
}
