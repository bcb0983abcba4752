namespace FreeYouTubeToDVDConverter  {
    using System.Diagnostics;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Reflection;
    using System.Globalization;
    using System.Resources;
    using System.Runtime.CompilerServices;

    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и т.д.
    /// </summary>
    // Этот класс создан автоматически классом StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX и снова запустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class StringResources {
        /// <summary>
        /// Stays null until ResourceManager is first read, then holds the cached manager.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;
        /// <summary>
        /// When null, lookups use the current thread's CurrentUICulture.
        /// </summary>
        private static global::System.Globalization.CultureInfo resourceCulture;
    
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal StringResources() {
            gV5W4A4a03kAE7x6Mm.h.phGg3wnzi7yh8();
        }
        
        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, использованный этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get {
                // The manager is built on first use and reused afterwards; two threads that arrive
                // together may each build one, and the last write wins, which gives the same
                // lookups.
                if (object.ReferenceEquals(resourceMan, null)) {
                    // The base name must match the embedded resource name, or every lookup below
                    // fails with MissingManifestResourceException.
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("FreeYouTubeToDVDConverter.StringResources", typeof(StringResources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Переопределяет свойство CurrentUICulture текущего потока для всех
        ///   подстановок ресурсов с помощью этого класса ресурса со строгой типизацией.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            // Setting this changes the language of every string returned below, for all callers,
            // because the field is static.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get {
                return resourceCulture;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        /// Each string property reads its value again on every call, so a change to Culture takes
        /// effect on the next read.
        /// </summary>
        public static string DVDVideoCreation {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get {
                return ResourceManager.GetString(Strings.StringLookup.Get(5264), resourceCulture);
            }
        }
        
        public static string NotSpaceOnDVDDisc {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get {
                // GetString returns null when the key is absent for the culture and all fallback
                // cultures.
                return ResourceManager.GetString(Strings.StringLookup.Get(5300), resourceCulture);
            }
        }
        
        public static string SomeURLsNotOpen {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get {
                return ResourceManager.GetString(Strings.StringLookup.Get(5338), resourceCulture);
            }
        }
        
        public static string TurnOffProxy {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get {
                return ResourceManager.GetString(Strings.StringLookup.Get(5372), resourceCulture);
            }
        }
        
        public static string VIDEO_TSExists {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get {
                return ResourceManager.GetString(Strings.StringLookup.Get(5400), resourceCulture);
            }
        }
    }
}
