namespace FreeYouTubeToDVDConverter.Properties {
    using System.Runtime.CompilerServices;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Reflection;
    using System.Globalization;
    using System.Resources;

    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и т.д.
    /// </summary>
    // Этот класс создан автоматически классом StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX и снова запустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal Resources() {
            gV5W4A4a03kAE7x6Mm.h.phGg3wnzi7yh8();
        }
        
        /// <summary>
        ///   Возврат кэшированного экземпляра ResourceManager, используемого этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            [MethodImpl(MethodImplOptions.NoInlining)]

            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("FreeYouTubeToDVDConverter.Properties.Resources", typeof(Resources).Assembly);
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
        internal static global::System.Globalization.CultureInfo Culture {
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
        ///   Поиск ресурса типа System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap down {
            [MethodImpl(MethodImplOptions.NoInlining)]

            get {
                object obj = ResourceManager.GetObject(Strings.StringLookup.Get(5066), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Поиск ресурса типа System.Drawing.Icon.
        /// </summary>
        internal static System.Drawing.Icon Error {
            [MethodImpl(MethodImplOptions.NoInlining)]

            get {
                object obj = ResourceManager.GetObject(Strings.StringLookup.Get(5078), resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        /// <summary>
        ///   Поиск ресурса типа System.Drawing.Icon.
        /// </summary>
        internal static System.Drawing.Icon FormIcon {
            [MethodImpl(MethodImplOptions.NoInlining)]

            get {
                object obj = ResourceManager.GetObject(Strings.StringLookup.Get(5092), resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        /// <summary>
        ///   Поиск ресурса типа System.Drawing.Icon.
        /// </summary>
        internal static System.Drawing.Icon MainIcon {
            [MethodImpl(MethodImplOptions.NoInlining)]

            get {
                object obj = ResourceManager.GetObject(Strings.StringLookup.Get(5112), resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        /// <summary>
        ///   Поиск ресурса типа System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap movieCurrent {
            [MethodImpl(MethodImplOptions.NoInlining)]

            get {
                object obj = ResourceManager.GetObject(Strings.StringLookup.Get(5132), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Поиск ресурса типа System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap movieError {
            [MethodImpl(MethodImplOptions.NoInlining)]

            get {
                object obj = ResourceManager.GetObject(Strings.StringLookup.Get(5160), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Поиск ресурса типа System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap movieSuccess {
            [MethodImpl(MethodImplOptions.NoInlining)]

            get {
                object obj = ResourceManager.GetObject(Strings.StringLookup.Get(5184), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Поиск ресурса типа System.Drawing.Icon.
        /// </summary>
        internal static System.Drawing.Icon Success {
            [MethodImpl(MethodImplOptions.NoInlining)]

            get {
                object obj = ResourceManager.GetObject(Strings.StringLookup.Get(5212), resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        /// <summary>
        ///   Поиск ресурса типа System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap up {
            [MethodImpl(MethodImplOptions.NoInlining)]

            get {
                object obj = ResourceManager.GetObject(Strings.StringLookup.Get(5230), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Поиск ресурса типа System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap videoFolder {
            [MethodImpl(MethodImplOptions.NoInlining)]

            get {
                object obj = ResourceManager.GetObject(Strings.StringLookup.Get(5238), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
    }
}
