using MovieMaker.Models.Model.ResourceUpdateModels;
using System.Linq;
using Xunit;

namespace MovieMaker.ElementsManager.Tests
{
    public class LoadMaterialsTests : TestBase
    {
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

            var child = Assert.Single(Assert.Single(result.Item1).Children);
            Assert.Equal("Child", child.CategoryName);
            Assert.Equal(2, child.Count);
            Assert.Equal(new[] { "Zoom", "Pan" }, result.Item2.Select(m => m.DisplayName));
            Assert.All(result.Item2, m => Assert.Equal("Parent.Child", m.CategoryPathName));
            Assert.Equal("zoom", result.Item2[0].EffectName);
            Assert.Equal("2", result.Item2[0].EffectJson["scale"]);
            Assert.Equal("10", result.Item2[1].EffectJson["dx"]);
        }
    }
}
