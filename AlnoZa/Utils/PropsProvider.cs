using System.Collections.Generic;

namespace AlnoZa.Utils
{
    /// <summary>
    /// A set of named values. Storable values are read through the reader when they are added,
    /// and SaveTo writes them back.
    /// </summary>
    public class PropsProvider
    {
        private readonly RegistryPropsReader reader;
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public PropsProvider(RegistryPropsReader reader)
        {
            this.reader = reader;
        }
    }
}
