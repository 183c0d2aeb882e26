/*
 * Loads localized string dictionaries into the running WPF application and resolves keys against
 * them. LoadStringResourcesForUICulture takes one of two paths. It either merges a common and a
 * strings dictionary that LoadDictionary reads from WaveStrings.dll in a culture subfolder next to
 * this assembly, or it swaps an already merged dictionary for a culture XAML file named from a URI
 * prefix. The lookup methods read keys through Application.Current.TryFindResource, so they find
 * values only after loading has run. GetLocaleFolderName repeats LoadDictionary's folder choice
 * against a help subfolder and returns only the chosen folder name.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Resources;
using System.Windows;
using System.Windows.Markup;
using System.IO;
using System.Reflection;

namespace Wave.UI
{
    /*
     * This class provides utility methods to load localized string resources 
     * Location of resource is defined by WaveStrings subproject 
     * Assembly containing resources shall also reference this sub-project
     */

    public static class WaveLocalizationHelper
    {
        //default values
        private static String ResourceDLL = "WaveStrings.dll";

        /// <summary>
        /// These are manifest name prefixes: a culture folder name and ".xaml" are appended, so
        /// folder fr-FR maps to Wave.Strings.fr-FR.xaml and Wave.Strings.common-fr-FR.xaml.
        /// </summary>
        private static String ResourceNameSpace = "Wave.Strings.";
        private static String ResourceCommonNameSpace = "Wave.Strings.common-";
        
        /// <summary>
        /// DefaultLang names the fallback folder, and DefaultLangFileName gives the matching
        /// fallback resource names.
        /// </summary>
        private static String DefaultLangFileName = "en-US.xaml";
        private static String DefaultLang = "en-US";

        //load string resources for a give IETF culture info
        public static void LoadStringResourcesForUICulture(Assembly executingAssembly, CultureInfo uiCulture, String pathToResourceXaml, String neutralCultureName)
        {
            System.Diagnostics.Trace.WriteLine("LoadStringResourcesForUICulture - enter");

            //use default language resources if pertinent language is not available 
            
            //string resources
            ResourceDictionary stringsResourceDictionary = new ResourceDictionary();
            
            //common  resources
            ResourceDictionary commonResourceDictionary = new ResourceDictionary();

            // Without a running Application there are no resources to merge into, so the method
            // returns with nothing loaded.
            Application current = Application.Current;

            if (current == null)
            {
                return;
            }

            // A null or empty neutral culture name selects the assembly-based loading path. A
            // non-empty one selects replacement of an already merged dictionary by URI.
            if (String.IsNullOrEmpty(neutralCultureName))
            {

                //find the string resource in sub-project folder near the exe
                stringsResourceDictionary = LoadDictionary(uiCulture, stringsResourceDictionary, ref commonResourceDictionary);

                // The common dictionary is added before the strings dictionary. WPF searches
                // merged dictionaries from the last added back, so a key defined in both resolves
                // to the strings value.
                current.Resources.MergedDictionaries.Add(commonResourceDictionary);

                //add new dictionary
                current.Resources.MergedDictionaries.Add(stringsResourceDictionary);

                System.Diagnostics.Trace.WriteLine("LoadStringResourcesForUICulture - exit");

                return;
            }

            //get the neutral language from assembly attribute - ok if null is returned
            Object[] attributes = executingAssembly.GetCustomAttributes(typeof(NeutralResourcesLanguageAttribute), true);
            
            // When the assembly declares NeutralResourcesLanguageAttribute, its culture name
            // replaces the argument; otherwise the caller's value is kept.
            if (attributes.Length > 0)
            {
                NeutralResourcesLanguageAttribute neutralResourceAttribute = (NeutralResourcesLanguageAttribute)attributes[0];
                neutralCultureName = neutralResourceAttribute.CultureName;
            }

            // If the UI culture is already the neutral culture, the merged dictionaries are left
            // as they are.
            if (!uiCulture.Name.Equals(neutralCultureName))
            {
                // Walks from the UI culture up its parent chain until a XAML file loads. For
                // example, fr-CA tries the prefix plus fr-CA.xaml, and on IOException moves to fr
                // and tries the prefix plus fr.xaml. The walk ends at the invariant culture or on
                // the first success.
                while (uiCulture != CultureInfo.InvariantCulture)
                {
                    try
                    {
                        // Assigning Source loads the file, so a file that cannot be read raises
                        // the IOException that drives the fallback to the parent culture.
                        stringsResourceDictionary.Source = new Uri(pathToResourceXaml + uiCulture.Name + ".xaml");
                        foreach (ResourceDictionary rd in current.Resources.MergedDictionaries)
                        {
                            // The first merged dictionary whose source string contains the neutral
                            // culture name is replaced at the same index, which keeps its lookup
                            // priority. If none matches, the loaded dictionary is not added at
                            // all.
                            if (rd.Source != null && rd.Source.OriginalString.Contains(neutralCultureName))
                            {
                                Int32 pos = current.Resources.MergedDictionaries.IndexOf(rd);
                                current.Resources.MergedDictionaries.RemoveAt(pos);
                                current.Resources.MergedDictionaries.Insert(pos, stringsResourceDictionary);
                                // Leaving the foreach right after changing the collection avoids
                                // enumerating it after modification, which would throw.
                                break;
                            }
                        }
                    }
                    catch (IOException)
                    {
                        System.Diagnostics.Trace.WriteLine("LoadStringResourcesForUICulture - exception");
                        uiCulture = uiCulture.Parent;
                        continue;
                    }
                    // Reached after a successful load whether or not a dictionary was replaced,
                    // ending the walk up the parent chain.
                    break;
                }
            }
            System.Diagnostics.Trace.WriteLine("LoadStringResourcesForUICulture - exit");

        }

        // loads both the common and string dictionaries
        private static ResourceDictionary LoadDictionary(CultureInfo uiCulture, ResourceDictionary stringsResourceDictionary,
            ref ResourceDictionary commonResourceDictionary)
        {
            //all the wave-resources exist with name as language name as <culturename.xaml>
            //non-english resources will be in subdirectory WPFStringsresource/fr-FR for example

            //Path to this assembly
            String exePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // exePath is the directory of this assembly, so the culture subfolders are looked up
            // beside it.
            System.Diagnostics.Trace.WriteLine("attempting to load library  =" + exePath + "//" + uiCulture.Name + "//" + ResourceDLL);

            // Picks one culture subfolder, loads WaveStrings.dll from it with Assembly.LoadFrom,
            // and reads the strings and common XAML from its manifest resources. The preference
            // order is: the folder equal to the culture name; zh-CH for Chinese; pt-PT for
            // Portuguese; the two-letter language folder; a folder starting with the language
            // letters or the Norwegian case; and finally en-US.
            try
            {
                // Several of these flags can be set in one scan; the if-else chain after the scans
                // decides which one wins.
                Boolean isLanguageCulture = false;
                Boolean isLanguage = false;
                Boolean isZhCH = false;
                Boolean isPT = false;
                Boolean isLanguageAnyCulture = false;
                Boolean isSpecificZhCH = false;
                Boolean isSpecificZH = false;
                // Holds the last folder, in enumeration order, whose first two letters match the
                // language, or the folder named no.
                String defaultLanguageAnyCulture = String.Empty;

                Assembly resourceAssembly = null;
                Stream resourceStream = null;
                Stream commonStream = null;

                String folderstr = exePath;

                DirectoryInfo dirInfo = new DirectoryInfo(exePath);
                // Chinese and Portuguese get an extra scan for one regional folder that outranks
                // the plain two-letter folder.
                if (uiCulture.TwoLetterISOLanguageName == "zh")
                {
                    isZhCH = true;
                }
                if (uiCulture.TwoLetterISOLanguageName == "pt")
                {
                    isPT = true;
                }

                // If the directory does not exist, no stream is read, and the caller gets back the
                // dictionaries it passed in.
                if (dirInfo.Exists)
                {

                    //get the folder with the culture name
                    String[] folderNames = Directory.GetDirectories(folderstr);
                    foreach (String fold in folderNames)
                    {
                        // Takes the text after the last backslash as the short folder name. With
                        // no backslash, LastIndexOf returns -1 and the whole string is kept.
                        int strInd = fold.LastIndexOf('\\') + 1;
                        int len = fold.Length;
                        String shortFolderName = fold.Substring(strInd, len - strInd);
                        // An exact culture match ends the scan because nothing outranks it; other
                        // matches only set flags and let the scan continue.
                        if (shortFolderName == uiCulture.Name)
                        {
                            isLanguageCulture = true;
                            break;
                        }
                        else if (shortFolderName == uiCulture.TwoLetterISOLanguageName)
                        {
                            isLanguage = true;
                        }
                        else if (shortFolderName.Substring(0, 2) == uiCulture.TwoLetterISOLanguageName)
                        {
                            // Example: culture de-AT with a folder de-DE gives
                            // defaultLanguageAnyCulture de-DE. A folder name shorter than two
                            // characters makes Substring throw, which goes to the outer catch and
                            // the en-US fallback.
                            defaultLanguageAnyCulture = shortFolderName;
                            isLanguageAnyCulture = true;
                        }
                        else if (shortFolderName.ToLower() == "no" && uiCulture.Name.ToLower().Contains("no"))
                        {
                            //special case for "no" language folder and Norwegian locale 2-letter ISO code
                            defaultLanguageAnyCulture = shortFolderName;
                            // Example: nb-NO lowercases to nb-no, which contains "no", so a folder
                            // named no is taken although its letters differ from nb.
                            isLanguageAnyCulture = true;
                        }
                    }

                    if (isZhCH)
                    {
                        foreach (String fold in folderNames)
                        {
                            int strInd = fold.LastIndexOf('\\') + 1;
                            int len = fold.Length;
                            String shortFolderName = fold.Substring(strInd, len - strInd);
                            if (shortFolderName == "zh-CH")
                            {
                                isSpecificZhCH = true;
                                break;
                            }
                        }
                    }
                    if (isPT)
                    {
                        foreach (String fold in folderNames)
                        {
                            int strInd = fold.LastIndexOf('\\') + 1;
                            int len = fold.Length;
                            String shortFolderName = fold.Substring(strInd, len - strInd);
                            if (shortFolderName == "pt-PT")
                            {
                                // The pt-PT match is recorded in isSpecificZH, which the chain
                                // below pairs with isPT.
                                isSpecificZH = true;
                                break;
                            }
                        }
                    }


                    // Each branch builds the path exePath//folder//WaveStrings.dll and the two
                    // resource names from the same folder name. A failure in any branch is only
                    // traced, which leaves the streams null for the check below.
                    if (isLanguageCulture)
                    {
                        try
                        {
                            resourceAssembly = Assembly.LoadFrom(exePath + "//" + uiCulture.Name + "//" + ResourceDLL);
                            resourceStream = resourceAssembly.GetManifestResourceStream(ResourceNameSpace + uiCulture.Name + ".xaml");
                            commonStream = resourceAssembly.GetManifestResourceStream(ResourceCommonNameSpace + uiCulture.Name + ".xaml");
                        }
                        catch (Exception e)
                        {
                            Trace.WriteLine("EXCEPTION in Loading Resources MSG= " + e.Message);
                        }
                    }
                    else if (isZhCH && isSpecificZhCH)
                    {
                        try
                        {
                            resourceAssembly = Assembly.LoadFrom(exePath + "//zh-CH//" + ResourceDLL);
                            resourceStream = resourceAssembly.GetManifestResourceStream(ResourceNameSpace + "zh-CH.xaml");
                            commonStream = resourceAssembly.GetManifestResourceStream(ResourceCommonNameSpace + "zh-CH.xaml");
                        }
                        catch (Exception e)
                        {
                            Trace.WriteLine("EXCEPTION in Loading Resources MSG= " + e.Message);
                        }
                    }
                    else if (isPT && isSpecificZH)
                    {
                        try
                        {
                            resourceAssembly = Assembly.LoadFrom(exePath + "//pt-PT//" + ResourceDLL);
                            resourceStream = resourceAssembly.GetManifestResourceStream(ResourceNameSpace + "pt-PT.xaml");
                            commonStream = resourceAssembly.GetManifestResourceStream(ResourceCommonNameSpace + "pt-PT.xaml");
                        }
                        catch (Exception e)
                        {
                            Trace.WriteLine("EXCEPTION in Loading Resources MSG= " + e.Message);
                        }
                    }
                    else if (isLanguage)
                    {
                        try
                        {
                            resourceAssembly = Assembly.LoadFrom(exePath + "//" + uiCulture.TwoLetterISOLanguageName + "//" + ResourceDLL);
                            resourceStream = resourceAssembly.GetManifestResourceStream(ResourceNameSpace + uiCulture.TwoLetterISOLanguageName + ".xaml");
                            commonStream = resourceAssembly.GetManifestResourceStream(ResourceCommonNameSpace + uiCulture.TwoLetterISOLanguageName + ".xaml");
                        }
                        catch (Exception e)
                        {
                            Trace.WriteLine("EXCEPTION in Loading Resources MSG= " + e.Message);
                        }
                    }
                    else if (isLanguageAnyCulture)
                    {
                        try
                        {
                            resourceAssembly = Assembly.LoadFrom(exePath + "//" + defaultLanguageAnyCulture + "//" + ResourceDLL);
                            resourceStream = resourceAssembly.GetManifestResourceStream(ResourceNameSpace + defaultLanguageAnyCulture + ".xaml");
                            commonStream = resourceAssembly.GetManifestResourceStream(ResourceCommonNameSpace + defaultLanguageAnyCulture + ".xaml");
                        }
                        catch (Exception e)
                        {
                            Trace.WriteLine("EXCEPTION in Loading Resources MSG= " + e.Message);
                        }
                    }
                    else
                    {
                        //default English (non-region binaries)
                        try
                        {

                            resourceAssembly = Assembly.LoadFrom(exePath + "//" + DefaultLang + "//" + ResourceDLL);
                            resourceStream = resourceAssembly.GetManifestResourceStream(ResourceNameSpace + DefaultLangFileName);
                            commonStream = resourceAssembly.GetManifestResourceStream(ResourceCommonNameSpace + DefaultLangFileName);
                        }
                        catch (Exception e)
                        {
                            Trace.WriteLine("EXCEPTION in Loading Resources MSG= " + e.Message);
                        }
                    }
                    // When at least one stream was found, each found stream replaces its
                    // dictionary. A missing strings stream keeps the passed-in dictionary, and a
                    // missing common stream keeps the caller's common one. The as cast yields null
                    // if the XAML root is not a ResourceDictionary.
                    if ((resourceStream != null) || (commonStream != null))
                    {
                        if (resourceStream != null)
                        {
                            stringsResourceDictionary = XamlReader.Load(resourceStream) as ResourceDictionary;
                        }
                        if (commonStream != null)
                        {
                            commonResourceDictionary = XamlReader.Load(commonStream) as ResourceDictionary;
                        }
                    }
                    else
                    {
                        // When the chosen folder gave no stream, this falls back to en-US, and any
                        // exception raised here is handled by the outer catch.
                        resourceAssembly = Assembly.LoadFrom(exePath + "//" + DefaultLang + "//" + ResourceDLL);
                        resourceStream = resourceAssembly.GetManifestResourceStream(ResourceNameSpace + DefaultLangFileName);
                        commonStream = resourceAssembly.GetManifestResourceStream(ResourceCommonNameSpace + DefaultLangFileName);
                        stringsResourceDictionary = XamlReader.Load(resourceStream) as ResourceDictionary;
                        commonResourceDictionary = XamlReader.Load(commonStream) as ResourceDictionary;

                    }
                }
            }
            catch (Exception e)
            {
                // The outer catch first retries en-US from exePath, then en-US relative to the
                // process's current directory. An exception from that last attempt is not caught
                // and leaves the method.
                Trace.WriteLine("EXCEPTION in Loading Resources MSG= " + e.Message);

                try
                {

                    Assembly resourceAssembly = Assembly.LoadFrom(exePath + "//" + DefaultLang + "//" + ResourceDLL);
                    Stream resourceStream = resourceAssembly.GetManifestResourceStream(ResourceNameSpace + DefaultLangFileName);
                    Stream commonStream = resourceAssembly.GetManifestResourceStream(ResourceCommonNameSpace + DefaultLangFileName);
                    stringsResourceDictionary = XamlReader.Load(resourceStream) as ResourceDictionary;
                    commonResourceDictionary = XamlReader.Load(commonStream) as ResourceDictionary;

                }
                catch (Exception ex)
                {
                    Trace.WriteLine("EXCEPTION in Loading Resources MSG= " + ex.Message);

                    Assembly resourceAssembly = Assembly.LoadFrom(".//" + DefaultLang + "//" + ResourceDLL);
                    Stream resourceStream = resourceAssembly.GetManifestResourceStream(ResourceNameSpace + DefaultLangFileName);
                    Stream commonStream = resourceAssembly.GetManifestResourceStream(ResourceCommonNameSpace + DefaultLangFileName);
                    stringsResourceDictionary = XamlReader.Load(resourceStream) as ResourceDictionary;
                    commonResourceDictionary = XamlReader.Load(commonStream) as ResourceDictionary;
                }
            }

            // The strings dictionary is returned because its parameter is passed by value, while
            // the common dictionary reaches the caller through ref.
            return stringsResourceDictionary;

        }

        //Retrieve the given string resource for the UI culture set
        public static String GetLocalizedStringResource(String resourceKey)
        {
            // TryFindResource searches the application's resources, including merged dictionaries,
            // so the result depends on what LoadStringResourcesForUICulture has merged.
            Object resource = Application.Current.TryFindResource(resourceKey);

            Trace.WriteLineIf(resource == null, "GetLocalizedStringResource for " + resourceKey + "returned null");

            // A found value is converted with ToString, and a missing key yields an empty string
            // instead of null.
            if (resource != null)
            {
                return resource.ToString();
            }
            return string.Empty;
        }

        //Retrieve the AppTitle with the given string resource for the UI culture set on Help dialogs
        public static String GetLocalizedStringResourcePrependAppTitle(String resourceKey)
        {
            Object resource = null;

            try
            {
                // Example: AppTitle "Wave" and a key whose value is "Help" give "Wave Help".
                // Without AppTitle the result starts with a space.
                Object res = Application.Current.TryFindResource("AppTitle");
                if (res != null)
                {
                    res = res.ToString();
                }
                else
                    res = string.Empty;

                resource = Application.Current.TryFindResource(resourceKey);
                // A missing key yields an empty string even when AppTitle exists, so the title
                // never appears alone.
                return (resource == null) ? string.Empty :  res + " " + resource.ToString();
            }
            catch(Exception e)
            {
                // Any exception during the lookups is traced and turned into an empty string.
                Trace.WriteLine(e.Message + e.StackTrace);

              return string.Empty;
            }
        }

        //Retrieve the localized folder name
         public static String GetLocaleFolderName()
        {
            // Stays empty when the help folder does not exist, so callers get an empty string in
            // that case; en-US comes only from the last branch or after an exception.
            string resourceFolderName = string.Empty;

            CultureInfo uiCulture = CultureInfo.CurrentUICulture;
            Trace.WriteLine("Culture Name: " + uiCulture.Name);


            try
            {
                Boolean isLanguageCulture = false;
                Boolean isLanguage = false;
                Boolean isZhCH = false;
                Boolean isPT = false;
                Boolean isLanguageAnyCulture = false;
                Boolean isSpecificZhCH = false;
                Boolean isSpecificZH = false;
                String defaultLanguageAnyCulture = String.Empty;

                // Path to WaveResources dll
                String exePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                // Scans exePath\help instead of exePath and only decides the folder name; nothing
                // is loaded here.
                string folderstr = exePath + "\\" + "help";

                DirectoryInfo dirInfo = new DirectoryInfo(exePath + "\\" + "help");

                if (uiCulture.TwoLetterISOLanguageName == "zh")
                {
                    isZhCH = true;
                }
                if (uiCulture.TwoLetterISOLanguageName == "pt")
                {
                    isPT = true;
                }
                if (dirInfo.Exists)
                {
                    string[] folderNames = Directory.GetDirectories(folderstr);


                    Trace.WriteLine("folderstr = " + folderstr);

                    //get the folder with the culture name
                    foreach (String fold in folderNames)
                    {
                        int strInd = fold.LastIndexOf('\\') + 1;
                        int len = fold.Length;
                        String shortFolderName = fold.Substring(strInd, len - strInd);

                        Trace.WriteLine("Folder short = " + shortFolderName);

                        // Unlike LoadDictionary, this first scan compares case-insensitively, so a
                        // folder fr-fr matches culture fr-FR. The zh-CN and pt-PT scans below
                        // still compare exactly.
                        if (String.Compare(shortFolderName, uiCulture.Name, true) == 0)
                        {
                            Trace.WriteLine("IsLanguageCulture is true");
                            isLanguageCulture = true;
                            break;
                        }
                        else if (String.Compare(shortFolderName, uiCulture.TwoLetterISOLanguageName, true) == 0)
                        {
                            Trace.WriteLine("IsLanguage is true");
                            isLanguage = true;
                        }

                        else if (String.Compare(shortFolderName.Substring(0, 2), uiCulture.TwoLetterISOLanguageName, true) == 0)
                        {
                            defaultLanguageAnyCulture = shortFolderName;
                            isLanguageAnyCulture = true;

                            Trace.WriteLine("IsLanguageAnyCulture is true");
                        }
                        else if (shortFolderName.ToLower() == "no" && uiCulture.Name.ToLower().Contains("no"))
                        {
                            //special case for "no" language folder and Norwegian locale 2-letter ISO code
                            defaultLanguageAnyCulture = shortFolderName;
                            isLanguageAnyCulture = true;

                            Trace.WriteLine("IsLanguageAnyCulture is true - no Norwegian");
                        }

                    }

                    if (isZhCH)
                    {
                        Trace.WriteLine("Chinese");
                        foreach (String fold in folderNames)
                        {
                            int strInd = fold.LastIndexOf('\\') + 1;
                            int len = fold.Length;
                            String shortFolderName = fold.Substring(strInd, len - strInd);
                            // Here the Chinese regional folder looked for is zh-CN, which becomes
                            // the returned name when found.
                            if (shortFolderName == "zh-CN")
                            {
                                isSpecificZhCH = true;
                                break;
                            }
                        }
                    }
                    if (isPT)
                    {
                        Trace.WriteLine("Portuguese");
                        foreach (String fold in folderNames)
                        {
                            int strInd = fold.LastIndexOf('\\') + 1;
                            int len = fold.Length;
                            String shortFolderName = fold.Substring(strInd, len - strInd);
                            if (shortFolderName == "pt-PT")
                            {
                                isSpecificZH = true;
                                break;
                            }
                        }
                    }

                    // Same preference order as LoadDictionary: exact culture, the Chinese or
                    // Portuguese regional folder, the two-letter folder, a prefix or Norwegian
                    // match, then en-US.
                    if (isLanguageCulture)
                    {
                        resourceFolderName = uiCulture.Name;
                        Trace.WriteLine("using uiCulture.Name");

                    }
                    else if (isZhCH && isSpecificZhCH != false)
                    {
                        resourceFolderName = "zh-CN";
                        Trace.WriteLine("using zh-CN");

                    }
                    else if (isPT && isSpecificZH != false)
                     {
                         resourceFolderName = "pt-PT";
        
                         Trace.WriteLine("using pt-PT");

                     }
                    else if (isLanguage)
                    {
                        resourceFolderName = uiCulture.TwoLetterISOLanguageName;
                        Trace.WriteLine("using TwoLetterISOLanguageName");

                    }
                    else if (isLanguageAnyCulture)
                    {
                        resourceFolderName = defaultLanguageAnyCulture;
                        Trace.WriteLine("using default");

                    }
                    else
                    {
                        //default English (non-region binaries)
                        resourceFolderName = DefaultLang;
                        Trace.WriteLine("using default");

                    }
                }

            }
            catch (Exception e)
            {
                // Any exception, such as Substring on a folder name shorter than two characters or
                // an unreadable help folder, makes the method return en-US.
                Trace.WriteLine("EXCEPTION in Loading Resources MSG= " + e.Message);

                resourceFolderName = DefaultLang;
            }

            Trace.WriteLine("Returning folder name = " + resourceFolderName);

            return resourceFolderName;
        }
    }
}
