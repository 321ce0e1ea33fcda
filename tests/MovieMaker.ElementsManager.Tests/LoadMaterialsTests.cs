/*
 * Checks LoadMaterials for each resource type. Each test writes a catalogue into the config
 * folder, builds a service, and asserts on the category tree in Item1 and the material list in
 * Item2. The merging test also serves an online version list through a FileServer and awaits
 * InitiateOnlineVersion before loading. The assertions pin down the file paths, counts, order and
 * fields that each type is expected to read.
 */
using MovieMaker.Common.Utls;
using MovieMaker.Infrastructure.Interfaces;
using MovieMaker.Models;
using MovieMaker.Models.Model.EnumType;
using MovieMaker.Models.Model.ResourceUpdateModels;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace MovieMaker.ElementsManager.Tests
{
    public class LoadMaterialsTests : TestBase
    {
        /// <summary>
        /// Writes the catalogue under fileName and returns only the material list; fileOpration is
        /// handed to the new service.
        /// </summary>
        private List<MaterialModel> Load(Catalogue catalogue, string fileName, ResourceTypes type, IFileOpration fileOpration = null)
        {
            catalogue.WriteTo(ConfigDir, fileName);
            return NewService(fileOpration).LoadMaterials(type).Item2;
        }

        [Fact]
        public void Motion_GivesEachElementItsEffectUnderItsChildCategory()
        {
            var catalogue = new Catalogue();
            var zoom = catalogue.Add("Zoom");
            var pan = catalogue.Add("Pan");
            MaterialFile(zoom, "Zoom.xml", Effect("zoom", null, "scale", "2"));
            MaterialFile(pan, "Pan.xml", Effect("pan", null, "dx", "10"));
            catalogue.WriteTo(ConfigDir, "motion.json");

            var result = NewService().LoadMaterials(ResourceTypes.Motion);

            // Elements added without a path are expected under one root with a single child named
            // Child, whose Count covers both elements.
            var child = Assert.Single(Assert.Single(result.Item1).Children);
            Assert.Equal("Child", child.CategoryName);
            Assert.Equal(2, child.Count);
            // Materials are expected in catalogue order, Zoom before Pan.
            Assert.Equal(new[] { "Zoom", "Pan" }, result.Item2.Select(m => m.DisplayName));
            Assert.All(result.Item2, m => Assert.Equal("Parent.Child", m.CategoryPathName));
            Assert.Equal("zoom", result.Item2[0].EffectName);
            // EffectJson values are the XML's parameter values, kept as strings.
            Assert.Equal("2", result.Item2[0].EffectJson["scale"]);
            Assert.Equal("10", result.Item2[1].EffectJson["dx"]);
        }

        /// <summary>
        /// Both audio types must load the same way from the same catalogue file.
        /// </summary>
        [Theory]
        [InlineData(ResourceTypes.Sound)]
        [InlineData(ResourceTypes.SoundReference)]
        public void Audio_UsesTheMusicIconAndTheTrackNamedByExtra(ResourceTypes type)
        {
            var catalogue = new Catalogue();
            var song = catalogue.Add("Song", new { Length = 250, Duration = "00:00:10", Type = "wav" }, thumbnail: false);
            var jingle = catalogue.Add("Jingle", new { Length = 25, Duration = "00:00:01" }, thumbnail: false);
            catalogue.Add("Bell", new { Length = 50, Duration = "00:00:02", Type = "ogg" }, thumbnail: false);
            // Marking Bell as local makes its file expected under the app folder instead of the
            // downloaded configs.
            catalogue.Elements[2]["Local_File"] = "/bundled-music";

            var tracks = Load(catalogue, "music.json", type);

            // A downloaded track's file is LocalConfigsPath/<element id>/<name>.<Extra Type>, so
            // Song with Type wav gives Song.wav.
            Assert.Equal(Path.Combine(PathUtils.LocalConfigsPath, song.ToString(), "Song.wav"), tracks[0].SourceFileAddress);
            // Jingle has no Type, so the expected preview file uses mp3.
            Assert.Equal(Path.Combine(PathUtils.LocalConfigsPath, jingle.ToString(), "Jingle.mp3"), tracks[1].PreviewPath);
            // Local_File "/bundled-music" is taken relative to AppPath, with the leading slash
            // dropped.
            Assert.Equal(Path.Combine(PathUtils.AppPath, "bundled-music", "Bell.ogg"), tracks[2].SourceFileAddress);
            // Length is expected in FpsLength, and Duration is expected as the same string that
            // Extra gives.
            Assert.Equal(250, tracks[0].FpsLength);
            Assert.Equal("00:00:10", tracks[0].Duration);
            Assert.All(tracks, t => Assert.True(t.IsAudio));
            // None of the three has a thumbnail, and each is expected to get the music icon.
            Assert.All(tracks, t => Assert.EndsWith("music-icon.png", t.ThumImagePath));
        }

        [Fact]
        public void Transition_ReadsTheXmlAndTurnsPathKeysIntoPathsBesideIt()
        {
            var catalogue = new Catalogue();
            // ResourcePathKey names the effect parameters whose values are file names.
            var id = catalogue.Add("Fade", new { ResourcePathKey = new[] { "mask" } });
            var xml = MaterialFile(id, "Fade.xml", Effect("fade", new { type = "mix" }, "mask", "mask.png", "speed", "2"));

            var fade = Assert.Single(Load(catalogue, "transition.json", ResourceTypes.Transition));

            Assert.Equal("fade", fade.EffectName);
            // The type attribute of the effect is expected as TransitionType.
            Assert.Equal("mix", fade.TransitionType);
            // mask is a listed path key, so its value becomes a path in the XML's folder; speed is
            // not listed and stays "2".
            Assert.Equal(Path.Combine(Path.GetDirectoryName(xml), "mask.png"), fade.EffectJson["mask"]);
            Assert.Equal("2", fade.EffectJson["speed"]);
            Assert.Equal(fade.ThumImagePath, fade.PreviewPath);
        }

        [Fact]
        public void Filter_ReadsTheXmlWithPathKeys_AndOneWithoutAnEffectNameIsNotUsable()
        {
            var catalogue = new Catalogue();
            var id = catalogue.Add("Sepia", new { ResourcePathKey = new[] { "lut" } });
            // Broken gets no XML file, so it has no effect name.
            catalogue.Add("Broken");
            var xml = MaterialFile(id, "Sepia.xml", Effect("sepia", null, "lut", "sepia.cube"));
            // The service is built before the catalogue file is written, so the catalogue must be
            // read when LoadMaterials runs.
            var service = NewService();
            catalogue.WriteTo(ConfigDir, "effect.json");

            var filters = service.LoadMaterials(ResourceTypes.Filter).Item2;

            Assert.Equal("sepia", filters[0].EffectName);
            Assert.Equal(Path.Combine(Path.GetDirectoryName(xml), "sepia.cube"), filters[0].EffectJson["lut"]);
            Assert.True(service.ResolveMaterialResource(filters[0], ResourceTypes.Filter));
            // The filter without an effect name is expected to fail ResolveMaterialResource.
            Assert.False(service.ResolveMaterialResource(filters[1], ResourceTypes.Filter));
        }

        [Fact]
        public void Text_ReadsItsClipAndXml_AndAHeadOrTailTakesItsTimingFromThePropertyFileOrTheHost_AndOneWithoutXmlIsNotUsable()
        {
            var clips = Directory.CreateDirectory(Path.Combine(ConfigDir, "clips")).FullName;
            // The catalogue's Extra "resource" names the clips folder, from which the head and
            // tail texts take their PreviewPath.
            var catalogue = new Catalogue { Extra = { ["resource"] = clips } };
            var caption = catalogue.Add("Caption");
            var intro = catalogue.Add("Intro");
            var outro = catalogue.Add("Outro");
            var draft = catalogue.Add("Draft");
            MaterialFile(caption, "Caption.webm");
            MaterialFile(caption, "Caption.xml", Effect("caption", null, "font", "Sans"));
            MaterialFile(intro, "Intro.webm");
            MaterialFile(intro, "Intro.xml", Effect("intro", new { textType = "VideoHead" }));
            // Only Intro has a .property file. Its Length 50, FrameRate 25 and Time 00:00:02 are
            // expected as FpsLength, Fps and Duration.
            MaterialFile(intro, "Intro.property", "<PropertiesInfo><Video><Length>50</Length><FrameRate>25</FrameRate><Time>00:00:02</Time></Video></PropertiesInfo>");
            MaterialFile(outro, "Outro.webm");
            MaterialFile(outro, "Outro.xml", Effect("outro", new { textType = "VideoTail" }));
            MaterialFile(draft, "Draft.webm");
            // Only the head and tail clips are placed in the clips folder.
            File.WriteAllText(Path.Combine(clips, "Intro.webm"), "webm");
            File.WriteAllText(Path.Combine(clips, "Outro.webm"), "webm");
            catalogue.WriteTo(ConfigDir, "text.json");
            // Outro has no .property file, so its expected 75 frames, 30 fps and 00:00:03 must
            // come through the IFileOpration handed in here.
            var service = NewService(new HostFiles());

            var texts = service.LoadMaterials(ResourceTypes.Text).Item2;

            Assert.Equal(Path.Combine(PathUtils.LocalConfigsPath, caption.ToString(), "Caption.webm"), texts[0].TextVideoPath);
            Assert.Equal("caption", texts[0].EffectName);
            Assert.Equal("Sans", texts[0].EffectJson["font"]);
            // A plain text without a textType is expected to get no frame length.
            Assert.Equal(0, texts[0].FpsLength);
            Assert.Equal("VideoHead", texts[1].TextType);
            // BarFile is expected to be "" for the head and "NoEmpty" for the tail.
            Assert.Equal(new object[] { 50, 25.0, "00:00:02", Path.Combine(clips, "Intro.webm"), "" },
                new object[] { texts[1].FpsLength, texts[1].Fps, texts[1].Duration, texts[1].PreviewPath, texts[1].BarFile });
            Assert.Equal(new object[] { 75, 30.0, "00:00:03", Path.Combine(clips, "Outro.webm"), "NoEmpty" },
                new object[] { texts[2].FpsLength, texts[2].Fps, texts[2].Duration, texts[2].PreviewPath, texts[2].BarFile });
            // Draft has a clip but no XML, so it is expected not to resolve.
            Assert.False(service.ResolveMaterialResource(texts[3], ResourceTypes.Text));
        }

        [Fact]
        public void Template_FollowsTheBaseRules()
        {
            var catalogue = new Catalogue();
            var ready = catalogue.Add("Ready");
            catalogue.Add("Remote");
            // Remote gets a download url and an MD5 but no file on disk.
            catalogue.Elements[1]["File_Url"] = "http://127.0.0.1/remote.zip";
            catalogue.Elements[1]["File_MD5"] = "abc";
            MaterialFile(ready, "template.json");

            var templates = Load(catalogue, "Template.json", ResourceTypes.Template);

            // Ready has its template.json on disk and counts as downloaded; Remote does not.
            Assert.Equal(new[] { true, false }, templates.Select(t => t.IsDownload));
            Assert.Equal(DownloadStates.Finished, templates[0].DnldState);
            Assert.Equal(DownloadStates.Unfinished, templates[1].DnldState);
            // Template thumbnails are expected at LocalConfigsPath/images/<element id>.png.
            Assert.Equal(Path.Combine(PathUtils.LocalConfigsPath, "images", ready + ".png"), templates[0].ThumImagePath);
            Assert.Equal("http://127.0.0.1/remote.zip", templates[1].MaterialDownLoadUrl);
            Assert.Equal("abc", templates[1].FileHashCode);
            Assert.All(templates, t => Assert.Equal(MaterialType.Template, t._Type));
        }

        [Fact]
        public void Animation_TakesItsClipFromExtra_AndALocalElementFindsItsImageUnderTheAppPath()
        {
            // A unique folder name under AppPath keeps separate runs apart, and the finally
            // deletes the folder even when an assert fails.
            var local = "test-local-" + Guid.NewGuid().ToString("N");
            var localDir = Directory.CreateDirectory(Path.Combine(PathUtils.AppPath, local)).FullName;
            try
            {
                // other.png sits beside Star.png, and the assert expects Star.png, so the image
                // must be chosen by the element's name.
                File.WriteAllText(Path.Combine(localDir, "other.png"), "png");
                File.WriteAllText(Path.Combine(localDir, "Star.png"), "png");
                var catalogue = new Catalogue();
                // Position is expected as ThumbPosition, and Type gif gives the .gif extension.
                var spark = catalogue.Add("Spark", new { Length = 40, Duration = "00:00:02", Width = 320, Height = 240, Position = 5, Loop = true, Type = "gif" });
                catalogue.Add("Star", new { Length = 10, Duration = "00:00:01", Width = 64, Height = 64 }, thumbnail: false);
                catalogue.Elements[1]["Local_File"] = "/" + local;

                var animations = Load(catalogue, "elements.json", ResourceTypes.Animation);

                Assert.Equal(Path.Combine(PathUtils.LocalConfigsPath, spark.ToString(), "Spark.gif"), animations[0].SourceFileAddress);
                Assert.Equal(new object[] { 40, 320, 240, 5, true }, new object[] { animations[0].FpsLength, animations[0].Width, animations[0].Height, animations[0].ThumbPosition, animations[0].Loop });
                Assert.Equal(Path.Combine(localDir, "Star.png"), animations[1].ThumImagePath);
                // A local animation's clip is expected as <name>.webm in its local folder, and the
                // animation counts as downloaded.
                Assert.Equal(Path.Combine(localDir, "Star.webm"), animations[1].SourceFileAddress);
                Assert.True(animations[1].IsDownload);
            }
            finally
            {
                Directory.Delete(localDir, true);
            }
        }

        [Fact]
        public void VisualEffect_ReadsTypeDurationAndPathKeys_AndMayHaveNoCatalogue()
        {
            // No visual_effect.json exists yet, so the list is expected to be empty, with no
            // exception.
            Assert.Empty(NewService().LoadMaterials(ResourceTypes.VisualEffect).Item2);

            var catalogue = new Catalogue();
            // EffectType "1" is expected as the number 1 cast to VideoEffectType.
            var glow = catalogue.Add("Glow", new { EffectType = "1", Duration = "00:00:04", ResourcePathKey = new[] { "resource", "imagepath", "color" } });
            catalogue.Add("Plain", new { EffectType = "Unknown", Duration = "00:00:09" });
            catalogue.Add("Bare");
            // Bare's Extra is null, and it is still expected to load, with Unknown.
            catalogue.Elements[2]["Extra"] = null;
            var xml = MaterialFile(glow, "Glow.xml", Effect("glow", null, "resource", "glow.mp4", "imagepath", "ResCache/a.png", "color", "red.png"));

            var effects = Load(catalogue, "visual_effect.json", ResourceTypes.VisualEffect);

            Assert.Equal((VideoEffectType)1, effects[0].VideoEffectType);
            Assert.Equal("00:00:04", effects[0].Duration);
            Assert.Equal(Path.Combine(Path.GetDirectoryName(xml), "glow.mp4"), effects[0].EffectJson["resource"]);
            // imagepath and color are listed path keys too, yet ResCache/a.png and red.png are
            // expected unchanged; only resource becomes a path beside the XML.
            Assert.Equal("ResCache/a.png", effects[0].EffectJson["imagepath"]);
            Assert.Equal("red.png", effects[0].EffectJson["color"]);
            Assert.Equal(VideoEffectType.Unknown, effects[1].VideoEffectType);
            // Plain's Duration is expected to be null, even though its Extra gives 00:00:09.
            Assert.Null(effects[1].Duration);
            Assert.Equal(VideoEffectType.Unknown, effects[2].VideoEffectType);
        }

        [Fact]
        public void Trending_PutsCopiesOfTheListedMaterialsAndTheNoneItemFirstInTheirCategory()
        {
            var catalogue = new Catalogue();
            var first = catalogue.Add("First");
            var second = catalogue.Add("Second");
            // path: null leaves None out of every category. Its id is used as the trending list's
            // none item.
            var none = catalogue.Add("None", path: null);
            // The trending file lists, for Template materials under Parent, the none item and the
            // trending ids in the order Second, First.
            File.WriteAllText(Path.Combine(ConfigDir, "config_trending.json"), JsonConvert.SerializeObject(new
            {
                Materials = new[] { new { MaterialType = "Template", Category = "Parent", NoneId = none, Trending = new[] { second, first } } }
            }));
            catalogue.WriteTo(ConfigDir, "Template.json");

            var result = NewService().LoadMaterials(ResourceTypes.Template);

            var parent = Assert.Single(result.Item1);
            // A Trending child is expected before Child under Parent.
            Assert.Equal(new[] { "Trending", "Child" }, parent.Children.Select(c => c.CategoryName));
            // Trending counts 3, the two copies plus None, while Parent's own Count stays 2.
            Assert.Equal(new[] { 3, 2 }, parent.Children.Select(c => c.Count));
            Assert.Equal(2, parent.Count);
            // The trending copies come first in their listed order, then None, then the originals
            // in catalogue order.
            Assert.Equal(new[] { "Second", "First", "None", "First", "Second" }, result.Item2.Select(m => m.DisplayName));
            Assert.Equal(new[] { "Parent.Trending", "Parent.Trending", "Parent.Trending", "Parent.Child", "Parent.Child" }, result.Item2.Select(m => m.CategoryPathName));
            // The none item is expected with SortIndex 9999.
            Assert.Equal(9999, result.Item2[2].SortIndex);
            // The trending First is a separate object from the First under Child, so a change to
            // one leaves the other as it was.
            Assert.NotSame(result.Item2[1], result.Item2[3]);
        }

        [Fact]
        public async Task Merging_AddsBundledOnlyCategories_MergesSameNamedOnes_AndLeavesOutUnusableElements()
        {
            var bundled = new Catalogue();
            // Shared holds categories from both sources; Bundled exists only in the bundled
            // catalogue.
            bundled.Add("Pop Song", path: "Shared.Pop");
            bundled.Add("Misc Song", path: "Bundled.Misc");
            bundled.WriteTo(ConfigDir, "Template.json");
            var online = new Catalogue();
            online.Add("Rock Song", path: "Shared.Rock");
            online.Add("Disabled", path: "Shared.Rock");
            // Enable false, a null path and a missing thumbnail are each expected to leave an
            // element out.
            online.Elements[1]["Enable"] = false;
            online.Add("Unlisted", path: null);
            online.Add("No Thumbnail", path: "Shared.Rock", thumbnail: false);
            online.WriteTo(PathUtils.LocalConfigsPath, "Template.json");
            using (var server = new FileServer())
            {
                // The version list gives the online catalogue's ID and version 1.0, and points at
                // an empty Template.json on the server.
                var versions = JsonConvert.SerializeObject(new[] { new { ID = online.ID, Version = "1.0", Url = server.Put("Template.json", ""), Type = "Template", Suport_Apps = new[] { "1.0" } } });
                var service = NewService();
                await service.InitiateOnlineVersion(server.Put("config_version.json", versions), "1.0");

                var result = service.LoadMaterials(ResourceTypes.Template);

                // Shared comes before Bundled, and within Shared the online Rock comes before the
                // bundled Pop.
                Assert.Equal(new[] { "Shared", "Bundled" }, result.Item1.Select(c => c.CategoryName));
                Assert.Equal(new[] { "Rock", "Pop" }, result.Item1[0].Children.Select(c => c.CategoryName));
                Assert.Equal(new[] { "Rock Song", "Pop Song", "Misc Song" }, result.Item2.Select(m => m.DisplayName));
                // No request for Template.json is expected: the online catalogue already saved
                // locally is used instead of being downloaded again.
                Assert.Equal(0, server.RequestsFor("Template.json"));
            }
        }
    }
}
