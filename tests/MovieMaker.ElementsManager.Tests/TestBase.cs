/*
 * Shared fixture for the ElementsManager tests, plus the fakes they build on. Tests run one at a
 * time, because they share an environment variable and the ConfigVersionService singleton.
 * TestBase points XDG_CONFIG_HOME at a fresh temporary folder before each test and deletes it
 * afterwards. It also offers helpers that build ElementsServiceImpl and write material files and
 * effect XML. HostFiles answers the host file-operation interface with fixed values. Catalogue
 * builds the catalogue JSON that the services read from the bundled folder, from LocalConfigsPath
 * or from the test server.
 */
using MovieMaker.Common.Base;
using MovieMaker.Common.Utls;
using MovieMaker.ElementsManager.Impl;
using MovieMaker.Infrastructure.Interfaces;
using MovieMaker.LogFactory.Factory;
using MovieMaker.LogFactory.ITF;
using MovieMaker.Models.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MovieMaker.ElementsManager.Tests
{
    /// <summary>
    /// Each test gets an empty user folder under a temporary XDG_CONFIG_HOME, a bundled config
    /// folder of its own (ConfigDir, with an empty config_trending.json) and an empty version list.
    /// </summary>
    public abstract class TestBase : IDisposable
    {
        protected static readonly ILog Logger = new ConsoleLog();
        /// <summary>
        /// The random suffix keeps each test's folder apart from earlier runs and from other tests.
        /// </summary>
        private readonly string m_home = Path.Combine(Path.GetTempPath(), "mm-tests-" + Guid.NewGuid().ToString("N"));
        protected readonly string ConfigDir;

        protected TestBase()
        {
            // It is set before anything in the test touches PathUtils, whose folders the tests
            // expect under this home.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", m_home);
            ConfigDir = Directory.CreateDirectory(Path.Combine(m_home, "bundled")).FullName;
            // The bundled folder needs a trending file; an empty Materials list is enough.
            File.WriteAllText(Path.Combine(ConfigDir, "config_trending.json"), "{\"Materials\":[]}");
            // Resets the singleton's version list, which would otherwise carry over from the
            // previous test.
            SingletonBase<ConfigVersionService>.Instance.ResolveConfigVersion("[]");
        }

        public virtual void Dispose()
        {
            // Deleting recursively removes both the bundled folder and the user folders created
            // inside this home.
            Directory.Delete(m_home, true);
        }

        protected ElementsServiceImpl NewService(IFileOpration fileOpration = null)
        {
            // The fileOpration argument is optional; the tests that need host font and clip data
            // pass HostFiles.
            return new ElementsServiceImpl(PathUtils.LocalConfigsPath, ConfigDir, Logger, fileOpration);
        }

        /// <summary>
        /// Writes LocalConfigsPath/&lt;id&gt;/&lt;name&gt;, where a downloaded material lives.
        /// </summary>
        protected static string MaterialFile(Guid id, string name, string content = "x")
        {
            // The returned path lets tests compare it with a model's SourceFileAddress.
            var path = Path.Combine(PathUtils.LocalConfigsPath, id.ToString(), name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
            return path;
        }

        /// <summary>
        /// An effect XML: &lt;config&gt;&lt;effect name=".." [attributes]&gt;&lt;property name=".."&gt;..
        /// </summary>
        protected static string Effect(string name, object attributes = null, params string[] properties)
        {
            var effect = new XElement("effect", new XAttribute("name", name));
            // Every property of the anonymous attributes object becomes an XML attribute; null
            // gives none.
            foreach (var p in attributes?.GetType().GetProperties() ?? new System.Reflection.PropertyInfo[0])
                effect.Add(new XAttribute(p.Name, p.GetValue(attributes)));
            // Properties come as name/value pairs, e.g. ("angle", "90", "angle", "180") gives two
            // property elements; an odd count would index past the array.
            for (var i = 0; i < properties.Length; i += 2)
                effect.Add(new XElement("property", new XAttribute("name", properties[i]), properties[i + 1]));
            return new XElement("config", effect).ToString();
        }
    }

    /// <summary>
    /// Stands in for the host's file operations: every clip is 75 frames at 30 fps with sound,
    /// and the "Kai" family is installed as two fonts.
    /// </summary>
    public class HostFiles : IFileOpration
    {
        public PropertiesInfo GetProperties(string file, string option)
        {
            // The same answer for any file and option: 75 frames at 30 fps, lasting three seconds,
            // with an audio part.
            return new PropertiesInfo { Video = new VideoInfo { Length = 75, FrameRate = 30, Time = "00:00:03" }, Audio = new AudioInfo() };
        }

        public string[] InFonts(string family)
        {
            // Only "Kai" has a font file; any other family comes back empty, as if it were not
            // installed.
            return family == "Kai" ? new[] { "/fonts/kai.ttf" } : new string[0];
        }

        public IEnumerable<string> GetFontFamiles(string fontFile)
        {
            // Every font file reports the same two families, whatever file is asked about.
            return new[] { "Kai Regular", "Kai Bold" };
        }
    }

    /// <summary>
    /// A catalogue as the server and the bundle give it. Add lists an enabled element in a
    /// category path such as "Parent.Child" and puts its thumbnail in LocalConfigsPath/images.
    /// </summary>
    public class Catalogue
    {
        public Guid ID = Guid.NewGuid();
        public string Version = "1.0";
        public string Preview_Icons;
        /// <summary>
        /// Extra holds catalogue-wide settings, such as the font lists the text data set reads.
        /// </summary>
        public Dictionary<string, object> Extra = new Dictionary<string, object>();
        public List<Category> Categories = new List<Category>();
        /// <summary>
        /// Elements are plain dictionaries so tests can add keys such as File_Url, File_MD5 or
        /// Local_File after Add.
        /// </summary>
        public List<Dictionary<string, object>> Elements = new List<Dictionary<string, object>>();

        public Guid Add(string name, object extra = null, string path = "Parent.Child", bool thumbnail = true)
        {
            var id = Guid.NewGuid();
            Elements.Add(new Dictionary<string, object>
            {
                ["ID"] = id, ["Titles"] = new { en = name }, ["Enable"] = true, ["SortOrder"] = Elements.Count, ["Extra"] = extra ?? new { }
            });
            // A null path adds the element to no category.
            if (path != null)
                CategoryOf(path).Elements.Add(id);
            if (thumbnail)
            {
                // The thumbnail goes to LocalConfigsPath/images whichever folder the catalogue is
                // later written to.
                Directory.CreateDirectory(Path.Combine(PathUtils.LocalConfigsPath, "images"));
                File.WriteAllText(Path.Combine(PathUtils.LocalConfigsPath, "images", id + ".png"), "png");
            }
            return id;
        }

        public Category CategoryOf(string path)
        {
            var list = Categories;
            Category category = null;
            // "Parent.Child" finds or creates Parent at the top level, then Child among Parent's
            // children, and returns Child.
            foreach (var name in path.Split('.'))
            {
                category = list.FirstOrDefault(t => t.Titles["en"] == name);
                if (category == null)
                    list.Add(category = new Category { Titles = { ["en"] = name }, SortOrder = list.Count + 1 });
                list = category.Children;
            }
            return category;
        }

        public string ToJson()
        {
            // Json.NET writes the public fields, so tests can compare a saved catalogue file with
            // this text.
            return JsonConvert.SerializeObject(this);
        }

        public void WriteTo(string dir, string fileName)
        {
            // The folder is created if it is missing, so WriteTo works before any service has set
            // it up.
            File.WriteAllText(Path.Combine(Directory.CreateDirectory(dir).FullName, fileName), ToJson());
        }

        public class Category
        {
            public Dictionary<string, string> Titles = new Dictionary<string, string>();
            public int SortOrder;
            public List<Guid> Elements = new List<Guid>();
            public List<Category> Children = new List<Category>();
        }
    }
}
