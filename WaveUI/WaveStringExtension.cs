/*
 * Supplies a string to XAML by key. In design mode it reads the key from the en-US strings XAML
 * embedded in the WaveStrings assembly. At run time it defers to WaveLocalizationHelper, which
 * searches the application's merged resources.
 */
using System;
using System.Windows.Markup;
using System.Windows;
using System.ComponentModel;
using System.IO;
using System.Reflection;

namespace Wave.UI
{
    #region WaveStringExtension

    [MarkupExtensionReturnType(typeof(System.String))]
    public class WaveStringExtension : MarkupExtension
    {
        public String ResourceKey
        {
            get { return this.key; }
            set { this.key = value; }
        }

        private String key = String.Empty;

        private String ResourceDLL = "WaveStrings.dll";

        //default path for english binaries
        private String ResourceName = "Wave.Strings.en-US.xaml";

        //default ctor
        public WaveStringExtension()
        {
        }

        public WaveStringExtension(String resourceKey)
        {
            this.key = resourceKey;
        }

        public override Object ProvideValue(IServiceProvider serviceProvider)
        {
            IProvideValueTarget service = (IProvideValueTarget)serviceProvider.GetService(typeof(IProvideValueTarget));

            // Design mode reads the embedded en-US strings dictionary directly, so the preview
            // never depends on the application's loaded resources. A target that is not a
            // DependencyObject is passed on as null.
            if (DesignerProperties.GetIsInDesignMode(service.TargetObject as DependencyObject))
            {
                ResourceDictionary stringsResourceDirectory = new ResourceDictionary();

                //load values from assembly stream  
                Assembly assembly = Assembly.Load(Path.GetFileNameWithoutExtension(ResourceDLL));
                // Unlike the common extension, this reads the plain strings dictionary rather than
                // the common one.
                Stream resourceStream = assembly.GetManifestResourceStream(ResourceName);
                stringsResourceDirectory = XamlReader.Load(resourceStream) as ResourceDictionary;

                //find the key in strings resource
                if (stringsResourceDirectory != null && stringsResourceDirectory.Contains(key))
                {
                    return stringsResourceDirectory[key];
                }
            }
            else
            {
                return WaveLocalizationHelper.GetLocalizedStringResource(key);
            }
            // Reached only in design mode when the key is absent; at run time a missing key gives
            // an empty string from the helper instead.
            return null;
        }
    }
    #endregion
}
