/*
 * Gives the module one shared ResourceManager that reads its localized texts from this assembly's
 * ProLocalization resources.
 */
using System.Resources;

namespace Gartetix.GartetixX.Localization
{
    public static class ProLocalization
    {
        /// <summary>
        /// The module's texts (ProLocalization.resx).
        /// </summary>
        public static readonly ResourceManager resMan = new ResourceManager("Gartetix.GartetixX.Localization.ProLocalization", typeof(ProLocalization).Assembly);
    }
}
