// Stand-in for the product's message resources (Telbezo.Palplus.Resources.Messages): a resource
// manager that gives the plain text of each key in MessagesKeys, whatever the culture.
using System.Globalization;
using System.Resources;

namespace Telbezo.Palplus.Resources
{
    public static class Messages
    {
        private static readonly ResourceManager resourceManager = new KeyTextResourceManager();

        public static ResourceManager ResourceManager
        {
            get { return resourceManager; }
        }

        private sealed class KeyTextResourceManager : ResourceManager
        {
            public override string GetString(string name)
            {
                return MessagesKeys.GetText(name);
            }

            public override string GetString(string name, CultureInfo culture)
            {
                return MessagesKeys.GetText(name);
            }
        }
    }
}
