/*
 * Checks that every string key the Wave sources look up has non-blank English text in the XAML
 * dictionaries embedded in WaveStrings.dll. The test loads both dictionaries into one map and
 * scans the Wave folder for keys by regex. It then asserts that no key is missing or blank.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Xunit;

public class WaveStringsTests
{
    private static readonly XNamespace Xaml = "http://schemas.microsoft.com/winfx/2006/xaml";

    // The two dictionaries, under the names WaveLocalizationHelper loads from WaveStrings.dll.
    private static Dictionary<string, string> LoadStrings()
    {
        Assembly strings = Assembly.Load("WaveStrings");
        var texts = new Dictionary<string, string>();
        foreach (string name in new[] { "Wave.Strings.en-US.xaml", "Wave.Strings.common-en-US.xaml" })
        {
            using (Stream stream = strings.GetManifestResourceStream(name))
            {
                Assert.True(stream != null, name + " is not in WaveStrings.dll");
                foreach (XElement text in XDocument.Load(stream).Root.Elements())
                {
                    // Dictionary.Add throws on a key that is already present, so a key defined in
                    // both files fails the test here.
                    texts.Add(text.Attribute(Xaml + "Key").Value, text.Value);
                }
            }
        }
        return texts;
    }

    private static IEnumerable<string> KeysLookedUp()
    {
        string root = AppContext.BaseDirectory;
        // Walks up from the test output folder to the first folder holding Security.sln. If no
        // such folder exists, GetDirectoryName eventually returns null and Path.Combine throws.
        while (!File.Exists(Path.Combine(root, "Security.sln")))
        {
            root = Path.GetDirectoryName(root);
        }
        var lookup = new Regex(@"GetLocalizedStringResource|GetCombString|\bkey = ");
        foreach (string file in Directory.GetFiles(Path.Combine(root, "Wave"), "*.*", SearchOption.AllDirectories))
        {
            foreach (string line in File.ReadAllLines(file))
            {
                if (file.EndsWith(".cs") && lookup.IsMatch(line))
                {
                    // On a .cs line that matches the lookup pattern, every quoted word counts as a
                    // key. For example, GetCombString("a", "b") yields a and b.
                    foreach (Match key in Regex.Matches(line, "\"(\\w+)\""))
                    {
                        yield return key.Groups[1].Value;
                    }
                }
                // This pattern runs on files of any type, not only .cs files, so XAML naming
                // WaveCommonString keys is included too.
                foreach (Match key in Regex.Matches(line, @"WaveCommonString (\w+)"))
                {
                    yield return key.Groups[1].Value;
                }
            }
        }
    }

    [Fact]
    public void EveryKeyTheProgramLooksUpHasAnEnglishText()
    {
        Dictionary<string, string> texts = LoadStrings();
        List<string> keys = KeysLookedUp().Distinct().ToList();

        // Guards the scan itself: if the scan found no keys, the assertion below would pass with
        // nothing checked.
        Assert.Contains("wizard_previous_button", keys);
        Assert.Equal(new string[0], keys.Where(key => !texts.ContainsKey(key) || texts[key].Trim().Length == 0).ToArray());
        // The preboot password pages tell Save from Skip by the Next button's text.
        Assert.NotEqual(texts["global_button_save"], texts["skip_button"]);
    }
}
