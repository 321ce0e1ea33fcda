/*
 * Tests MediaService's save, read-back and clear cycle, and the data sets that turn cached
 * catalogues into material models: effect, element, media, motion, text and transition. Each
 * data-set test first writes a catalogue into LocalConfigsPath with Cached. It then places the
 * material's files under LocalConfigsPath/<id> with TestBase's MaterialFile and Effect helpers.
 * Finally it builds the data set with the shared Logger and inspects what ResolveMaterialModel
 * returns. In the tests that add a catalogue entry with no file behind it, that entry is expected
 * to be left out of the resolved list.
 */
using MovieMaker.Common.Factory;
using MovieMaker.Common.Model;
using MovieMaker.Common.Utls;
using MovieMaker.ElementsManager.DataSet;
using MovieMaker.ElementsManager.Impl;
using MovieMaker.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace MovieMaker.ElementsManager.Tests
{
    public class MediaAndDataSetTests : TestBase
    {
        [Fact]
        public void MediaService_SavesTheListForTheXmlSerializerToReadBackWhole_AndClearRemovesIt()
        {
            var media = new MediaService(Logger);
            // MediaService is expected to write to this fixed name in the material cache, so the
            // test can check the file directly.
            var file = Path.Combine(PathUtils.MaterialCachePath, "MediaData.dat");
            var items = new List<MaterialModel>
            {
                new MaterialModel(Guid.NewGuid()) { DisplayName = "clip", _Type = MaterialType.Music, Fps = 29.97, EffectJson = new Dictionary<string, string> { ["speed"] = "2" }, AppointFonts = new[] { "Sans" } },
                new MaterialModel(Guid.NewGuid()) { DisplayName = "photo", SourceFileAddress = "/media/photo.png", Loop = true }
            };

            // An empty list is expected to be refused and to leave no file behind, so the
            // existence check after Clear is not satisfied by an earlier write.
            Assert.False(media.SaveData(new List<MaterialModel>()));
            Assert.False(File.Exists(file));
            Assert.True(media.SaveData(items));

            // The list is read back with the XML serializer, not through MediaService, so the file
            // itself must carry every member.
            var read = SerializerFactory.GetSerilizer(SerializerProviderType.Xml, Logger).DeSerialize<List<MaterialModel>>(file);
            // MaterialModel is compared through its JSON text rather than by reference, so the Fps
            // fraction, the effect dictionary and the font array must all survive the XML round
            // trip.
            Assert.Equal(JsonConvert.SerializeObject(items), JsonConvert.SerializeObject(read));
            media.Clear();
            Assert.False(File.Exists(file));
            // Clearing the saved list must still leave these four categories, in this order.
            Assert.Equal(new[] { "My Album", "Videos", "Music", "Pictures" }, media.GetMaterialCategorys().Select(c => c.CategoryName));
        }

        /// <summary>
        /// Writes the cached online copy of a data set's catalogue, its elements in one category.
        /// </summary>
        private static Catalogue Cached(string fileName, Action<Catalogue> fill)
        {
            var catalogue = new Catalogue();
            // fill runs before the file is written, so ids the lambda captures belong to elements
            // that are in the written file.
            fill(catalogue);
            catalogue.WriteTo(PathUtils.LocalConfigsPath, fileName);
            return catalogue;
        }

        [Fact]
        public void EffectDataSet_ReadsTheXmlWithPathKeys_AndHidesAnEffectWithoutOne()
        {
            Guid id = Guid.Empty;
            // Blur names "mask" as a resource path key; Missing gets neither Extra nor a file, so
            // only Blur can resolve.
            Cached("effect.json", c => { id = c.Add("Blur", new { ResourcePathKey = new[] { "mask" } }, "Effects"); c.Add("Missing", null, "Effects"); });
            var xml = MaterialFile(id, "Blur.xml", Effect("blur", null, "mask", "m.png"));

            var dataSet = new EffectMaterialDataSet(Logger);

            var blur = Assert.Single(dataSet.ResolveMaterialModel());
            // The XML gives "m.png" relative; the data set is expected to join it to the XML's
            // folder, LocalConfigsPath/<id>/m.png.
            Assert.Equal(Path.Combine(Path.GetDirectoryName(xml), "m.png"), blur.EffectJson["mask"]);
            Assert.Equal(blur.ThumImagePath, blur.PreviewPath);
            // The single "Effects" category is expected to report a Count of 2, the two catalogue
            // entries, although only Blur resolves.
            Assert.Equal(2, Assert.Single(dataSet.ResolveMaterialCategories()).Count);
        }

        [Fact]
        public void ElementDataSet_GivesAnOverlayClipItsSize()
        {
            Guid id = Guid.Empty;
            // Extra supplies the size and the frame length; its Type "mov" matches the extension
            // of the file written next.
            Cached("elements.json", c => id = c.Add("Heart", new { Length = 30, Duration = "00:00:01", Width = 200, Height = 100, Type = "mov" }, "Stickers"));
            var clip = MaterialFile(id, "Heart.mov");

            var heart = Assert.Single(new ElementMaterialDataSet(Logger).ResolveMaterialModel());

            // Packing the four values into arrays checks them in one assertion: path, width 200,
            // height 100, then length 30 as FpsLength.
            Assert.Equal(new object[] { clip, 200, 100, 30 }, new object[] { heart.SourceFileAddress, heart.Width, heart.Height, heart.FpsLength });
            Assert.Equal(MaterialType.UserElement, heart._Type);
        }

        [Fact]
        public void MediaDataSet_ListsATrackWhoseFileIsThere_BundledOrDownloaded()
        {
            // This folder lies under AppPath, outside the per-test home that TestBase deletes, so
            // the finally block must remove it.
            var local = Directory.CreateDirectory(Path.Combine(PathUtils.AppPath, "test-local-" + Guid.NewGuid().ToString("N"))).FullName;
            try
            {
                Guid id = Guid.Empty;
                Cached("music.json", c =>
                {
                    // Tune has no thumbnail, which is why the music-icon fallback is expected
                    // below.
                    id = c.Add("Tune", new { Length = 100, Duration = "00:00:04", Type = "ogg" }, "Music", false);
                    c.Add("Absent", null, "Music", false);
                    c.Add("Chime", new { Length = 25, Duration = "00:00:01", Type = "wav" }, "Music", false);
                    // Elements[2] is Chime; its Local_File names the test folder with a leading
                    // slash, and the data set is expected to find Chime.wav there.
                    c.Elements[2]["Local_File"] = "/" + Path.GetFileName(local);
                });
                var track = MaterialFile(id, "Tune.ogg");
                File.WriteAllText(Path.Combine(local, "Chime.wav"), "wav");

                var tracks = new MediaMaterialDataSet(Logger).ResolveMaterialModel();

                // Absent has no file and is dropped; the other two keep catalogue order, Tune from
                // LocalConfigsPath/<id> and Chime from the local folder.
                Assert.Equal(new[] { track, Path.Combine(local, "Chime.wav") }, tracks.Select(t => t.SourceFileAddress));
                Assert.EndsWith("music-icon.png", tracks[0].ThumImagePath);
            }
            finally
            {
                Directory.Delete(local, true);
            }
        }

        [Fact]
        public void MotionDataSet_ReadsTheXml()
        {
            Guid id = Guid.Empty;
            Cached("motion.json", c => id = c.Add("Spin", null, "Motions"));
            // "angle" is given twice, so the expected value 180 shows that the later property
            // wins.
            MaterialFile(id, "Spin.xml", Effect("spin", null, "angle", "90", "angle", "180"));

            var spin = Assert.Single(new MotionMaterialDataSet(Logger).ResolveMaterialModel());

            Assert.Equal("spin", spin.EffectName);
            Assert.Equal("180", spin.EffectJson["angle"]);
        }

        [Fact]
        public void TextDataSet_TakesFontsThroughTheHostDemoTypeAndTheXmlEffect_AndHidesOneWithoutXml()
        {
            Guid cn = Guid.Empty, en = Guid.Empty;
            Cached("text.json", c =>
            {
                // CNSupport and ENSupport in the catalogue's Extra list the font families offered
                // to Chinese and English texts.
                c.Extra["CNSupport"] = new[] { "Kai", "Song" };
                c.Extra["ENSupport"] = new[] { "Arial" };
                cn = c.Add("Title", new { Lang = "cn", TxtType = "Title" }, "Texts");
                en = c.Add("Subtitle", new { Lang = "en" }, "Texts");
                // Draft gets no XML file, so it is expected to be missing from the result.
                c.Add("Draft", new { Lang = "en" }, "Texts");
            });
            MaterialFile(cn, "Title.xml", Effect("title"));
            MaterialFile(en, "Subtitle.xml", Effect("subtitle", null, "size", "12"));

            // HostFiles reports "Kai" as installed with two families and every other family as
            // absent.
            var texts = new TextMaterialDataSet(Logger, new HostFiles()).ResolveMaterialModel();

            // For the "cn" text, "Kai" expands to its two installed families, "Song" is kept as
            // given because InFonts finds no file, and the English "Arial" follows.
            Assert.Equal(new[] { "Kai Regular", "Kai Bold", "Song", "Arial" }, texts[0].AppointFonts);
            Assert.Equal(new[] { "Arial" }, texts[1].AppointFonts);
            // Title takes its DemoType from TxtType; Subtitle has none and is expected to get
            // "Caption".
            Assert.Equal(new[] { "Title", "Caption" }, texts.Select(t => t.DemoType));
            Assert.Equal("12", texts[1].EffectJson["size"]);
            Assert.Equal(MaterialType.Text, texts[0]._Type);
        }

        [Fact]
        public void TransitionDataSet_ReadsTheXmlAndUsesTheThumbnailAsPreview()
        {
            Guid id = Guid.Empty;
            Cached("transition.json", c => id = c.Add("Wipe", null, "Transitions"));
            MaterialFile(id, "Wipe.xml", Effect("wipe", null, "angle", "45"));

            var wipe = Assert.Single(new TransitionMaterialDataSet(Logger).ResolveMaterialModel());

            Assert.Equal("wipe", wipe.EffectName);
            Assert.Equal("45", wipe.EffectJson["angle"]);
            // Transitions, like effects, are expected to reuse the thumbnail as their preview.
            Assert.Equal(wipe.ThumImagePath, wipe.PreviewPath);
        }
    }
}
