namespace Dorrinex.App.Portal.LmgImportExport.Properties {
    using System.Globalization;
    using System.Resources;

    /// <summary>Strongly typed access to Properties/Resources.resx.</summary>
    internal class Resources {

        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager {
            get {
                if (resourceMan == null) {
                    resourceMan = new ResourceManager("Dorrinex.App.Portal.LmgImportExport.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static CultureInfo Culture { get; set; }

        /// <summary>Caption of the portal button outside OneClick mode.</summary>
        internal static string CaptionNoOneClickPortale => ResourceManager.GetString("CaptionNoOneClickPortale", Culture);

        /// <summary>File name that the export and import dialogs suggest.</summary>
        internal static string DefaultCredentialsFileName => ResourceManager.GetString("DefaultCredentialsFileName", Culture);

        /// <summary>Filter of the export and import dialogs.</summary>
        internal static string OpenSaveDialogZipFilter => ResourceManager.GetString("OpenSaveDialogZipFilter", Culture);
    }
}
