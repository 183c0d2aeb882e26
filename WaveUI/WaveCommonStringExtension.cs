/*
 * Supplies a string to XAML by key. In design mode it reads the key from the common en-US XAML
 * dictionary embedded in the WaveStrings assembly. At run time it asks WaveLocalizationHelper,
 * which looks the key up in the application's merged resources.
 */
using System;
using System.Windows.Markup;
using System.Windows;
using System.ComponentModel;
using System.IO;
using System.Reflection;

namespace Wave.UI
{
    #region WaveCommonStringExtension

    [MarkupExtensionReturnType(typeof(System.String))]
    public class WaveCommonStringExtension : MarkupExtension
    {
        public String ResourceKey
        {
            get { return this.key; }
            set { this.key = value; }
        }

        private String key = String.Empty;

        private String ResourceDLL = "WaveStrings.dll";

        //default path for common resources
        private String ResourceName = "Wave.Strings.common-en-US.xaml";

        //default ctor
        public WaveCommonStringExtension()
        {
        }

        public WaveCommonStringExtension(String resourceKey)
        {
            this.key = resourceKey;
        }

        public override Object ProvideValue(IServiceProvider serviceProvider)
        {
            IProvideValueTarget service = (IProvideValueTarget)serviceProvider.GetService(typeof(IProvideValueTarget));

            // In design mode the value comes from the embedded common XAML, so it does not depend
            // on what the application has merged. A target that is not a DependencyObject is
            // passed on as null.
            if (DesignerProperties.GetIsInDesignMode(service.TargetObject as DependencyObject))
            {
                ResourceDictionary stringsResourceDirectory = new ResourceDictionary();

                //load values from assembly stream  
                Assembly assembly = Assembly.Load(Path.GetFileNameWithoutExtension(ResourceDLL));
                // The manifest name is the common en-US dictionary, so the designer shows English
                // common strings only.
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

            // Reached only in design mode when the key is absent, so the designer gets null while
            // run time gets an empty string from the helper.
            return null;
        }
    }
    #endregion
}
